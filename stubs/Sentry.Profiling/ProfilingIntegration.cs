// Stand-in for the Sentry.Profiling package, which is not served here. Profiling samples the
// running process with the platform's native profiler; this stand-in only accepts the call, so
// options that turn profiling on still build and start.
namespace Sentry;

public static class SentryOptionsProfilingExtensions
{
    public static void AddProfilingIntegration(this SentryOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
    }
}
