namespace Valmedex.Corelib.Tracing
{
    /// <summary>
    /// Bound from the "Sentry" section. Enabled defaults to false, so nothing is registered unless
    /// configuration turns it on.
    /// </summary>
    public class SentryConfiguration
    {
        public string Dsn { get; set; } = string.Empty;
        public double SampleRate { get; set; } = 1.0;
        /// <summary>
        /// This default is used only when the section sets Environment. Otherwise the lowercased
        /// host environment name is used.
        /// </summary>
        public string Environment { get; set; } = "Production";
        public bool Enabled { get; set; }
        /// <summary>
        /// 30720 is 30 × 1024.
        /// </summary>
        public int MaxRequestBodySize { get; set; } = 30720;
        public string[] ExcludePaths { get; set; } = [];
        public string Release { get; set; } = "1.0.0";

        /// <summary>
        /// Becomes the "service" tag on every event.
        /// </summary>
        public string ServiceName { get; set; } = "no-service-name";
        public bool Debug { get; set; }

        /// <summary>
        /// Sampling rate for transactions (0.0 – 1.0).
        ///        // When set: fixed sampling at the specified rate.
        ///        // When 0 (default): auto-selects 100% in Production, 50% otherwise.
        /// </summary>
        public double TracesSampleRate { get; set; }

        /// <summary>
        /// To send additional data about the user (e.g. the User ID and IP Address) to enhance performance and error reports.
        /// </summary>
        public bool SendDefaultPii { get; set; }
        /// <summary>
        /// When this is false, ProfilesSampleRate is ignored and the profiling integration is not
        /// added.
        /// </summary>
        public bool ProfilesEnabled { get; set; }

        /// <summary>
        /// Sampling rate for profiling (0.0 – 1.0).
        /// 0 = auto (100% prod, 50% others).
        /// </summary>
        public double ProfilesSampleRate { get; set; }
        public bool OpenTelemetryEnabled { get; set; }
        /// <summary>
        /// Consulted only when MinimumEventLevel is null.
        /// </summary>
        public bool IgnoreWarnings { get; set; }
        /// <summary>
        /// Takes precedence over IgnoreWarnings. Events below this level are dropped.
        /// </summary>
        public DiagnosticLevel? MinimumEventLevel { get; set; }

        /// <summary>
        /// Enables Sentry Structured Logs. When true, calls to Sentry.Extensions.Logging.ILogger methods are also sent to Sentry as structured logs. These can be queried, aggregated, and visualized on the Logs within Sentry.
        /// Defaults to false until Sentry.Extensions.Logging is released, at which point this will default to true.
        /// </summary>
        public bool EnableLogs { get; set; } = false;
    }
}
