/*
 * Decides whether a request may proceed under its endpoint rate limit, and builds the denial
 * result with its reason, offer and action text. ValidateRequestAsync first bypasses requests
 * whose endpoint is disabled or whitelisted. Unauthenticated requests whose anonymous policy is
 * enabled go to an atomic two-counter admission on identity plus IP. All other requests compare
 * one stored count against the configured limit. The optional atomic store and anonymous policy
 * resolver are found by casting the injected store and resolver, and an enabled opt-in without
 * them throws a configuration exception.
 */
using Valmedex.Corelib.Enums;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.RateLimit.ApiResults;
using Valmedex.Corelib.RateLimit.Configurations;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Diagnostics;
using Valmedex.Corelib.RateLimit.Exceptions;
using Valmedex.Corelib.RateLimit.Models;
using Microsoft.Extensions.Options;
using System.Text;

namespace Valmedex.Corelib.RateLimit.Strategies;

/// <summary>
/// Default Rate Limit Validation Strategy
/// Extracts validation and error handling logic from Actions and Filters
/// </summary>
public class DefaultRateLimitValidationStrategy : IRateLimitValidationStrategy
{
    private readonly IRedisRateLimitStore _rateLimitStore;
    private readonly IRateLimitKeyGenerator _keyGenerator;
    private readonly IRateLimitConfigurationResolver _configurationResolver;
    /// <summary>
    /// Null when the three-argument constructor or a null options object is used; only
    /// HasAnyAnonymousIpLimitInSettings reads it.
    /// </summary>
    private readonly ApiEndpointRateLimitSettings? _settings;
    /// <summary>
    /// Set only when the injected store also implements the atomic interface.
    /// ResolveAnonymousPolicy throws before the dual path can run with this null.
    /// </summary>
    private readonly IAtomicRedisRateLimitStore? _atomicRateLimitStore;
    /// <summary>
    /// Set only when the injected configuration resolver also implements the anonymous policy
    /// capability; when null, anonymous requests take the single-counter path unless settings
    /// declare the opt-in.
    /// </summary>
    private readonly IAnonymousRateLimitPolicyResolver? _anonymousPolicyResolver;

    /// <summary>
    /// Chains with null settings, so the settings check in ResolveAnonymousPolicy always reports no
    /// opt-in and cannot throw.
    /// </summary>
    public DefaultRateLimitValidationStrategy(
        IRedisRateLimitStore rateLimitStore,
        IRateLimitKeyGenerator keyGenerator,
        IRateLimitConfigurationResolver configurationResolver)
        : this(rateLimitStore, keyGenerator, configurationResolver, null)
    {
    }

    public DefaultRateLimitValidationStrategy(
        IRedisRateLimitStore rateLimitStore,
        IRateLimitKeyGenerator keyGenerator,
        IRateLimitConfigurationResolver configurationResolver,
        IOptions<ApiEndpointRateLimitSettings>? settings)
    {
        ArgumentNullException.ThrowIfNull(rateLimitStore);
        ArgumentNullException.ThrowIfNull(keyGenerator);
        ArgumentNullException.ThrowIfNull(configurationResolver);

        _rateLimitStore = rateLimitStore;
        _keyGenerator = keyGenerator;
        _configurationResolver = configurationResolver;
        _settings = settings?.Value;
        // Capabilities are detected once here, so a store or resolver swapped later is not
        // re-examined.
        _atomicRateLimitStore = rateLimitStore as IAtomicRedisRateLimitStore;
        _anonymousPolicyResolver = configurationResolver as IAnonymousRateLimitPolicyResolver;
    }

