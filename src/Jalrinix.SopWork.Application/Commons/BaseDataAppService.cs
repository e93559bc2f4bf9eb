/*
 * Provides CRUD for tree-shaped base data records on top of ABP's CrudAppService. Create saves
 * immediately and discards any Code and ParentCode in the input. Update rejects a record named as
 * its own parent. List queries return one level of the tree at a time by matching ParentId
 * exactly, then narrow by code, name or keyword.
 */
using Jalrinix.SopWork.Commons.Dtos;
using Volo.Abp;
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.SopWork.Commons;

/// <summary>
/// RemoteService disabled stops ABP from generating an HTTP endpoint for this service. Authorize
/// still requires an authenticated caller for in-process use.
/// </summary>
[RemoteService(IsEnabled = false)]
[Authorize]
public class BaseDataAppService : CrudAppService<BaseData, BaseDataDto, Guid, GetBaseDataDto
    , CreateUpdateBaseDataDto, CreateUpdateBaseDataDto>,
    IBaseDataAppService
{
    private readonly IBaseDataRepository _repository;
    public BaseDataAppService(IBaseDataRepository repository) : base(repository)
    {
        _repository = repository;
    }

    public override async Task<BaseDataDto> CreateAsync(CreateUpdateBaseDataDto input)
    {
        await CheckCreatePolicyAsync();
        var entity = await MapToEntityAsync(input);
        TryToSetTenantId(entity);
        // autoSave true flushes the insert before the entity is mapped to the output DTO.
        await Repository.InsertAsync(entity, true);
        return await MapToGetOutputDtoAsync(entity);
    }

    protected  override async Task<BaseData> MapToEntityAsync(CreateUpdateBaseDataDto input)
    {
        var data = await base.MapToEntityAsync(input);
        // The create path clears both codes after base mapping, so caller-supplied values never
        // reach a new record. The update overload below does not clear them.
        data.ParentCode = null; 
        data.Code = null; 
        return data;
    }

    public override async Task<BaseDataDto> UpdateAsync(Guid id, CreateUpdateBaseDataDto input)
    {
        await CheckUpdatePolicyAsync();
        // Compares only the direct parent with the record's own id. Longer loops through other
        // records are not checked here.
        if(input.ParentId!=null && input.ParentId== id)
        {
            throw new UserFriendlyException("ParentId错误!");
        }
        var entity = await GetEntityByIdAsync(id);
        await MapToEntityAsync(input, entity);
        await Repository.UpdateAsync(entity, true);
        return await MapToGetOutputDtoAsync(entity);
    }

    protected override async Task MapToEntityAsync(CreateUpdateBaseDataDto input, BaseData entity)
    {
        await base.MapToEntityAsync(input, entity);
    }

    public override async Task DeleteAsync(Guid id)
    {
        await base.DeleteAsync(id);
    }

    public override async Task<BaseDataDto> GetAsync(Guid id)
    {
       return await base.GetAsync(id);
    }

        protected override async Task<IQueryable<BaseData>> CreateFilteredQueryAsync(GetBaseDataDto input)
        {
            // ParentId is always filtered: a null input.ParentId returns only root records, never
            // the whole table. The keyword matches a substring of either Code or Name, while Code
            // and Name filters need exact equality.
            return (await base.CreateFilteredQueryAsync(input))
                .Where(x => x.ParentId == input.ParentId)
                .WhereIf(!input.Code.IsNullOrEmpty(), x => x.Code == input.Code)
                .WhereIf(!input.Name.IsNullOrEmpty(), x => x.Name == input.Name)
                .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x => x.Code.Contains(input.KeyWords) || x.Name.Contains(input.KeyWords));
        }
}
