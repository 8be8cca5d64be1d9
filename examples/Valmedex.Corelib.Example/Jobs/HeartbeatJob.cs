using Valmedex.Corelib.Scheduler;

namespace Valmedex.Corelib.Example.Jobs;

/// <summary>
/// The example's one cron job: it logs that the scheduler is alive.
/// </summary>
[Cron(CronExpression.EVERY_MINUTE)]
public class HeartbeatJob(ILogger<HeartbeatJob> logger) : ICronJob
{
    public Task ExecuteAsync()
    {
        logger.LogInformation("Heartbeat at {Time:O}", DateTimeOffset.UtcNow);
        return Task.CompletedTask;
    }
}