    /// <summary>
    /// Convert status code to error message
    /// </summary>
    private static string? GetMessageFromErrorCode(int errorCode)
    {
        // Each block of 1000 codes maps to one result enum family, e.g. 2050 is cast to
        // PersonApiResults; negative codes or codes of 6000 and above give null.
        System.Enum? resultEnum = errorCode switch
        {
            >= 0 and < 1000 => (GeneralApiResults)errorCode,
            >= 1000 and < 2000 => (CompanyApiResults)errorCode,
            >= 2000 and < 3000 => (PersonApiResults)errorCode,
            >= 3000 and < 4000 => (NewsApiResults)errorCode,
            >= 4000 and < 5000 => (AccountApiResults)errorCode,
            >= 5000 and < 6000 => (AiApiResults)errorCode,
            _ => null
        };

        // A cast int can hold a value the enum does not name, so IsDefined decides: an unnamed
        // code returns null and callers fall back to their generic denial text.
        return resultEnum is not null && System.Enum.IsDefined(resultEnum.GetType(), resultEnum)
            ? resultEnum.GetDisplayName()
            : null;
    }

    /// <summary>
    /// Validate rate limit for a request
    /// </summary>
    public async Task<RateLimitResult> ValidateRequestAsync(
        RateLimitContext context,
        int statusCode,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(context);

        // A disabled endpoint returns before any whitelist lookup or counter access, so it
        // consumes nothing.
        if (!_configurationResolver.IsRateLimitingEnabled(context.Endpoint, context.Controller, context.Group))
        {
            return RateLimitResult.Bypass();
        }

        // Authenticated requests never get an anonymous policy, so they always reach the
        // single-counter path unless whitelisted.
        AnonymousRateLimitPolicy? anonymousPolicy = context.IsAuthenticated
            ? null
            : ResolveAnonymousPolicy(context);
        bool isDualPolicy = anonymousPolicy is { IsEnabled: true };

        // The dual path checks the whitelist through the capability resolver using the canonical
        // IP, which is also cached on the context for the admission step; the other path passes
        // the raw IpAddress.
        bool isWhitelisted = isDualPolicy && _anonymousPolicyResolver != null
            ? await _anonymousPolicyResolver.IsRequestWhitelistedAsync(
                context.Endpoint,
                ResolveCanonicalIp(context),
                context.UserAgent,
                cancellationToken)
            : await _configurationResolver.IsRequestWhitelisted(
                context.Endpoint,
                context.IpAddress,
                context.UserAgent);

        if (isWhitelisted)
        {
            return RateLimitResult.Bypass();
        }

        if (isDualPolicy)
        {
            // The null-forgiving operator holds because isDualPolicy is true only when the pattern
            // matched a non-null policy.
            return await AcquireAnonymousDualAsync(context, anonymousPolicy!, statusCode, cancellationToken);
        }

        return await ValidateLegacyAsync(context, statusCode, cancellationToken);
    }

    /// <summary>
    /// Resolves the anonymous dual-counter policy for an unauthenticated request.
    /// Fails fast when the endpoint opts into the anonymous IP limit but the capabilities it needs
    /// are not registered, so the opt-in can never silently fall back to a weaker limiter.
    /// </summary>
    private AnonymousRateLimitPolicy? ResolveAnonymousPolicy(RateLimitContext context)
    {
        if (_anonymousPolicyResolver == null)
        {
            // With no capability resolver, an opt-in declared in settings would otherwise be
            // ignored silently, so it throws instead.
            if (HasAnyAnonymousIpLimitInSettings())
            {
                throw new RateLimitConfigurationException(
                    $"An endpoint is configured with IsAnonymousIpLimitEnabled, but the registered " +
                    $"{nameof(IRateLimitConfigurationResolver)} ({_configurationResolver.GetType().FullName}) " +
                    $"does not implement {nameof(IAnonymousRateLimitPolicyResolver)}. Implement the capability " +
                    "or turn the opt-in off.");
            }

            // No capability and no opt-in: null sends the request to the single-counter path.
            return null;
        }

        AnonymousRateLimitPolicy policy = _anonymousPolicyResolver.ResolveAnonymousPolicy(
            context.Endpoint,
            context.Controller,
            context.Group);

        // An enabled policy needs both counters admitted in one atomic step, which only the atomic
        // store offers.
        if (policy.IsEnabled && _atomicRateLimitStore == null)
        {
            throw new RateLimitConfigurationException(
                $"Rate limit policy '{policy.PolicyKey}' opts into the anonymous IP limit, but the registered " +
                $"{nameof(IRedisRateLimitStore)} ({_rateLimitStore.GetType().FullName}) does not implement " +
                $"{nameof(IAtomicRedisRateLimitStore)}. Two counters cannot be admitted atomically without it.");
        }

        return policy;
    }

