// Stand-in for ABP Framework: entities, aggregate roots, audit interfaces and bases, entity events
using Volo.Abp.Auditing;
using Volo.Abp.Data;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity
    {
        object?[] GetKeys();
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; }
    }

    public abstract class Entity : IEntity
    {
        public abstract object?[] GetKeys();
    }

    public abstract class Entity<TKey> : Entity, IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;

        protected Entity() { }
        protected Entity(TKey id) => Id = id;

        public override object?[] GetKeys() => new object?[] { Id };
    }

    public abstract class BasicAggregateRoot<TKey> : Entity<TKey>
    {
        protected BasicAggregateRoot() { }
        protected BasicAggregateRoot(TKey id) : base(id) { }
    }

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

        public EntityNotFoundException() { }
        public EntityNotFoundException(string message, Exception? innerException = null) : base(message, innerException) { }
        public EntityNotFoundException(Type entityType, object? id = null, Exception? innerException = null)
            : base(id == null ? $"There is no such an entity given id. Entity type: {entityType.FullName}"
                : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}", innerException)
        {
            EntityType = entityType;
            Id = id;
        }
    }
}

namespace Volo.Abp.Auditing
{
    public interface IHasCreationTime { DateTime CreationTime { get; } }
    public interface IMayHaveCreator { Guid? CreatorId { get; } }
    public interface ICreationAuditedObject : IHasCreationTime, IMayHaveCreator { }
    public interface IHasModificationTime { DateTime? LastModificationTime { get; } }
    public interface IModificationAuditedObject : IHasModificationTime { Guid? LastModifierId { get; } }
    public interface IAuditedObject : ICreationAuditedObject, IModificationAuditedObject { }
    public interface IHasDeletionTime : ISoftDelete { DateTime? DeletionTime { get; } }
    public interface IDeletionAuditedObject : IHasDeletionTime { Guid? DeleterId { get; } }
    public interface IFullAuditedObject : IAuditedObject, IDeletionAuditedObject { }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    public abstract class CreationAuditedEntity<TKey> : Entity<TKey>, ICreationAuditedObject
    {
        public virtual DateTime CreationTime { get; protected set; }
        public virtual Guid? CreatorId { get; protected set; }
        protected CreationAuditedEntity() { }
        protected CreationAuditedEntity(TKey id) : base(id) { }
    }

    public abstract class AuditedEntity<TKey> : CreationAuditedEntity<TKey>, IAuditedObject
    {
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }
        protected AuditedEntity() { }
        protected AuditedEntity(TKey id) : base(id) { }
    }

    public abstract class FullAuditedEntity<TKey> : AuditedEntity<TKey>, IFullAuditedObject
    {
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }
        protected FullAuditedEntity() { }
        protected FullAuditedEntity(TKey id) : base(id) { }
    }

    public abstract class CreationAuditedAggregateRoot<TKey> : AggregateRoot<TKey>, ICreationAuditedObject
    {
        public virtual DateTime CreationTime { get; protected set; }
        public virtual Guid? CreatorId { get; protected set; }
        protected CreationAuditedAggregateRoot() { }
        protected CreationAuditedAggregateRoot(TKey id) : base(id) { }
    }

    public abstract class AuditedAggregateRoot<TKey> : CreationAuditedAggregateRoot<TKey>, IAuditedObject
    {
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }
        protected AuditedAggregateRoot() { }
        protected AuditedAggregateRoot(TKey id) : base(id) { }
    }

    public abstract class FullAuditedAggregateRoot<TKey> : AuditedAggregateRoot<TKey>, IFullAuditedObject
    {
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }
        protected FullAuditedAggregateRoot() { }
        protected FullAuditedAggregateRoot(TKey id) : base(id) { }
    }
}

namespace Volo.Abp.Domain.Entities.Events
{
    public class EntityEventData<TEntity>
    {
        public TEntity Entity { get; }
        public EntityEventData(TEntity entity) => Entity = entity;
    }

    public class EntityChangedEventData<TEntity> : EntityEventData<TEntity>
    {
        public EntityChangedEventData(TEntity entity) : base(entity) { }
    }

    public class EntityCreatedEventData<TEntity> : EntityChangedEventData<TEntity>
    {
        public EntityCreatedEventData(TEntity entity) : base(entity) { }
    }

    public class EntityUpdatedEventData<TEntity> : EntityChangedEventData<TEntity>
    {
        public EntityUpdatedEventData(TEntity entity) : base(entity) { }
    }

    public class EntityDeletedEventData<TEntity> : EntityChangedEventData<TEntity>
    {
        public EntityDeletedEventData(TEntity entity) : base(entity) { }
    }
}

namespace Volo.Abp.Domain.Entities.Events.Distributed
{
    public abstract class EtoBase
    {
        public Dictionary<string, string> Properties { get; set; } = new();
    }

    public class EntityEto : EtoBase
    {
        public string EntityType { get; set; } = default!;
        public string KeysAsString { get; set; } = default!;

        public EntityEto() { }
        public EntityEto(string entityType, string keysAsString)
        {
            EntityType = entityType;
            KeysAsString = keysAsString;
        }
    }
}
