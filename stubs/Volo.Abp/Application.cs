// Stand-in for ABP Framework: application services, CRUD application services and domain services
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Auditing;
using Volo.Abp.Authorization;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService { }

    public interface ICrudAppService<TGetOutputDto, TGetListOutputDto, in TKey, in TGetListInput, in TCreateInput, in TUpdateInput> : IApplicationService
    {
        Task<TGetOutputDto> GetAsync(TKey id);
        Task<PagedResultDto<TGetListOutputDto>> GetListAsync(TGetListInput input);
        Task<TGetOutputDto> CreateAsync(TCreateInput input);
        Task<TGetOutputDto> UpdateAsync(TKey id, TUpdateInput input);
        Task DeleteAsync(TKey id);
    }

    public interface ICrudAppService<TEntityDto, in TKey, in TGetListInput, in TCreateInput, in TUpdateInput>
        : ICrudAppService<TEntityDto, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput> { }

    public interface ICrudAppService<TEntityDto, in TKey, in TGetListInput, in TCreateInput>
        : ICrudAppService<TEntityDto, TKey, TGetListInput, TCreateInput, TCreateInput> { }

    public interface ICrudAppService<TEntityDto, in TKey, in TGetListInput>
        : ICrudAppService<TEntityDto, TKey, TGetListInput, TEntityDto> { }

    public interface ICrudAppService<TEntityDto, in TKey>
        : ICrudAppService<TEntityDto, TKey, PagedAndSortedResultRequestDto> { }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected Type? ObjectMapperContext { get; set; }
        protected Type? LocalizationResource { get; set; }

        protected IUnitOfWorkManager UnitOfWorkManager => LazyServiceProvider.LazyGetRequiredService<IUnitOfWorkManager>();
        protected IUnitOfWork CurrentUnitOfWork => UnitOfWorkManager.Current ?? UnitOfWorkManager.Begin();
        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        protected IClock Clock => LazyServiceProvider.LazyGetRequiredService<IClock>();
        protected IDataFilter DataFilter => LazyServiceProvider.LazyGetRequiredService<IDataFilter>();
        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();
        protected ILoggerFactory LoggerFactory => LazyServiceProvider.LazyGetRequiredService<ILoggerFactory>();
        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;

        protected IObjectMapper ObjectMapper => ObjectMapperContext == null
            ? LazyServiceProvider.LazyGetRequiredService<IObjectMapper>()
            : (IObjectMapper?)LazyServiceProvider.LazyGetService(typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext))
              ?? LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();

        protected virtual Task CheckPolicyAsync(string? policyName)
        {
            if (string.IsNullOrEmpty(policyName)) return Task.CompletedTask;
            if (!CurrentUser.IsAuthenticated) throw new AbpAuthorizationException($"Authorization failed! Given policy has not granted: {policyName}");
            return Task.CompletedTask;
        }
    }

    public abstract class CrudAppService<TEntity, TGetOutputDto, TGetListOutputDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        : ApplicationService, ICrudAppService<TGetOutputDto, TGetListOutputDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        where TEntity : class, IEntity<TKey>
        where TGetOutputDto : IEntityDto<TKey>
        where TGetListOutputDto : IEntityDto<TKey>
    {
        protected IRepository<TEntity, TKey> Repository { get; }
        protected IReadOnlyRepository<TEntity, TKey> ReadOnlyRepository { get; }

        protected virtual string? GetPolicyName { get; set; }
        protected virtual string? GetListPolicyName { get; set; }
        protected virtual string? CreatePolicyName { get; set; }
        protected virtual string? UpdatePolicyName { get; set; }
        protected virtual string? DeletePolicyName { get; set; }

        protected CrudAppService(IRepository<TEntity, TKey> repository)
        {
            Repository = repository;
            ReadOnlyRepository = repository;
        }

        public virtual async Task<TGetOutputDto> GetAsync(TKey id)
        {
            await CheckGetPolicyAsync();
            return await MapToGetOutputDtoAsync(await GetEntityByIdAsync(id));
        }

        public virtual async Task<PagedResultDto<TGetListOutputDto>> GetListAsync(TGetListInput input)
        {
            await CheckGetListPolicyAsync();
            var query = await CreateFilteredQueryAsync(input);
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);
            var entities = await AsyncExecuter.ToListAsync(query);
            return new PagedResultDto<TGetListOutputDto>(totalCount, await MapToGetListOutputDtosAsync(entities));
        }

        public virtual async Task<TGetOutputDto> CreateAsync(TCreateInput input)
        {
            await CheckCreatePolicyAsync();
            var entity = await MapToEntityAsync(input);
            TryToSetTenantId(entity);
            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task<TGetOutputDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await GetEntityByIdAsync(id);
            await MapToEntityAsync(input, entity);
            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task DeleteAsync(TKey id)
        {
            await CheckDeletePolicyAsync();
            await DeleteByIdAsync(id);
        }

        protected virtual Task DeleteByIdAsync(TKey id) => Repository.DeleteAsync(id);
        protected virtual Task<TEntity> GetEntityByIdAsync(TKey id) => Repository.GetAsync(id);

        protected virtual Task CheckGetPolicyAsync() => CheckPolicyAsync(GetPolicyName);
        protected virtual Task CheckGetListPolicyAsync() => CheckPolicyAsync(GetListPolicyName);
        protected virtual Task CheckCreatePolicyAsync() => CheckPolicyAsync(CreatePolicyName);
        protected virtual Task CheckUpdatePolicyAsync() => CheckPolicyAsync(UpdatePolicyName);
        protected virtual Task CheckDeletePolicyAsync() => CheckPolicyAsync(DeletePolicyName);

        protected virtual async Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => await ReadOnlyRepository.GetQueryableAsync();

        protected virtual IQueryable<TEntity> ApplySorting(IQueryable<TEntity> query, TGetListInput input)
        {
            if (input is ISortedResultRequest sorted && !string.IsNullOrWhiteSpace(sorted.Sorting)) return DynamicSorting.OrderBy(query, sorted.Sorting);
            return input is ILimitedResultRequest ? ApplyDefaultSorting(query) : query;
        }

        protected virtual IQueryable<TEntity> ApplyDefaultSorting(IQueryable<TEntity> query) =>
            DynamicSorting.OrderBy(query, typeof(IHasCreationTime).IsAssignableFrom(typeof(TEntity)) ? "CreationTime desc" : "Id");

        protected virtual IQueryable<TEntity> ApplyPaging(IQueryable<TEntity> query, TGetListInput input) => input switch
        {
            IPagedResultRequest paged => query.Skip(paged.SkipCount).Take(paged.MaxResultCount),
            ILimitedResultRequest limited => query.Take(limited.MaxResultCount),
            _ => query
        };

        protected virtual Task<TGetOutputDto> MapToGetOutputDtoAsync(TEntity entity) => Task.FromResult(MapToGetOutputDto(entity));
        protected virtual TGetOutputDto MapToGetOutputDto(TEntity entity) => ObjectMapper.Map<TEntity, TGetOutputDto>(entity);

        protected virtual async Task<List<TGetListOutputDto>> MapToGetListOutputDtosAsync(List<TEntity> entities)
        {
            var dtos = new List<TGetListOutputDto>();
            foreach (var entity in entities) dtos.Add(await MapToGetListOutputDtoAsync(entity));
            return dtos;
        }

        protected virtual Task<TGetListOutputDto> MapToGetListOutputDtoAsync(TEntity entity) => Task.FromResult(MapToGetListOutputDto(entity));
        protected virtual TGetListOutputDto MapToGetListOutputDto(TEntity entity) => ObjectMapper.Map<TEntity, TGetListOutputDto>(entity);

        protected virtual Task<TEntity> MapToEntityAsync(TCreateInput createInput) => Task.FromResult(MapToEntity(createInput));

        protected virtual TEntity MapToEntity(TCreateInput createInput)
        {
            var entity = ObjectMapper.Map<TCreateInput, TEntity>(createInput);
            SetIdForGuids(entity);
            return entity;
        }

        protected virtual Task MapToEntityAsync(TUpdateInput updateInput, TEntity entity)
        {
            MapToEntity(updateInput, entity);
            return Task.CompletedTask;
        }

        protected virtual void MapToEntity(TUpdateInput updateInput, TEntity entity)
        {
            if (updateInput is IEntityDto<TKey> entityDto) entityDto.Id = entity.Id;
            ObjectMapper.Map(updateInput, entity);
        }

        protected virtual void SetIdForGuids(TEntity entity)
        {
            if (entity is IEntity<Guid> { Id: var id } && id == Guid.Empty)
            {
                EntityPropertySetter.TrySet(entity, nameof(IEntity<Guid>.Id), GuidGenerator.Create());
            }
        }

        protected virtual void TryToSetTenantId(TEntity entity)
        {
            if (entity is IMultiTenant && CurrentTenant.Id is { } tenantId)
            {
                EntityPropertySetter.TrySet(entity, nameof(IMultiTenant.TenantId), tenantId);
            }
        }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        : CrudAppService<TEntity, TEntityDto, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        where TEntity : class, IEntity<TKey>
        where TEntityDto : IEntityDto<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository) { }

        protected override Task<TEntityDto> MapToGetListOutputDtoAsync(TEntity entity) => MapToGetOutputDtoAsync(entity);
        protected override TEntityDto MapToGetListOutputDto(TEntity entity) => MapToGetOutputDto(entity);
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput>
        : CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TCreateInput>
        where TEntity : class, IEntity<TKey>
        where TEntityDto : IEntityDto<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository) { }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput>
        : CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TEntityDto>
        where TEntity : class, IEntity<TKey>
        where TEntityDto : IEntityDto<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository) { }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey>
        : CrudAppService<TEntity, TEntityDto, TKey, PagedAndSortedResultRequestDto>
        where TEntity : class, IEntity<TKey>
        where TEntityDto : IEntityDto<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository) { }
    }

    internal static class EntityPropertySetter
    {
        public static void TrySet(object target, string name, object? value)
        {
            var property = target.GetType().GetProperty(name);
            if (property?.GetSetMethod(true) != null) property.SetValue(target, value);
        }
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency { }

    public abstract class DomainService : IDomainService
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        protected IClock Clock => LazyServiceProvider.LazyGetRequiredService<IClock>();
        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();
        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;
    }
}
