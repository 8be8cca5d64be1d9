/*
 * Base entity with a key and audit fields; CreatedAt defaults to construction time, and the
 * modification and deletion fields can be set only by derived types.
 */
namespace Valmedex.Corelib.Domain;

public class Entity<TKey> : IEntity<TKey>
{
    public TKey Id { get; set; }
    public long? CreatedBy { get; set; }
    public DateTimeOffset CreatedAt { get; private set; } = DateTimeOffset.Now;
    public long? ModifiedBy { get; protected set; }
    public DateTimeOffset? ModifiedAt { get; protected set; }
    public bool IsDelete { get; protected set; }
}

public abstract class Entity : Entity<long>
{
    protected Entity() { }
}
