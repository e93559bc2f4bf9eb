// Stand-in for ABP Framework: small abstractions: authorization exception, modules, extensible object, object mapper, event handler, entity event data, audit interfaces, domain services, clock, specifications
namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : AbpException
    {
        public string? Code { get; set; }
        public AbpAuthorizationException(string? message = null, string? code = null, Exception? innerException = null)
            : base(message ?? "Authorization failed! Given policy has not granted.", innerException) => Code = code;
    }
}

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : Modularity.AbpModule { }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public class AbpEntityFrameworkCoreModule : Modularity.AbpModule { }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperModule : Modularity.AbpModule { }
}

namespace Volo.Abp.DistributedLocking
{
    public class AbpDistributedLockingAbstractionsModule : Modularity.AbpModule { }
}

namespace Volo.Abp.ObjectExtending
{
    public class ExtensibleObject : IHasExtraProperties
    {
        public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }

    public interface IObjectMapper<TContext> : IObjectMapper { }
}

namespace Volo.Abp.EventBus
{
    public interface IEventHandler { }

    public interface ILocalEventHandler<in TEvent> : IEventHandler
    {
        Task HandleEventAsync(TEvent eventData);
    }
}

namespace Volo.Abp.Auditing
{
    public interface IHasCreationTime { DateTime CreationTime { get; } }
    public interface IMayHaveCreator { Guid? CreatorId { get; } }
    public interface ICreationAuditedObject : IHasCreationTime, IMayHaveCreator { }
    /// <summary>
    /// IHasModificationTime declares no LastModificationTime here, unlike ABP, where it carries
    /// that property.
    /// </summary>
    public interface IHasModificationTime { }
    public interface IModificationAuditedObject : IHasModificationTime { }
    public interface IAuditedObject : ICreationAuditedObject, IModificationAuditedObject { }
    public interface IHasDeletionTime : ISoftDelete { DateTime? DeletionTime { get; } }
    public interface IDeletionAuditedObject : IHasDeletionTime { Guid? DeleterId { get; } }
    public interface IFullAuditedObject : IAuditedObject, IDeletionAuditedObject { }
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
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency { }

    /// <summary>
    /// Only CurrentTenant is offered here. ABP's DomainService also exposes members such as Clock,
    /// GuidGenerator and Logger.
    /// </summary>
    public abstract class DomainService : IDomainService
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace Volo.Abp.Specifications
{
    public abstract class Specification<T>
    {
        public abstract Expression<Func<T, bool>> ToExpression();
        public static implicit operator Expression<Func<T, bool>>(Specification<T> specification) => specification.ToExpression();
    }
}
