/*
 * Provides create, read, update, delete and paged filtered queries for patrol model item warnings,
 * along with ordering of the warnings that belong to one patrol model item. On create, a missing
 * SortNum is filled with the next free position among that item's warnings. UpdateBatchSortAsync
 * moves one warning before or after another and then rewrites every sibling's SortNum as 0, 1, 2
 * and so on. Create and update both save right away.
 */
using Jalrinix.SopWork.PatrolModels.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using System.Linq;
using Jalrinix.Utility;
using Jalrinix.SopWork.Works.Dtos;

namespace Jalrinix.SopWork.PatrolModels
{
    /// <summary>
    /// 巡检模型项预警信息服务
    /// </summary>
    [RemoteService(false)]
    [Authorize]
    public class PatrolModelItemWarnAppService : CrudAppService<PatrolModelItemWarn, PatrolModelItemWarnDto, Guid, GetPatrolModelItemWarnDto, CreateUpdatePatrolModelItemWarnDto, CreateUpdatePatrolModelItemWarnDto>, IPatrolModelItemWarnAppService
    {
        private readonly IPatrolModelItemWarnRepository _repository;
        public PatrolModelItemWarnAppService(IPatrolModelItemWarnRepository repository) : base(repository)
        {
            _repository = repository;
        }

        public override async Task<PatrolModelItemWarnDto> CreateAsync(CreateUpdatePatrolModelItemWarnDto input)
        {
            await CheckCreatePolicyAsync();
            var entity = await MapToEntityAsync(input);
            TryToSetTenantId(entity);
            // autoSave flushes the insert at once, so the returned DTO reflects the persisted
            // entity.
            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        /// <summary>
        /// Only the create path reaches this overload; update calls the two-argument overload, so
        /// an update never fills SortNum automatically.
        /// </summary>
        protected override async Task<PatrolModelItemWarn> MapToEntityAsync(CreateUpdatePatrolModelItemWarnDto input)
        {
            var target = await base.MapToEntityAsync(input);
            if (target.SortNum == null)
            {
                target.SortNum = await GetMaxSort(target.PatrolModelItemId);
            }
            return target;
        }

        public override async Task<PatrolModelItemWarnDto> UpdateAsync(Guid id, CreateUpdatePatrolModelItemWarnDto input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await GetEntityByIdAsync(id);
            await MapToEntityAsync(input, entity);
            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public override async Task DeleteAsync(Guid id)
        {
            await base.DeleteAsync(id);
        }

        public override async Task<PatrolModelItemWarnDto> GetAsync(Guid id)
        {
            return await base.GetAsync(id);
        }

        /// <summary>
        /// Each filter applies only when its input is set, and the active filters are combined with
        /// AND. WarnName must match exactly, while KeyWords matches a substring of either WarnName
        /// or Expression.
        /// </summary>
        protected override async Task<IQueryable<PatrolModelItemWarn>> CreateFilteredQueryAsync(GetPatrolModelItemWarnDto input)
        {
            var query = (await base.CreateFilteredQueryAsync(input))
                .WhereIf(input.PatrolModelItemId.HasValue, x => x.PatrolModelItemId == input.PatrolModelItemId)
                .WhereIf(input.WarnLevel.HasValue, x => x.WarnLevel == input.WarnLevel)
                .WhereIf(!input.WarnName.IsNullOrEmpty(), x => x.WarnName == input.WarnName)
                .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x => x.WarnName.Contains(input.KeyWords) || x.Expression.Contains(input.KeyWords))
                ;

            return query;
        }

        /// <summary>
        /// Gives 0 when the item has no warnings or all its SortNum values are null, and otherwise
        /// max plus 1; for example, existing sorts 0 to 4 give 5.
        /// </summary>
        private async Task<int?> GetMaxSort(Guid id)
        {
            var maxSortNum = (await Repository.GetQueryableAsync()).Where(s => s.PatrolModelItemId == id).Max(s => s.SortNum);

            return maxSortNum == null ? 0 : maxSortNum + 1;
        }

        public async Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto)
        {
            var target = await Repository.GetAsync(dto.TargetId);
            var source = await Repository.GetAsync(dto.SourceId);

            var list = (await Repository.GetQueryableAsync()).Where(x => x.PatrolModelItemId == id).OrderBy(x => x.SortNum).ToList();
            // With Position 0 the current order stays and is only renumbered. A positive Position
            // places the source after the target, and a negative one places it before. For
            // example, A,B,C,D with source A, target C and Position 1 become B,C,A,D.
            if (dto.Position != 0)
            {
                list.RemoveAll(x => x.Id == dto.SourceId);
                list.Insert(list.IndexOf(target) + (dto.Position > 0 ? 1 : 0), source);
            }

            // Renumbering from 0 closes any gaps and duplicates left by earlier sorts.
            for (int i = 0; i < list.Count; i++)
            {
                list[i].SortNum = i;
            }

            await Repository.UpdateManyAsync(list);
        }
    }
}
