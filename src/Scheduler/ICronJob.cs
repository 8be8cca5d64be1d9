/*
 * Declares one parameterless async method, ExecuteAsync, for an implementing job to run.
 */
namespace Valmedex.Corelib.Scheduler;

public interface ICronJob
{
    Task ExecuteAsync();
}
