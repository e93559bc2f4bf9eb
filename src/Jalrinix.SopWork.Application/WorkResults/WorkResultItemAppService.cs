/*
 * Provides create, read, update, delete and filtered listing of work result items on top of ABP's
 * generic CRUD service and the item repository. Create and update check their permission policy,
 * map the DTO onto the entity, save with an immediate flush and return the mapped DTO. Listing
 * adds optional filters to the base query, first turning a work task result id into work result
 * ids through the work result repository.
 */
using Jalrinix.SopWork.WorkResults.Dtos;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.BackgroundJobs;

using Volo.Abp.DistributedLocking;
using System.Linq;

namespace Jalrinix.SopWork.WorkResults
{
    /// <summary>
    /// RemoteService(false) keeps ABP from publishing this service as an automatic HTTP API, while
    /// Authorize requires an authenticated caller.
    /// </summary>
    [RemoteService(false)]
    [Authorize]
    public class WorkResultItemAppService : CrudAppService<
        WorkResultItem, 
        WorkResultItemDto,
        Guid,
        GetWorkResultItemDto, 
        CreateUpdateWorkResultItemDto, 
        CreateUpdateWorkResultItemDto>, 
        IWorkResultItemAppService
    {
        private readonly IWorkResultItemRepository _workResultItemRepository;
        /// <summary>
        /// Used only to turn a WorkTaskResultId filter into work result ids.
        /// </summary>
        private readonly IWorkResultRepository _workResultRepository;

        public WorkResultItemAppService(
            IWorkResultItemRepository workResultItemRepository,
            IWorkResultRepository workResultRepository)
            : base(workResultItemRepository)
        {
            _workResultItemRepository = workResultItemRepository;
            _workResultRepository = workResultRepository;
        }

        public override async Task<WorkResultItemDto> CreateAsync(CreateUpdateWorkResultItemDto input)
        {
            await CheckCreatePolicyAsync();

            var entity = await MapToEntityAsync(input);
            // Sets the current tenant on a multi-tenant entity before insert, so the row belongs
            // to the caller's tenant.
            TryToSetTenantId(entity);
            // autoSave flushes the insert at once, so the returned DTO reflects the saved row.
            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        protected override async Task<WorkResultItem> MapToEntityAsync(CreateUpdateWorkResultItemDto input)
        {
            return await base.MapToEntityAsync(input);
        }

        public override async Task<WorkResultItemDto> UpdateAsync(Guid id, CreateUpdateWorkResultItemDto input)
        {
            await CheckUpdatePolicyAsync();

            // ABP's base lookup throws if no item has this id.
            var entity = await GetEntityByIdAsync(id);
            await MapToEntityAsync(input, entity);

            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public async override Task DeleteAsync(Guid id)
        {
            await base.DeleteAsync(id);
        }

        public override async Task<WorkResultItemDto> GetAsync(Guid id)
        {
            return await base.GetAsync(id);
        }
        protected override async Task<IQueryable<WorkResultItem>> CreateFilteredQueryAsync(GetWorkResultItemDto input)
        {
            Guid[] workIds = null;
            if (input.WorkTaskResultId != null)
            {
                // Materialized to an array so the later Contains becomes an IN list. If no work
                // result matches, the array is empty and no items are returned.
                workIds = (await _workResultRepository.GetQueryableAsync()).Where(x => x.WorkTaskResultId == input.WorkTaskResultId).Select(x => x.Id).ToArray();
            }
            // Each WhereIf applies only when its input is set. IsNotNull true keeps items with a
            // Result, false keeps those without, and null skips both. ExecTime bounds are
            // inclusive. ItemKey and ItemName must match exactly, while KeyWords matches a
            // substring of the code, name, key or description.
            return (await base.CreateFilteredQueryAsync(input))
                .WhereIf(input.WorkResultId != null, x => x.WorkResultId == input.WorkResultId)
                .WhereIf(input.WorkId != null, x => x.WorkId == input.WorkId)
                .WhereIf(input.ItemId != null, x => x.ItemId == input.ItemId)
                .WhereIf(input.IsRealtime != null, x => x.IsRealtime == input.IsRealtime)
                .WhereIf(input.DataType != null, x => x.DataType == input.DataType)
                .WhereIf(input.Level != null, x => x.Level == input.Level)
                .WhereIf(input.IsNotNull != null && input.IsNotNull == true, x => x.Result != null)
                .WhereIf(input.IsNotNull != null && input.IsNotNull == false, x => x.Result == null)
                .WhereIf(input.WorkTaskResultId != null, x => workIds.Contains(x.WorkResultId))
                .WhereIf(!input.ItemKey.IsNullOrEmpty(), x => x.ItemKey.Equals(input.ItemKey))
                .WhereIf(!input.ItemName.IsNullOrEmpty(), x => x.ItemName.Equals(input.ItemName))
                .WhereIf(input.BeginTime != null, x => x.ExecTime >= input.BeginTime)
                .WhereIf(input.EndTime != null, x => x.ExecTime <= input.EndTime)
                .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x =>
                   x.ItemCode.Contains(input.KeyWords) ||
                   x.ItemName.Contains(input.KeyWords) ||
                   x.ItemKey.Contains(input.KeyWords) ||
                   x.Description.Contains(input.KeyWords)                  
                   );
        }
    }
}
