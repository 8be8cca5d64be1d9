/*
 * Contract with a single awaitable SaveChangesAsync; the cancellation token is optional and
 * defaults to none.
 */
namespace Valmedex.Corelib.Domain;

public interface IUnitOfWork
{
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
