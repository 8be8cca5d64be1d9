using FluentValidation;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Valmedex.Corelib.Exceptions;
using Sentry;
using Sentry.AspNetCore;
using Sentry.OpenTelemetry;

namespace Valmedex.Corelib.Tracing
{
    public static class SentryExtensions
    {
        /// <summary>
        /// Reads the "Sentry" section. When Enabled is false, the builder is returned without
        /// calling UseSentry.
        /// </summary>
        public static IWebHostBuilder UseValmedexSentry(this IWebHostBuilder builder,
            IConfiguration configuration, IHostEnvironment environment)
        {
            var sentryConfig = new SentryConfiguration();
            configuration.GetSection("Sentry").Bind(sentryConfig);
            // The exception handlers read the same section through IOptions<SentryConfiguration>.
            builder.ConfigureServices(services => services.Configure<SentryConfiguration>(configuration.GetSection("Sentry")));

            if (!sentryConfig.Enabled)
            {
                return builder;
            }

            // Resolved before UseSentry, so the options callback only receives the final value.
            var sentryEnvironment = ResolveEnvironment(configuration, sentryConfig, environment);

            return builder.UseSentry(options => ConfigureOptions(options, sentryConfig, environment, sentryEnvironment));
        }

        /// <summary>
        /// Reads the raw key because the bound object always holds "Production" when the key is
        /// absent. A missing key on a "Development" host gives "development"; "Staging" is kept as
        /// written.
        /// </summary>
        internal static string ResolveEnvironment(
            IConfiguration configuration, SentryConfiguration sentryConfig, IHostEnvironment environment)
        {
            var sentrySection = configuration.GetSection("Sentry");

            return string.IsNullOrWhiteSpace(sentrySection["Environment"])
                ? environment.EnvironmentName.ToLowerInvariant()
                : sentryConfig.Environment;
        }

