namespace Valmedex.Corelib.Domain;

/// <summary>
/// Untyped marker for every entity.
/// </summary>
public interface IEntity
{
}

/// <summary>
/// Typed key on top of the untyped marker interface.
/// </summary>
public interface IEntity<TKey>:IEntity
{
    TKey Id { get; set; }
}
