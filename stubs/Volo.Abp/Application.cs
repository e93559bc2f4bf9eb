// Stand-in for ABP Framework: application services and CRUD application services
namespace Volo.Abp.Application.Services;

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

public abstract class ApplicationService : IApplicationService, ITransientDependency
{
    public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

    protected Type? ObjectMapperContext { get; set; }
    protected Type? LocalizationResource { get; set; }

    /// <summary>
    /// When no unit of work is current, this stub begins a new one. ABP returns the current unit of
    /// work, which may be null.
    /// </summary>
    protected IUnitOfWork CurrentUnitOfWork => LazyServiceProvider.LazyGetRequiredService<IUnitOfWorkManager>() is var m ? m.Current ?? m.Begin() : null!;
    protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
    protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
    protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
    protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();
    protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;

    protected IObjectMapper ObjectMapper => ObjectMapperContext == null
        ? LazyServiceProvider.LazyGetRequiredService<IObjectMapper>()
        : (IObjectMapper?)LazyServiceProvider.LazyGetService(typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext))
          ?? LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();

    /// <summary>
    /// Here a policy name only requires a signed-in user. ABP evaluates the named policy through
    /// the authorization service.
    /// </summary>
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

    protected virtual Task<TGetOutputDto> MapToGetOutputDtoAsync(TEntity entity) => Task.FromResult(ObjectMapper.Map<TEntity, TGetOutputDto>(entity));

    protected virtual async Task<List<TGetListOutputDto>> MapToGetListOutputDtosAsync(List<TEntity> entities)
    {
        var dtos = new List<TGetListOutputDto>();
        foreach (var entity in entities) dtos.Add(await MapToGetListOutputDtoAsync(entity));
        return dtos;
    }

    protected virtual Task<TGetListOutputDto> MapToGetListOutputDtoAsync(TEntity entity) => Task.FromResult(ObjectMapper.Map<TEntity, TGetListOutputDto>(entity));

    protected virtual Task<TEntity> MapToEntityAsync(TCreateInput createInput)
    {
        var entity = ObjectMapper.Map<TCreateInput, TEntity>(createInput);
        SetIdForGuids(entity);
        return Task.FromResult(entity);
    }

    protected virtual Task MapToEntityAsync(TUpdateInput updateInput, TEntity entity)
    {
        if (updateInput is IEntityDto<TKey> entityDto) entityDto.Id = entity.Id;
        ObjectMapper.Map(updateInput, entity);
        return Task.CompletedTask;
    }

    protected virtual void SetIdForGuids(TEntity entity)
    {
        if (entity is IEntity<Guid> { Id: var id } && id == Guid.Empty)
        {
            EfCoreEntityHelper.TrySet(entity, nameof(IEntity<Guid>.Id), GuidGenerator.Create());
        }
    }

    protected virtual void TryToSetTenantId(TEntity entity)
    {
        if (entity is IMultiTenant && CurrentTenant.Id is { } tenantId)
        {
            EfCoreEntityHelper.TrySet(entity, nameof(IMultiTenant.TenantId), tenantId);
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
}