    /// <summary>
    /// True when appsettings declares the <c>IsAnonymousIpLimitEnabled</c> opt-in
    /// on any endpoint or default configuration. Only consulted when no capability resolver is
    /// registered at all.
    /// </summary>
    private bool HasAnyAnonymousIpLimitInSettings()
    {
        return _settings != null && _settings.HasAnyAnonymousIpLimitEnabled();
    }

    /// <summary>
    /// Admits an anonymous request against the identity counter and the IP shield counter in one atomic
    /// admission. Denial and consumption correspond exactly: a denied request consumes nothing.
    /// </summary>
    private async Task<RateLimitResult> AcquireAnonymousDualAsync(
        RateLimitContext context,
        AnonymousRateLimitPolicy policy,
        int statusCode,
        CancellationToken cancellationToken)
    {
        string canonicalIp = ResolveCanonicalIp(context);
        // A fingerprint flag with a blank value is treated as no fingerprint. Identity then falls
        // back to the canonical IP under the no-fingerprint scope, so its counter stays apart from
        // the IP shield below.
        bool hasFingerprint = context.HasFingerprint && !string.IsNullOrWhiteSpace(context.Fingerprint);
        // Example: fingerprint "abc" keys identity on "abc" in the Fingerprint scope; without one,
        // identity keys on the canonical IP in the NoFingerprint scope, which differs from the Ip
        // scope key below.
        RateLimitScope identityScope = hasFingerprint ? RateLimitScope.Fingerprint : RateLimitScope.NoFingerprint;
        string identityTarget = hasFingerprint ? context.Fingerprint! : canonicalIp;

        // Both counters share the policy's time window; only the identity limit varies, chosen by
        // whether a fingerprint is present.
        RateLimitScopeRequest[] requests =
        [
            new RateLimitScopeRequest(
                identityScope,
                _keyGenerator.GenerateAnonymousScopeKey(identityScope, identityTarget, context.Endpoint,
                    context.Controller, context.Group),
                policy.GetIdentityRequestLimit(hasFingerprint),
                policy.TimeWindow),
            new RateLimitScopeRequest(
                RateLimitScope.Ip,
                _keyGenerator.GenerateAnonymousScopeKey(RateLimitScope.Ip, canonicalIp, context.Endpoint,
                    context.Controller, context.Group),
                policy.IpRequestLimit,
                policy.TimeWindow)
        ];

        // The null-forgiving operator holds because ResolveAnonymousPolicy throws for an enabled
        // policy when the atomic store is absent.
        RateLimitAcquisitionResult acquisition = await _atomicRateLimitStore!.TryAcquireAsync(requests, cancellationToken);

        if (acquisition.IsAllowed)
        {
            return new RateLimitResult
            {
                IsAllowed = true,
                RemainingRequests = acquisition.RemainingRequests,
                CurrentRequests = acquisition.CurrentRequests,
                Disposition = RateLimitDisposition.DualConsumed,
                PolicyKey = policy.PolicyKey,
                Scopes = acquisition.Scopes
            };
        }

        // One metric is recorded per rejected scope, so a request over both limits records two
        // denials.
        foreach (RateLimitScopeResult rejected in acquisition.RejectedScopes)
        {
            RateLimitMetrics.RecordAnonymousDenial(policy.PolicyKey, rejected.Scope);
        }

        // Relies on the store setting PrimaryRejectedScope whenever IsAllowed is false;
        // Nullable.Value throws InvalidOperationException if it is null.
        RateLimitScopeResult primary = acquisition.PrimaryRejectedScope!.Value;
        string errorMessage = ResolveDenialMessage(statusCode, context);
        
        // The reason cites the primary rejected scope's limit, and the retry text uses the store's
        // RetryAfter instead of the full window; e.g. IP limit 30 over 1 hour with 10 minutes left
        // reports 30 requests per 1 hour and a 10-minute retry.
        var (reason, solution, action, actionType) = GetRateLimitMessages(context, primary.RequestLimit, policy.TimeWindow, acquisition.RetryAfter);

        RateLimitResult result = RateLimitResult.Deny("RATE_LIMIT_EXCEEDED", errorMessage,
            primary.CurrentRequests, acquisition.RetryAfter, reason, solution, action, actionType);
        // Deny fills the common fields; the dual-specific ones are set afterwards so callers can
        // tell which policy and scope rejected the request.
        result.Disposition = RateLimitDisposition.DualConsumed;
        result.PolicyKey = policy.PolicyKey;
        result.Scopes = acquisition.Scopes;
        result.PrimaryRejectedScope = primary.Scope;
        // A denied request consumed nothing, and zero is reported whatever Deny set.
        result.RemainingRequests = 0;
        return result;
    }

