/*
 * Generic repository contract over Entity<TKey>: asynchronous add and fetch by id, plus a
 * synchronous Update.
 */
using Valmedex.Corelib.Domain;

public interface IBaseRepository<TEntity,TKey> where TEntity:Entity<TKey>
{
    Task AddAsync(TEntity entity, CancellationToken cancellationToken = default);
    Task<TEntity> GetByIdAsync(TKey id, CancellationToken cancellationToken = default);
    void Update(TEntity entity);
}