        internal static void ConfigureOptions(
            SentryAspNetCoreOptions options, SentryConfiguration sentryConfig,
            IHostEnvironment environment, string sentryEnvironment)
        {
            // Core
            options.Dsn = sentryConfig.Dsn;
            options.Environment = sentryEnvironment;
            // Keeps the tag non-null if binding set ServiceName to null.
            options.DefaultTags["service"] = sentryConfig.ServiceName ?? "no-service-name";
            options.DefaultTags["region"] = "Iran";
            if (sentryConfig.ProfilesEnabled)
            {
                // 0 means automatic: 1.0 in Production and 0.5 elsewhere. Any other value is used
                // as is.
                options.ProfilesSampleRate = sentryConfig.ProfilesSampleRate == 0
                    ? (environment.IsProduction() ? 1.0 : 0.5)
                    : sentryConfig.ProfilesSampleRate;
                options.AddProfilingIntegration();
            }

            if (sentryConfig.Debug)
            {
                // Assigned only when true, so the SDK default stays in place otherwise.
                options.Debug = sentryConfig.Debug;
            }
            if (sentryConfig.OpenTelemetryEnabled)
            {
                options.UseOpenTelemetry();
            }

            options.PropagateTraceparent = true;

            // Performance
            var tracesSampleRate = sentryConfig.TracesSampleRate == 0
                ? (environment.IsProduction() ? 1.0 : 0.5) : sentryConfig.TracesSampleRate;
            options.TracesSampleRate = tracesSampleRate;
            // Transactions whose name contains "health" (case-sensitive) get rate 0, so they are
            // never traced. A null name falls through to the configured rate.
            options.TracesSampler = context =>
            {
                // Optional sampling decisions. Sampling decision priority is:
                //
                // 1. Either set by any code of the current process (tracer.StartActive(sampling:x)) or propagated decision from upstream process
                //    (via any of the currently supported propagation methods like W3C tracecontext or b3headers)
                // 2. Decision computed with @Sentry.Options.TracesSampler function (see above), if defined
                // 3. Decision computed with @Sentry.Options.TracesSampleRate rate, if defined
                return context.TransactionContext.Name?.Contains("health") == true ? 0 : tracesSampleRate;
            };
            // Fixed limits: up to 100 breadcrumbs and 400 queued items. Shutdown waits at most 5
            // seconds to flush.
            options.MaxBreadcrumbs = 100;
            // To send additional data about the user (e.g. the User ID and IP Address) to enhance performance and error reports.
            options.SendDefaultPii = sentryConfig.SendDefaultPii;
            options.MaxQueueItems = 400;
            options.ShutdownTimeout = TimeSpan.FromSeconds(5);

            // Reliability
            // The causes of the failed request can be gathered from events like exception, logs, or rejected authorization.
            options.CaptureFailedRequests = true;

            // Logging
            // Enable Sentry Structured Logs
            // Calls to Sentry.Extensions.Logging.ILogger methods are also sent to Sentry as structured logs.
            // These can be queried, aggregated, and visualized on the Logs within Sentry.
            // Defaults to false until Sentry.Extensions.Logging is released, at which point this will default to true.
            options.EnableLogs = sentryConfig.EnableLogs;

            // Filters
            options.AddExceptionFilterForType<OperationCanceledException>();
            // Each filtered type is treated as an expected error and is not reported.
            options.AddExceptionFilterForType<NotEnoughCreditsException>();
            // Drops AppException with a status below 500, so only 5xx AppExceptions are still
            // reported.
            options.AddExceptionFilter(new AppExceptionClientErrorFilter());
            options.AddExceptionFilterForType<UnauthorizedAccessException>();
            options.AddExceptionFilterForType<MaximumSessionsReachedException>();
            options.AddExceptionFilterForType<BusinessException>();
            options.AddExceptionFilterForType<ValidationException>();
            options.AddExceptionFilterForType<ServiceException>();
            options.AddExceptionFilterForType<ForbiddenException>();
            options.AddExceptionFilterForType<PackageExpiredException>();
            // Returning null drops the event.
            options.SetBeforeSend(sentryEvent =>
            {
                if (sentryEvent != null)
                {
                    // Prefer explicit level config over the bool shortcut
                    if (sentryConfig.MinimumEventLevel is not null)
                    {
                        // Comparison relies on DiagnosticLevel ordering from Debug up to Fatal. A
                        // missing level counts as Info, so a Warning minimum drops it.
                        var eventLevel = MapSentryLevelToDiagnosticLevel(sentryEvent.Level);
                        if (eventLevel < sentryConfig.MinimumEventLevel.Value)
                            return null;
                    }
                    else if (sentryConfig.IgnoreWarnings &&
                             sentryEvent.Level == SentryLevel.Warning)
                    {
                        // Only Warning is dropped here; Debug and Info events still pass.
                        return null; // Filter out warnings, keep errors
                    }


                }

                return sentryEvent;
            });
        }

        /// <summary>
        /// Any value not listed, including null, maps to Info.
        /// </summary>
        private static DiagnosticLevel MapSentryLevelToDiagnosticLevel(SentryLevel? sentryLevel)
        {
            return sentryLevel switch
            {
                SentryLevel.Debug => DiagnosticLevel.Debug,
                SentryLevel.Info => DiagnosticLevel.Info,
                SentryLevel.Warning => DiagnosticLevel.Warning,
                SentryLevel.Error => DiagnosticLevel.Error,
                SentryLevel.Fatal => DiagnosticLevel.Fatal,
                _ => DiagnosticLevel.Info // sensible fallback
            };
        }
    }
    internal sealed class AppExceptionClientErrorFilter : Sentry.Extensibility.IExceptionFilter
    {
        /// <summary>
        /// Returning true tells Sentry to discard the exception.
        /// </summary>
        public bool Filter(Exception ex) =>
            ex is AppException appEx && (int)appEx.HttpStatusCode < 500;
    }
}