    /// <summary>
    /// Single-counter path for authenticated requests and endpoints that did not opt into the dual policy.
    /// </summary>
    private async Task<RateLimitResult> ValidateLegacyAsync(
        RateLimitContext context,
        int statusCode,
        CancellationToken cancellationToken)
    {
        // Authenticated requests also count as fingerprint clients when the resolver picks a
        // configuration.
        bool isFingerprint = context.IsAuthenticated || context.HasFingerprint;
        var configuration = _configurationResolver.GetConfiguration(
            context.Endpoint,
            context.IsAuthenticated,
            context.Controller,
            context.Package,
            isFingerprint,
            context.IsGift,
            context.Group);

        string key = _keyGenerator.GenerateKey(
            context.ClientIdentifier,
            context.Endpoint,
            context.IsAuthenticated,
            context.Controller,
            context.Package,
            context.Group);

        // This path only reads the stored count; it changes no counter itself.
        int currentCount = await _rateLimitStore.GetRequestCountAsync(key, cancellationToken);

        // The limit is reached when the count equals it: with limit 10, count 10 is denied, while
        // count 9 is allowed with remaining 10 - 9 - 1 = 0.
        if (currentCount >= configuration.RequestLimit)
        {
            // Resolve error message
            string? errorMessage = GetMessageFromErrorCode(statusCode);
            if (string.IsNullOrEmpty(errorMessage))
            {
                // Without a named error code, the generic text depends on the caller's tier:
                // anonymous, no package or a package below Person, or a paying user; the status
                // code is appended on its own line.
                if (!context.IsAuthenticated)
                {
                    errorMessage = ApiResultMessages.RateLimit_DenialAnonymous + "\n" + statusCode;
                }
                else if (!context.Package.HasValue || context.Package.Value < PackageEnum.Person)
                {
                    errorMessage = ApiResultMessages.RateLimit_DenialSubscriptionRequired + "\n" + statusCode;
                }
                else
                {
                    errorMessage = ApiResultMessages.RateLimit_DenialAuthenticated + "\n" + statusCode;
                }
            }
            
            string safeErrorMessage = EnsureUtf8Encoding(errorMessage);

            var (reason, solution, action, actionType) = GetRateLimitMessages(
                context,
                configuration.RequestLimit,
                configuration.TimeWindow);

            // Without a store-supplied retry time, the full configured window is reported as the
            // retry delay.
            return RateLimitResult.Deny("RATE_LIMIT_EXCEEDED", safeErrorMessage,
                currentCount, configuration.TimeWindow, reason, solution, action, actionType);
        }

        // The trailing minus one counts the request now being admitted.
        int remaining = configuration.RequestLimit - currentCount - 1;
        return RateLimitResult.Allow(remaining);
    }

    /// <summary>
    /// Same lookup as the single-counter path but without the package-based subscription branch; it
    /// chooses only between the anonymous and authenticated texts.
    /// </summary>
    private static string ResolveDenialMessage(int statusCode, RateLimitContext context)
    {
        string? errorMessage = GetMessageFromErrorCode(statusCode);
        if (!string.IsNullOrEmpty(errorMessage))
        {
            return EnsureUtf8Encoding(errorMessage);
        }

        errorMessage = context.IsAuthenticated
            ? ApiResultMessages.RateLimit_DenialAuthenticated + "\n" + statusCode
            : ApiResultMessages.RateLimit_DenialAnonymous + "\n" + statusCode;

        return EnsureUtf8Encoding(errorMessage);
    }

