// Stand-in for the Sentry.Hangfire package, which is not served here: UseSentry adds a Hangfire
// server filter that reports a failed job to Sentry.
using Hangfire;
using Hangfire.Server;

namespace Sentry.Hangfire;

public static class SentryHangfireExtensions
{
    public static IGlobalConfiguration UseSentry(this IGlobalConfiguration configuration)
    {
        return configuration.UseFilter(new SentryServerFilter());
    }
}

internal sealed class SentryServerFilter : IServerFilter
{
    public void OnPerforming(PerformingContext context)
    {
    }

    public void OnPerformed(PerformedContext context)
    {
        if (context.Exception is null || context.ExceptionHandled)
            return;

        SentrySdk.CaptureException(context.Exception, scope =>
        {
            scope.SetTag("hangfire.job_id", context.BackgroundJob.Id);
            scope.SetTag("hangfire.job_type", context.BackgroundJob.Job.Type.FullName ?? context.BackgroundJob.Job.Type.Name);
        });
    }
}
