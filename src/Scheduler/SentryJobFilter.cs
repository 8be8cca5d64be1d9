using Hangfire.Common;
using Hangfire.Server;
using Sentry;

namespace Valmedex.Corelib.Scheduler;

/// <summary>
/// Reports a cron job that throws to Sentry, tagged with the job's id and type.
/// </summary>
public sealed class SentryJobFilter : JobFilterAttribute, IServerFilter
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