    /// <summary>
    /// Canonical client IP from <see cref="RateLimitContext"/>, resolved through the shared
    /// normalization so the anonymous IP shield always keys on one form.
    /// </summary>
    private static string ResolveCanonicalIp(RateLimitContext context)
    {
        // A canonical IP already resolved for this request is reused, so both the whitelist check
        // and the two keys see the same value.
        if (!string.IsNullOrWhiteSpace(context.CanonicalIpAddress))
        {
            return context.CanonicalIpAddress;
        }

        // The normalized value is written back to the context, so later calls for the same request
        // skip normalization.
        string normalized = Services.RateLimitIpNormalizer.Normalize(context.HttpRequest);
        context.CanonicalIpAddress = normalized;
        return normalized;
    }

    private static string EnsureUtf8Encoding(string message)
    {
        // Round-tripping through UTF-8 keeps valid text unchanged; an unpaired surrogate becomes
        // the replacement character under the default encoder fallback.
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        return Encoding.UTF8.GetString(bytes);
    }

    private (string reason, string solution, string action, RateLimitActionType actionType) GetRateLimitMessages(RateLimitContext context, int requestLimit, TimeSpan timeWindow, TimeSpan? retryAfter = null)
    {
        string timeWindowPersian = FormatTimeWindowPersian(timeWindow);
        // The reason names the configured window, while the retry text prefers retryAfter when
        // given, so the two can differ.
        string retryMessageTime = FormatTimeWindowPersian(retryAfter ?? timeWindow);
        
        StringBuilder reason = new StringBuilder();
        reason.Append("سقف مجاز ");
        reason.Append(requestLimit);
        reason.Append(" درخواست شما برای ");
        reason.Append(timeWindowPersian);
        reason.Append(" تکمیل شده است.");
        
        string offer;
        string action;
        RateLimitActionType actionType;

        // Anonymous callers are always offered the gift; authenticated callers get it only with no
        // package or Invalid plus gift eligibility. E.g. an authenticated Person subscriber gets
        // the buy or upgrade offer.
        bool offerGift = !context.IsAuthenticated
            || ((!context.Package.HasValue || context.Package.Value == PackageEnum.Invalid) && context.IsGiftEligible);

        if (offerGift)
        {
            offer = "با فعال‌سازی اشتراک هدیه ۳روزه امکان دسترسی به اطلاعات بیشتری را برای خود فعال کنید";
            action = "اشتراک ۳ روز هدیه";
            actionType = RateLimitActionType.GiftSubscription;
        }
        else
        {
            offer = "با خرید/ارتقا اشتراک امکان دسترسی به اطلاعات بیشتری را برای خود فعال کنید";
            action = "خرید/ارتقا اشتراک";
            actionType = RateLimitActionType.BuySubscription;
        }
        
        // The solution is the offer, a line break, then the retry sentence with the formatted
        // wait.
        StringBuilder solution = new StringBuilder();
        solution.Append(offer);
        solution.AppendLine();
        solution.Append(". در غیر این صورت بعد از گذشت ");
        solution.Append(retryMessageTime);
        solution.Append(" مجددا تلاش کنید.");

        return (reason.ToString(), solution.ToString(), action, actionType);
    }

    private static string FormatTimeWindowPersian(TimeSpan timeWindow)
    {
        // Picks the largest whole unit and truncates: 36 hours gives 1 day, 90 minutes gives 1
        // hour, 45 seconds gives 45 seconds, and anything under one second gives 0 seconds.
        if (timeWindow.TotalDays >= 1)
        {
            int days = (int)timeWindow.TotalDays;
            return $"{days} روز";
        }

        if (timeWindow.TotalHours >= 1)
        {
            int hours = (int)timeWindow.TotalHours;
            return $"{hours} ساعت";
        }

        if (timeWindow.TotalMinutes >= 1)
        {
            int minutes = (int)timeWindow.TotalMinutes;
            return $"{minutes} دقیقه";
        }

        int seconds = (int)timeWindow.TotalSeconds;
        return $"{seconds} ثانیه";
    }
}
