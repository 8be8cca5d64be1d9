/*
 * Enforces rate limits as an MVC action filter. Before each action it builds a RateLimitContext
 * from the request: client identifier, package and gift claims, endpoint, controller, group and
 * IP. It then asks an IRateLimitValidationStrategy whether the request may proceed, using the one
 * from DI or a default built on the spot. A denial short-circuits with a 429 JSON result; an
 * allowed request increments the counter, gets headers and runs the action. When validation
 * returns a DualConsumed disposition (the anonymous dual path), the strategy has already consumed
 * the quota, so this filter skips its own increment and logs by policy key instead of client.
 * Denials can also raise a Sentry warning and a fire-and-forget notification; any exception is
 * traced and rethrown.
 */
using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Enums;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.RateLimit.ApiResults;
using Valmedex.Corelib.RateLimit.Configurations;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Models;
using Valmedex.Corelib.RateLimit.Strategies;
using Valmedex.Corelib.Utilities;
using Sentry;
using System.Buffers;
using System.Text;
using System.Text.Json;
using System.Diagnostics;
using Valmedex.Corelib.RateLimit.Services;
using Valmedex.Corelib.Security.ClientIp;

namespace Valmedex.Corelib.RateLimit.Attributes
{
    /// <summary>
    /// Attribute for applying API rate limiting on action methods
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class ApiRateLimitAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// A denied request triggers a notification when its CurrentRequests is an exact multiple
        /// of this value, e.g. counts 10, 20 and 30; a count of 0 also matches because 0 % 10 == 0.
        /// </summary>
        private const int BaleNotificationThreshold = 10;
        /// <summary>
        /// Chat destination passed to StaticHelpers.BaleAsync by every notification this filter
        /// sends.
        /// </summary>
        private const long BaleChatId = 1000000001L;
        /// <summary>
        /// Explicit endpoint name from the constructor; an empty string makes
        /// CreateRateLimitContext use the action's route value instead.
        /// </summary>
        private readonly string _endpoint;
        /// <summary>
        /// Error code sent to the strategy and written into the 429 body; when it is null, both
        /// places use the code 2.
        /// </summary>
        private readonly int? _errorStatusCode;
        /// <summary>Rate limit group name. When set, overrides controller+endpoint as the policy key. Controllers with the same group share one rate limit budget.</summary>
        public string? Group { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitAttribute"/> class with endpoint name
        /// </summary>
        public ApiRateLimitAttribute(string endpoint = "")
        {
            // Without an enum error code the field stays null, so validation and the 429 response
            // fall back to code 2.
            _endpoint = endpoint;
            _errorStatusCode = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitAttribute"/> class with CompanyApiResults error code
        /// </summary>
        public ApiRateLimitAttribute(CompanyApiResults errorCode, string endpoint = "")
        {
            // Each typed overload stores only the enum's integer value; which enum it came from is
            // not kept.
            _endpoint = endpoint;
            _errorStatusCode = (int)errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitAttribute"/> class with PersonApiResults error code
        /// </summary>
        public ApiRateLimitAttribute(PersonApiResults errorCode, string endpoint = "")
        {
            _endpoint = endpoint;
            _errorStatusCode = (int)errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitAttribute"/> class with NewsApiResults error code
        /// </summary>
        public ApiRateLimitAttribute(NewsApiResults errorCode, string endpoint = "")
        {
            _endpoint = endpoint;
            _errorStatusCode = (int)errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitAttribute"/> class with AccountApiResults error code
        /// </summary>
        public ApiRateLimitAttribute(AccountApiResults errorCode, string endpoint = "")
        {
            _endpoint = endpoint;
            _errorStatusCode = (int)errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitAttribute"/> class with AiApiResults error code
        /// </summary>
        public ApiRateLimitAttribute(AiApiResults errorCode, string endpoint = "")
        {
            _endpoint = endpoint;
            _errorStatusCode = (int)errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitAttribute"/> class with GeneralApiResults error code
        /// </summary>
        public ApiRateLimitAttribute(GeneralApiResults errorCode, string endpoint = "")
        {
            _endpoint = endpoint;
            _errorStatusCode = (int)errorCode;
        }

        /// <summary>
        /// Resolves a logger from the request's service provider; it returns null when no
        /// ILoggerFactory is registered, which is why every call site uses logger?.
        /// </summary>
        private static ILogger? GetLogger(HttpContext httpContext)
        {
            return httpContext.RequestServices.GetService<ILoggerFactory>()?.CreateLogger<ApiRateLimitAttribute>();
        }

        /// <summary>
        /// Executes the rate limit validation before the action method
        /// </summary>
        public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            // Resolved outside the try so the catch block can still log with it.
            var logger = GetLogger(context.HttpContext);
            Activity.Current?.AddEvent(new ActivityEvent("ApiRateLimitAttribute_start"));

            // The catch below records any exception on the current Activity and rethrows it, so a
            // failing store or strategy surfaces as an error instead of letting the request
            // through.
            try
            {
                // Get the rate limit service
                var rateLimitService = context.HttpContext.RequestServices
                    .GetRequiredService<IApiEndpointRateLimitService>();
                // Prefer DI strategy; fall back to default
                var validationStrategy = context.HttpContext.RequestServices.GetService<IRateLimitValidationStrategy>()
                    ?? CreateDefaultStrategy(context.HttpContext);
                // Create rate limit context from current request
                var rateLimitContext = CreateRateLimitContext(context);
                // Only chooses the shape of logs and tags (policy key versus client); the strategy
                // alone decides whether the result comes back as DualConsumed.
                var isAnonymousDual = IsAnonymousDualPath(context.HttpContext, rateLimitContext);

                // Validate rate limit using the configured strategy
                if (isAnonymousDual)
                {
                    // On the anonymous dual path the log carries the policy key instead of a
                    // client identifier.
                    logger?.LogDebug(
                        "Rate limit validation started for endpoint: {Endpoint}, Policy: {PolicyKey}, Authenticated: false",
                        rateLimitContext.Endpoint, BuildPolicyKey(rateLimitContext));
                }
                else
                {
                    // DescribeClientIdentifier keeps "user:" ids whole but cuts fingerprint and IP
                    // ids down to their prefix, so those raw values do not reach the log.
                    logger?.LogDebug(
                        "Rate limit validation started for endpoint: {Endpoint}, Client: {ClientIdentifier}, Authenticated: {IsAuthenticated}",
                        rateLimitContext.Endpoint, DescribeClientIdentifier(rateLimitContext.ClientIdentifier), rateLimitContext.IsAuthenticated);
                }
                // Activity.Current is null when no listener is recording, which makes each of
                // these tag calls a no-op.
                Activity.Current?.SetTag("ratelimit.endpoint", rateLimitContext.Endpoint);
                Activity.Current?.SetTag("ratelimit.is_authenticated", rateLimitContext.IsAuthenticated);
                Activity.Current?.SetTag("ratelimit.controller", rateLimitContext.Controller);
                // Same split as the debug log above: policy key for the anonymous dual path,
                // described client otherwise.
                if (isAnonymousDual)
                    Activity.Current?.SetTag("ratelimit.policy", BuildPolicyKey(rateLimitContext));
                else
                    Activity.Current?.SetTag("ratelimit.client_identifier", DescribeClientIdentifier(rateLimitContext.ClientIdentifier));

                // Use the resolved strategy; pass HTTP request abort token for cancellation and timeout coordination
                var validationResult = await validationStrategy.ValidateRequestAsync(
                    rateLimitContext,
                    _errorStatusCode ?? 2,
                    context.HttpContext.RequestAborted);
                // These result tags are set before the allow/deny branch, so both outcomes carry
                // them.
                Activity.Current?.SetTag("ratelimit.is_allowed", validationResult.IsAllowed);
                Activity.Current?.SetTag("ratelimit.remaining_requests", validationResult.RemainingRequests);
                Activity.Current?.SetTag("ratelimit.current_requests", validationResult.CurrentRequests);
                // DualConsumed means the strategy already counted this request against its scopes;
                // this flag drives the skipped increment below and the log, header and
                // notification shape on both branches.
                var dualProtectionAllowed = validationResult.Disposition == RateLimitDisposition.DualConsumed;

                // The denial branch sets context.Result and returns without calling next, so the
                // action never runs.
                if (!validationResult.IsAllowed)
                {
                    if (dualProtectionAllowed)
                    {
                        // Denied scopes are listed comma-joined, e.g. two rejected scopes A and B
                        // give "A,B".
                        logger?.LogWarning(
                            "Rate limit exceeded for endpoint: {Endpoint}, Policy: {PolicyKey}, Denied scopes: {DeniedScopes}, Current requests: {CurrentRequests}, ReasonCode: {ReasonCode}",
                            rateLimitContext.Endpoint, validationResult.PolicyKey, DescribeRejectedScopes(validationResult), validationResult.CurrentRequests, validationResult.ReasonCode);
                    }
                    else
                    {
                        logger?.LogWarning(
                            "Rate limit exceeded for endpoint: {Endpoint}, Client: {ClientIdentifier}, Current requests: {CurrentRequests}, ReasonCode: {ReasonCode}",
                            rateLimitContext.Endpoint, DescribeClientIdentifier(rateLimitContext.ClientIdentifier), validationResult.CurrentRequests, validationResult.ReasonCode);
                    }

                    // Send rate limit exceeded event to Sentry
                    if (rateLimitContext.Package.HasValue && !dualProtectionAllowed)
                    {
                        // Sentry is notified only on the non-dual path and only when a package
                        // claim was parsed; callers without one produce no Sentry event.
                        LogRateLimitExceededToSentry(context.HttpContext, rateLimitContext, validationResult);
                    }

                    Activity.Current?.AddEvent(new ActivityEvent("ApiRateLimitAttribute_rate_limit_exceeded"));
                    // A null ReasonCode is tagged as "unknown" so the tag is always present on
                    // denials.
                    Activity.Current?.SetTag("ratelimit.reason_code", validationResult.ReasonCode ?? "unknown");
                    if (dualProtectionAllowed)
                    {
                        // On a denial, rate limit headers are added only on the dual path; a
                        // non-dual denial returns without X-RateLimit-Remaining or Retry-After.
                        Activity.Current?.SetTag("ratelimit.denied_scopes", DescribeRejectedScopes(validationResult));
                        AddRateLimitHeaders(context.HttpContext, validationResult);
                    }

                    // Return rate limit exceeded response
                    context.Result = CreateRateLimitResponse(validationResult);

                    // Send notification each time the counter reaches a multiple of the threshold, with counter value
                    if (validationResult.CurrentRequests % BaleNotificationThreshold == 0)
                    {
                        // The log line mirrors the message content: policy key for the dual path,
                        // described client otherwise.
                        if (dualProtectionAllowed)
                        {
                            logger?.LogInformation(
                                "Sending Bale notification for rate limit breach. Policy: {PolicyKey}, Request count: {RequestCount}",
                                validationResult.PolicyKey, validationResult.CurrentRequests);
                        }
                        else
                        {
                            logger?.LogInformation(
                                "Sending Bale notification for rate limit breach. Client: {ClientIdentifier}, Request count: {RequestCount}",
                                DescribeClientIdentifier(rateLimitContext.ClientIdentifier), validationResult.CurrentRequests);
                        }
                        // Runs after context.Result is set and only queues background work, so the
                        // 429 response is not held up by the send.
                        SendBaleRateLimitNotification(context.HttpContext, rateLimitContext, validationResult, dualProtectionAllowed);
                    }

                    Activity.Current?.AddEvent(new ActivityEvent("ApiRateLimitAttribute_end_blocked"));
                    // Returning here without next() ends the pipeline with the 429 result set
                    // above.
                    return;
                }

                // Allowed branch: the log again switches between policy key and client depending
                // on whether the strategy consumed the quota.
                if (dualProtectionAllowed)
                {
                    logger?.LogDebug(
                        "Rate limit check passed for endpoint: {Endpoint}, Policy: {PolicyKey}, Remaining: {RemainingRequests}",
                        rateLimitContext.Endpoint, validationResult.PolicyKey, validationResult.RemainingRequests);
                }
                else
                {
                    logger?.LogDebug(
                        "Rate limit check passed for endpoint: {Endpoint}, Client: {ClientIdentifier}, Remaining: {RemainingRequests}",
                        rateLimitContext.Endpoint, DescribeClientIdentifier(rateLimitContext.ClientIdentifier), validationResult.RemainingRequests);
                }

                // Increment request count only when strategy did not already consume
                if (!dualProtectionAllowed)
                {
                    // The check and the increment are two separate calls, and only allowed
                    // non-dual requests are counted here; denied requests are not incremented by
                    // this filter.
                    Activity.Current?.AddEvent(new ActivityEvent("ApiRateLimitAttribute_incrementing_counter"));
                    await rateLimitService.IncrementRequestCountAsync(
                        rateLimitContext,
                        rateLimitContext.ClientIdentifier,
                        rateLimitContext.Endpoint,
                        rateLimitContext.IsAuthenticated,
                        rateLimitContext.Package);
                }
                // Headers use the validation result's RemainingRequests; the increment above does
                // not update that value.
                AddRateLimitHeaders(context.HttpContext, validationResult);
                // Continue with the action
                Activity.Current?.AddEvent(new ActivityEvent("ApiRateLimitAttribute_end_allowed"));
                // next() is awaited inside the try, so exceptions from the action itself also
                // reach the catch, are logged as rate limit errors and are rethrown.
                await next();
            }
            catch (Exception ex)
            {
                // _endpoint is the constructor value, so it is empty when the action name was used
                // as the endpoint.
                logger?.LogError(ex, "Error occurred during rate limit validation for endpoint: {Endpoint}",
                    _endpoint ?? "Unknown");

                Activity.Current?.SetStatus(ActivityStatusCode.Error, ex.Message);
                // The exception event uses the exception.type, exception.message and
                // exception.stacktrace tag names so tracing backends can read it as an exception.
                Activity.Current?.AddEvent(new ActivityEvent("exception", tags: new ActivityTagsCollection { { "exception.type", ex.GetType().FullName },
                    { "exception.message", ex.Message },
                    { "exception.stacktrace", ex.StackTrace } }));


                Activity.Current?.AddEvent(new ActivityEvent("ApiRateLimitAttribute_error"));
                // A bare throw keeps the original stack trace for upstream handlers.
                throw;
            }
        }

        /// <summary>
        /// Fills the Sentry scope with request, client and limit details, then captures one warning
        /// message; the outer try keeps any Sentry failure from affecting the 429 response already
        /// set.
        /// </summary>
        private void LogRateLimitExceededToSentry(
            HttpContext context,
            RateLimitContext rateLimitContext,
            RateLimitResult validationResult)
        {
            try
            {
                // With no IHub registered this is null, and the null-conditional calls make the
                // whole method a no-op.
                var hub = context.RequestServices.GetService<IHub>();
                hub?.ConfigureScope(scope =>
                {
                    // A Sentry user is attached only for authenticated requests whose identity
                    // yields a user id.
                    var userId = context.User.Identity?.GetUserId();
                    if (rateLimitContext.IsAuthenticated && userId.HasValue)
                        scope.User = new SentryUser { Id = userId.Value.ToString() };

                    scope.SetTag("rate_limit_exceeded", "true");
                    scope.SetTag("endpoint", rateLimitContext.Endpoint);
                    // The described form is sent, so fingerprint and IP values appear only as
                    // their prefix.
                    scope.SetTag("client_identifier", DescribeClientIdentifier(rateLimitContext.ClientIdentifier));
                    scope.SetTag("is_authenticated", rateLimitContext.IsAuthenticated.ToString());
                    scope.SetTag("http_method", context.Request.Method);

                    if (rateLimitContext.Package.HasValue)
                    {
                        scope.SetTag("user_package", rateLimitContext.Package.Value.ToString());
                        // Both the enum name (tag) and its integer value (extra) are recorded.
                        scope.SetExtra("package_id", (int)rateLimitContext.Package.Value);
                    }

                    scope.SetExtra("current_requests", validationResult.CurrentRequests);
                    scope.SetExtra("remaining_requests", validationResult.RemainingRequests);
                    // A null RetryAfter yields a null extra rather than zero.
                    scope.SetExtra("retry_after_seconds", validationResult.RetryAfter?.TotalSeconds);
                    scope.SetExtra("reason_code", validationResult.ReasonCode);
                    scope.SetExtra("reason_message", validationResult.Message);
                    scope.SetExtra("user_agent", rateLimitContext.UserAgent);
                    scope.SetExtra("request_path", context.Request.Path.Value);
                    scope.SetExtra("request_method", context.Request.Method);
                    scope.SetExtra("request_time", rateLimitContext.RequestTime.ToString("o"));
                    scope.SetExtra("request_scheme", context.Request.Scheme);
                    scope.SetExtra("request_host", context.Request.Host.Value);
                    scope.SetExtra("request_content_type", context.Request.ContentType);
                    scope.SetExtra("request_content_length", context.Request.ContentLength);
                    scope.SetExtra("connection_id", context.Connection.Id);
                    scope.SetExtra("remote_port", context.Connection.RemotePort);
                    scope.SetExtra("local_port", context.Connection.LocalPort);

                    // Each optional header is added only when present and non-empty.
                    var referer = context.Request.Headers.Referer.ToString();
                    if (!string.IsNullOrEmpty(referer))
                        scope.SetExtra("referer", referer);

                    var origin = context.Request.Headers.Origin.ToString();
                    if (!string.IsNullOrEmpty(origin))
                        scope.SetExtra("origin", origin);

                    var acceptLanguage = context.Request.Headers.AcceptLanguage.ToString();
                    if (!string.IsNullOrEmpty(acceptLanguage))
                        scope.SetExtra("accept_language", acceptLanguage);

                    var acceptEncoding = context.Request.Headers.AcceptEncoding.ToString();
                    if (!string.IsNullOrEmpty(acceptEncoding))
                        scope.SetExtra("accept_encoding", acceptEncoding);

                    // Session access is isolated in its own try so a missing session middleware
                    // loses only the session id, not the whole event.
                    try
                    {
                        // Access session only if middleware is configured - can throw if session is unavailable (e.g. in some unit tests)
                        if (context.Session != null && context.Session.IsAvailable)
                            scope.SetExtra("session_id", context.Session.Id);
                    }
                    catch (InvalidOperationException sessionEx)
                    {
                        // The logger is resolved again because this runs inside the scope
                        // callback, away from the caller's logger.
                        var sessionLogger = GetLogger(context);
                        sessionLogger?.LogError(sessionEx, "Failed to access session information (session middleware may not be configured); skipping adding session info");
                    }

                    // The breadcrumb repeats the key numbers as strings; a missing package becomes
                    // "none" and a null path becomes "".
                    scope.AddBreadcrumb(
                        $"Rate limit exceeded for {rateLimitContext.Endpoint}",
                        "rate_limit",
                        data: new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "endpoint", rateLimitContext.Endpoint },
                            { "client", DescribeClientIdentifier(rateLimitContext.ClientIdentifier) },
                            { "current_requests", validationResult.CurrentRequests.ToString() },
                            { "remaining_requests", validationResult.RemainingRequests.ToString() },
                            { "package", rateLimitContext.Package?.ToString() ?? "none" },
                            { "method", context.Request.Method },
                            { "path", context.Request.Path.Value ?? "" }
                        },
                        level: BreadcrumbLevel.Warning);
                });

                // Captured after ConfigureScope so the message carries the tags, extras and
                // breadcrumb set above.
                hub?.CaptureMessage("API Rate Limit Exceeded (429)", SentryLevel.Warning);
            }
            catch (Exception ex)
            {
                var logger = GetLogger(context);
                logger?.LogError(ex, "Failed to log rate limit exceeded event to Sentry.");
            }
        }

        /// <summary>
        /// True only for unauthenticated requests when the registered
        /// IRateLimitConfigurationResolver also implements IAnonymousRateLimitPolicyResolver and
        /// reports an enabled policy for this endpoint, controller and group.
        /// </summary>
        private static bool IsAnonymousDualPath(HttpContext httpContext, RateLimitContext rateLimitContext)
        {
            if (rateLimitContext.IsAuthenticated)
            {
                return false;
            }

            // The type pattern is false when no resolver is registered or it lacks the anonymous
            // interface, so the method returns false in both cases.
            return httpContext.RequestServices.GetService<IRateLimitConfigurationResolver>() is IAnonymousRateLimitPolicyResolver anonymousResolver
                && anonymousResolver.ResolveAnonymousPolicy(rateLimitContext.Endpoint, rateLimitContext.Controller, rateLimitContext.Group).IsEnabled;
        }

        internal static string DescribeClientIdentifier(string? clientIdentifier)
        {
            if (string.IsNullOrEmpty(clientIdentifier))
            {
                return "unknown";
            }

            if (clientIdentifier.StartsWith("user:", StringComparison.Ordinal))
            {
                return clientIdentifier;
            }

            var separatorIndex = clientIdentifier.IndexOf(':');
            // The index must be above 0: a value with no colon (-1) or starting with one (0) gives
            // "unknown".
            return separatorIndex > 0
                ? clientIdentifier.Substring(0, separatorIndex)
                : "unknown";
        }

        /// <summary>
        /// A non-blank Group wins, e.g. "Search" becomes "search"; otherwise controller "news" and
        /// endpoint "GetList" give "news.getlist".
        /// </summary>
        private static string BuildPolicyKey(RateLimitContext rateLimitContext)
        {
            if (!string.IsNullOrWhiteSpace(rateLimitContext.Group))
            {
                return rateLimitContext.Group.ToLowerInvariant();
            }

            return $"{rateLimitContext.Controller}.{rateLimitContext.Endpoint}".ToLowerInvariant();
        }

        /// <summary>
        /// Returns an empty string when no scope is marked IsRejected.
        /// </summary>
        private static string DescribeRejectedScopes(RateLimitResult result)
        {
            var scopes = result.Scopes
                .Where(scope => scope.IsRejected)
                .Select(scope => scope.Scope.ToString());
            return string.Join(',', scopes);
        }

        /// <summary>
        /// Collects everything the strategy and counter need from one request; the context is built
        /// once and shared by validation, increment, logging and notifications.
        /// </summary>
        private RateLimitContext CreateRateLimitContext(ActionExecutingContext context)
        {
            var httpContext = context.HttpContext;
            var isAuthenticated = httpContext.User.Identity?.IsAuthenticated ?? false;
            // Trimmed once here; the same trimmed value is validated, used for the identifier and
            // stored.
            var fingerprint = httpContext.Request.GetFingerPrint()?.Trim();
            // The fingerprint counts only when this check passes; otherwise the context gets
            // HasFingerprint false, a null Fingerprint, and the identifier falls through to IP.
            var isFingerprintValid = MD5HashUtils.IsMD5SuffixValid(fingerprint, 5);
            var clientIdentifier = GetClientIdentifier(httpContext, fingerprint, isFingerprintValid);

            // Get package information from claims
            var package = GetPackageFromClaims(httpContext.User);

            // Extract gift eligibility from claims
            var isGiftEligible = GetGiftEligibilityFromClaims(httpContext.User);

            // Get IsGift from claims (for authenticated users)
            var isGift = GetIsGiftFromClaims(httpContext.User);

            // Determine endpoint name: explicit > action method
            var endpoint = string.IsNullOrEmpty(_endpoint) ? context.ActionDescriptor.RouteValues["action"] ?? "Unknown" : _endpoint;
            // The controller is lowercased when stored, but the endpoint keeps its case, e.g. an
            // action "GetList" stays "GetList".
            var controller = context.ActionDescriptor.RouteValues["controller"] ?? "Unknown";

            // The IP is stored twice: the trusted client string and the form produced by
            // RateLimitIpNormalizer.
            return new RateLimitContext
            {
                ClientIdentifier = clientIdentifier,
                HasFingerprint = isFingerprintValid,
                Fingerprint = isFingerprintValid ? fingerprint : null,
                Endpoint = endpoint,
                IsAuthenticated = isAuthenticated,
                Package = package,
                IsGiftEligible = isGiftEligible,
                IsGift = isGift,
                IpAddress = httpContext.Request.GetTrustedClientIpString(),
                CanonicalIpAddress = RateLimitIpNormalizer.Normalize(httpContext.Request),
                UserAgent = httpContext.Request.Headers.UserAgent.ToString(),
                RequestTime = DateTime.UtcNow,
                HttpRequest = httpContext.Request,
                Controller = controller.ToLowerInvariant(),
                Group = Group
            };
        }

        /// <summary>
        /// Picks the identifier by precedence: "user:&lt;id&gt;" when authenticated with a user id,
        /// then "fingerprint:&lt;value&gt;" when valid, else "ip:&lt;address&gt;". An authenticated
        /// request without a user id falls through to the fingerprint.
        /// </summary>
        private string GetClientIdentifier(HttpContext context, string? fingerprint = null, bool isFingerprintValid = false)
        {
            if (context.User.Identity?.IsAuthenticated ?? false)
            {
                const string type = "user:";
                var userId = context.User.Identity.GetUserId();
                if (userId.HasValue)
                {
                    return $"{type}{userId.Value}";
                }
            }
            // When called with defaults the header is re-read, but isFingerprintValid stays false,
            // so the fingerprint branch below is skipped.
            fingerprint ??= context.Request.GetFingerPrint()?.Trim();
            if (isFingerprintValid && !string.IsNullOrWhiteSpace(fingerprint))
            {
                return $"fingerprint:{fingerprint}";
            }

            // Last-resort fallback: bucket by IP so anonymous, finger-print-less callers still share a key
            // (and get rate-limited) instead of all mapping to "unknown" and bypassing throttling.
            // Forwarded headers count only behind a trusted proxy, so a client cannot pick its bucket.
            var ipAddress = context.Request.GetTrustedClientIpString();
            // A missing IP still yields the key "ip:" with an empty address.
            return $"ip:{ipAddress}";
        }

        /// <summary>
        /// Reads the "package" claim and tries the enum name first, then an integer cast.
        /// </summary>
        private PackageEnum? GetPackageFromClaims(ClaimsPrincipal user)
        {
            var packageClaim = user.FindFirst("package")?.Value;
            if (!string.IsNullOrEmpty(packageClaim))
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings, and
                // numbers outside the defined members are not rejected.
                if (Enum.TryParse<PackageEnum>(packageClaim, out var package))
                {
                    return package;
                }

                // Try to parse as integer
                if (int.TryParse(packageClaim, out var packageId))
                {
                    return (PackageEnum)packageId;
                }
            }

            // A missing, empty or unparsable claim yields null, which also keeps the Sentry event
            // in OnActionExecutionAsync from firing.
            return null;
        }

        private bool GetGiftEligibilityFromClaims(ClaimsPrincipal user)
        {
            var giftEligibilityClaim = user.FindFirst("gift_eligibility")?.Value;
            // True only when the claim parses as boolean true (e.g. "true" or "True"); a missing
            // claim, "1" or "yes" gives false.
            return bool.TryParse(giftEligibilityClaim, out var isEligible) && isEligible;
        }

        private bool GetIsGiftFromClaims(ClaimsPrincipal user)
        {
            var isGiftClaim = user.FindFirst("is_gift")?.Value;
            // Same parsing rule as gift eligibility: only a claim that parses to true counts.
            return bool.TryParse(isGiftClaim, out var isGift) && isGift;
        }

        /// <summary>
        /// Used when DI has no strategy. A missing required service throws
        /// InvalidOperationException, which the caller's catch logs and rethrows. The settings
        /// options are optional and may be passed as null.
        /// </summary>
        private IRateLimitValidationStrategy CreateDefaultStrategy(HttpContext httpContext)
        {
            var redisStore = httpContext.RequestServices.GetRequiredService<IRedisRateLimitStore>();
            var keyGenerator = httpContext.RequestServices.GetRequiredService<IRateLimitKeyGenerator>();
            var configurationResolver = httpContext.RequestServices.GetRequiredService<IRateLimitConfigurationResolver>();
            var fallbackSettings = httpContext.RequestServices
                .GetService<IOptions<ApiEndpointRateLimitSettings>>();
            return new DefaultRateLimitValidationStrategy(
                redisStore, keyGenerator, configurationResolver, fallbackSettings);
        }

        /// <summary>
        /// Builds the 429 JSON body: the error code falls back to 2 and the message falls back to
        /// the built-in text when the strategy gave none; the reason, solution and action fields
        /// pass through unchanged.
        /// </summary>
        private IActionResult CreateRateLimitResponse(RateLimitResult result)
        {
            var response = new RateLimitApiResult(
                isSuccess: false,
                errorCode: _errorStatusCode ?? 2,
                exceptionMessage: result.Message ?? "درخواست شما بیش از حد مجاز است. لطفاً بعداً تلاش کنید.",
                reason: result.Reason,
                solution: result.Solution,
                action: result.Action,
                actionType: result.ActionType);

            return new JsonResult(response)
            {
                StatusCode = StatusCodes.Status429TooManyRequests
            };
        }

        /// <summary>
        /// The anonymous dual path sends only the policy, denied scopes and count. The other path
        /// sends the IP, user agent, path, headers except Authorization and Cookie, client
        /// identifier, package and trusted IP.
        /// </summary>
        private void SendBaleRateLimitNotification(HttpContext context, RateLimitContext rateLimitContext, RateLimitResult validationResult, bool isAnonymousDual)
        {
            try
            {
                // The catch only covers building the message; failures inside the Task.Run sends
                // are not observed here.
                if (context == null) return;


                if (isAnonymousDual)
                {
                    var sanitizedMessage =
                        $"Rate limit exceeded\nPolicy: {validationResult.PolicyKey}\nDenied scopes: {DescribeRejectedScopes(validationResult)}\nCount: {validationResult.CurrentRequests}";

                    // The discarded task runs in the background, so the request does not wait for
                    // the send.
                    _ = Task.Run(() => StaticHelpers.BaleAsync(sanitizedMessage, BaleChatId));
                    return;
                }

                var counter = validationResult.CurrentRequests;
                var ipAddress = context.Request.GetIpAddressString();
                var userAgent = context.Request.GetUserAgent() ?? "Unknown";
                var endpoint = context.Request.Path.Value ?? "Unknown";
                var headers = new StringBuilder();
                foreach (var header in context.Request.Headers)
                {
                    // Header names are compared case-insensitively, and only the first value of
                    // each remaining header is written.
                    if (header.Key.Equals("Authorization", StringComparison.OrdinalIgnoreCase)
                        || header.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase))
                        continue;
                    headers.AppendLine($"{header.Key}: {header.Value.FirstOrDefault()}");
                }

                // The counter appears on both sides of the slash, e.g. "12 / 12".
                var message = $"R: {ipAddress} {counter} / {counter}\n{userAgent}\n{endpoint}\n{headers} " +
                              $"\n {rateLimitContext.ClientIdentifier} \n {rateLimitContext.Package} \n {rateLimitContext.IpAddress}";

                // Fire and forget
                _ = Task.Run(() => StaticHelpers.BaleAsync(message, BaleChatId));
            }
            catch (Exception)
            {
                // Ignore notification errors
            }
        }
        /// <summary>
        /// Append adds values rather than replacing existing ones. Retry-After is rounded up to
        /// whole seconds, so 1.2 s gives "2"; a null, zero or negative RetryAfter omits the header.
        /// </summary>
        private static void AddRateLimitHeaders(HttpContext httpContext, RateLimitResult result)
        {
            httpContext.Response.Headers.Append("X-RateLimit-Remaining", result.RemainingRequests.ToString());
            if (result.RetryAfter is { } retryAfter && retryAfter > TimeSpan.Zero)
            {
                httpContext.Response.Headers.Append("Retry-After", ((long)Math.Ceiling(retryAfter.TotalSeconds)).ToString());
            }
        }
    }
}
