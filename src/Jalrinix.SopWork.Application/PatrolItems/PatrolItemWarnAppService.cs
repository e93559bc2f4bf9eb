/*
 * A CRUD application service for PatrolItemWarn records, built on ABP's CrudAppService, that gives
 * new records a default sort number, filters list queries and reorders the records of one patrol
 * item. When a mapped entity has no SortNum, it gets one past the highest SortNum among records
 * with the same PatrolItemId. UpdateBatchSortAsync moves one record before or after another and
 * then renumbers the whole group from zero.
 */
namespace Jalrinix.SopWork.PatrolItems {
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Volo.Abp.Application.Services;
    using Volo.Abp.Domain.Repositories;
    using PatrolItems.Dtos;
    using System.Linq;
    using Works.Dtos;
    using Volo.Abp;

    [RemoteService(false)]
    [Authorize]
    public class PatrolItemWarnAppService : CrudAppService<PatrolItemWarn, PatrolItemWarnDto, Guid, GetPatrolItemWarnDto, CreateUpdatePatrolItemWarnDto, CreateUpdatePatrolItemWarnDto>, IPatrolItemWarnAppService {
        private readonly IPatrolItemWarnRepository _repository;

        public PatrolItemWarnAppService(IPatrolItemWarnRepository repository) : base(repository) {
            _repository = repository;
        }

        public override async Task<PatrolItemWarnDto> CreateAsync(CreateUpdatePatrolItemWarnDto input) {
            await this.CheckCreatePolicyAsync().ConfigureAwait(false);

            var entity = await this.MapToEntityAsync(input).ConfigureAwait(false);

            TryToSetTenantId(entity);

            // autoSave forces the insert to be flushed before the DTO is built, so generated
            // values are present in the result.
            await this.Repository.InsertAsync(entity, autoSave: true).ConfigureAwait(false);
            return await this.MapToGetOutputDtoAsync(entity).ConfigureAwait(false);
        }

        protected override async Task<PatrolItemWarn> MapToEntityAsync(CreateUpdatePatrolItemWarnDto input) {
            var result = await base.MapToEntityAsync(input).ConfigureAwait(false);
            // The default applies only when the input leaves SortNum null; an explicit value, even
            // a duplicate, is kept as given.
            if (result.SortNum == null) {
                result.SortNum = await GetMaxSort(result.PatrolItemId).ConfigureAwait(false);
            }
            return result;
        }

        public override async Task<PatrolItemWarnDto> UpdateAsync(Guid id, CreateUpdatePatrolItemWarnDto input) {
            await this.CheckUpdatePolicyAsync().ConfigureAwait(false);

            var entity = await this.GetEntityByIdAsync(id).ConfigureAwait(false);
            // This two-argument overload is not overridden, so the SortNum default above does not
            // apply to updates.
            await this.MapToEntityAsync(input, entity).ConfigureAwait(false);

            await this.Repository.UpdateAsync(entity, autoSave: true).ConfigureAwait(false);
            return await this.MapToGetOutputDtoAsync(entity).ConfigureAwait(false);
        }

        public override Task DeleteAsync(Guid id) {
            return base.DeleteAsync(id);
        }

        public override Task<PatrolItemWarnDto> GetAsync(Guid id) {
            return base.GetAsync(id);
        }

        protected override async Task<IQueryable<PatrolItemWarn>> CreateFilteredQueryAsync(GetPatrolItemWarnDto input) {
            return (await base.CreateFilteredQueryAsync(input).ConfigureAwait(false))
                .WhereIf(input.PatrolItemId.HasValue, x => x.PatrolItemId == input.PatrolItemId)
                .WhereIf(input.WarnLevel.HasValue, x => x.WarnLevel == input.WarnLevel)
                .WhereIf(!input.WarnName.IsNullOrEmpty(), x => x.WarnName == input.WarnName)
                .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x => x.WarnName.Contains(input.KeyWords) || x.Expression.Contains(input.KeyWords));
        }

        private async Task<int?> GetMaxSort(Guid id) {
            // Max over an empty nullable sequence yields null, which becomes 0; with existing
            // sorts 0, 1 and 4 the result is 5.
            return (await Repository.GetQueryableAsync().ConfigureAwait(false)).Where(s => s.PatrolItemId == id).Max(s => s.SortNum) switch {
                null => 0,
                { } n => n + 1
            };
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="id">巡检项id</param>
        /// <param name="dto">排序数据</param>
        /// <returns></returns>
        public async Task UpdateBatchSortAsync(Guid id, UpdateBatchSortDto dto) {
            // Both lookups throw if either id is missing, before any reordering happens.
            var target = await Repository.GetAsync(dto.TargetId).ConfigureAwait(false);
            var source = await Repository.GetAsync(dto.SourceId).ConfigureAwait(false);
            var list = (await Repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.PatrolItemId == id).OrderBy(x => x.SortNum).ToList();
            // Position 0 keeps the current order but still renumbers it, closing gaps and
            // duplicates.
            if (dto.Position != 0) {
                // Source is removed first so the target's index is taken from the list without it;
                // for A,B,C,D with source D, target B and Position 1, D goes to index 2, giving
                // A,B,D,C.
                list.RemoveAll(x => x.Id == dto.SourceId);
                list.Insert(list.IndexOf(target) + (dto.Position > 0 ? 1 : 0), source);
            }
            for (int i = 0; i < list.Count; i++)
                list[i].SortNum = i;
            // Changes are saved when the surrounding unit of work completes.
            await Repository.UpdateManyAsync(list, autoSave: false).ConfigureAwait(false);
        }
    }
}
