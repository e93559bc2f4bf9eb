// Stand-in for ABP Framework: entities, aggregate roots and entity-not-found exception
namespace Volo.Abp.Domain.Entities;

public interface IEntity
{
}

public interface IEntity<TKey> : IEntity
{
    TKey Id { get; }
}

public abstract class Entity : IEntity
{
}

public abstract class Entity<TKey> : Entity, IEntity<TKey>
{
    public virtual TKey Id { get; protected set; } = default!;

    protected Entity() { }
    protected Entity(TKey id) => Id = id;
}

public abstract class BasicAggregateRoot<TKey> : Entity<TKey>
{
    protected BasicAggregateRoot() { }
    protected BasicAggregateRoot(TKey id) : base(id) { }
}

/// <summary>
/// ABP's AggregateRoot also carries a ConcurrencyStamp, which this stub lacks.
/// </summary>
public abstract class AggregateRoot<TKey> : BasicAggregateRoot<TKey>, IHasExtraProperties
{
    public virtual ExtraPropertyDictionary ExtraProperties { get; protected set; } = new();

    protected AggregateRoot() { }
    protected AggregateRoot(TKey id) : base(id) { }
}

public class EntityNotFoundException : AbpException
{
    public Type? EntityType { get; set; }
    public object? Id { get; set; }

    public EntityNotFoundException(Type entityType, object? id = null, Exception? innerException = null)
        : base(id == null ? $"There is no such an entity given id. Entity type: {entityType.FullName}"
            : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}", innerException)
    {
        EntityType = entityType;
        Id = id;
    }
}
