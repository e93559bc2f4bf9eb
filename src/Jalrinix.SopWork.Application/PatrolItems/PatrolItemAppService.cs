/*
 * Provides create, update, query and reordering operations for patrol items on top of ABP's
 * CrudAppService, and pushes a patrol item's current data into the patrol model items and work
 * items that reference it. Creation assigns a day-based sequential code and, when the input leaves
 * it empty, the next sort number, while updates stamp a fresh Version string. The sync methods
 * load the patrol item, call Update on the dependent entities, save them, then pass one alert
 * group per dependent entity to the alert configuration helper, keyed by the patrol item id.
 */
using Jalrinix.SopWork.AlertConfigurations;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.SopWork.PatrolItems.Dtos;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Linq;

namespace Jalrinix.SopWork.PatrolItems
{
    /// <summary>
    /// 巡查项目
    /// </summary>
    [RemoteService(IsEnabled = false)]
    [Authorize]
    public class PatrolItemAppService : CrudAppService<PatrolItem, PatrolItemDto, Guid,
        GetPatrolItemDto, CreateUpdatePatrolItemDto, CreateUpdatePatrolItemDto>, IPatrolItemAppService
    {
        private readonly IPatrolItemRepository _patrolItemRepository;
        private readonly IPatrolModelItemRepository _patrolModelItemRepository;
        private readonly IWorkItemRepository _workItemRepository;
        private readonly ISyncAlertConfigurationHelper _syncAlertConfigurationHelper;
        /// <summary>
        /// Resolved lazily on each access; GetMaxCode uses it to switch off soft-delete filtering
        /// while counting existing codes.
        /// </summary>
        protected Volo.Abp.Data.IDataFilter<Volo.Abp.ISoftDelete> SoftDeleteDataFilter
        {
            get { return LazyServiceProvider.LazyGetRequiredService<Volo.Abp.Data.IDataFilter<Volo.Abp.ISoftDelete>>()!; }
        }

        public PatrolItemAppService(IPatrolItemRepository patrolItemRepository,
            IPatrolModelItemRepository patrolModelItemRepository,
            IWorkItemRepository workItemRepository,
            ISyncAlertConfigurationHelper syncAlertConfigurationHelper)
            : base(patrolItemRepository)
        {
            _patrolItemRepository = patrolItemRepository;
            _patrolModelItemRepository = patrolModelItemRepository;
            _workItemRepository = workItemRepository;
            _syncAlertConfigurationHelper = syncAlertConfigurationHelper;
        }

        /// <inheritdoc />
        public override async Task<PatrolItemDto> CreateAsync(CreateUpdatePatrolItemDto input)
        {
            await CheckCreatePolicyAsync();
            var patrolItem = await MapToEntityAsync(input);
            this.TryToSetTenantId(patrolItem);
            // autoSave writes the row immediately, before the output DTO is built.
            await Repository.InsertAsync(patrolItem, autoSave: true);
            return await MapToGetOutputDtoAsync(patrolItem);
        }
        /// <inheritdoc />
        protected override async Task<PatrolItem> MapToEntityAsync(CreateUpdatePatrolItemDto input)
        {
            var item = await base.MapToEntityAsync(input);

            // The code is always generated here, so any ItemCode supplied in the input is
            // overwritten.
            item.ItemCode = await GetMaxCode();
            // A caller-supplied SortNum is kept; only a missing one is replaced by the next free
            // value.
            if (!item.SortNum.HasValue)
                item.SortNum = await GetMaxSort();
            return item;
        }

        /// <inheritdoc />
        public override async Task<PatrolItemDto> UpdateAsync(Guid id, CreateUpdatePatrolItemDto input)
        {
            await CheckUpdatePolicyAsync();
            var patrolItem = await GetEntityByIdAsync(id);
            await MapToEntityAsync(input, patrolItem);
            await Repository.UpdateAsync(patrolItem, autoSave: true);
            return await MapToGetOutputDtoAsync(patrolItem);
        }

        /// <inheritdoc />
        protected override async Task MapToEntityAsync(CreateUpdatePatrolItemDto input, PatrolItem entity)
        {
            await base.MapToEntityAsync(input, entity);
            // A new Guid string replaces Version on every update mapping, so each saved change
            // carries a different version value.
            entity.Version = GuidGenerator.Create().ToString();
        }

        /// <inheritdoc />
        public override async Task DeleteAsync(Guid id)
        {
            await base.DeleteAsync(id);
        }

        /// <inheritdoc />
        public override async Task<PatrolItemDto> GetAsync(Guid id)
        {
            var dto = await base.GetAsync(id);
            // Warns are reordered by SortNum only when the list exists and has entries; otherwise
            // the DTO is returned as mapped.
            if (dto.Warns != null && dto.Warns.Count > 0)
            {
                dto.Warns = dto.Warns.OrderBy(x => x.SortNum).ToList();
            }
            return dto;
        }

        /// <inheritdoc />
        protected override async Task<IQueryable<PatrolItem>> CreateFilteredQueryAsync(GetPatrolItemDto input)
        {
            // Each WhereIf applies only when its filter is supplied. Code, name and key must match
            // exactly, while KeyWords is a substring search OR'd across code, name, key and
            // description.
            var query = (await ReadOnlyRepository
                .WithDetailsAsync())
                .WhereIf(!input.ItemCode.IsNullOrEmpty(), x => x.ItemCode == input.ItemCode)
                .WhereIf(!input.ItemName.IsNullOrEmpty(), x => x.ItemName == input.ItemName)
                .WhereIf(!input.ItemKey.IsNullOrEmpty(), x => x.ItemKey == input.ItemKey)
                .WhereIf(input.ProfessionalId.HasValue, x => x.ProfessionalId == input.ProfessionalId)
                .WhereIf(input.DataType.HasValue, x => x.DataType == input.DataType)
                .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x => x.ItemCode.Contains(input.KeyWords)
                    || x.ItemName.Contains(input.KeyWords)
                    || x.ItemKey.Contains(input.KeyWords)
                    || x.Description.Contains(input.KeyWords)
                    );
            return query;
        }

        #region 
        /// <summary>
        /// 获取当日最大
        /// </summary>
        private async Task<string> GetMaxCode(string title = "ITEM")
        {
            // The serial is the count of existing codes with today's prefix plus one, padded to
            // four digits. With three matches the result is "ITEM-<yyMMdd>-0004". Padding never
            // truncates, so a ten-thousandth item gets five digits.
            var code = $"{title}-{DateTime.Now.ToString("yyMMdd")}";
            // With the filter disabled, soft-deleted items still count, so deleting an item does
            // not free its serial for reuse.
            using var softDeleteFilter = SoftDeleteDataFilter.Disable();
            var currentSum = await AsyncExecuter.CountAsync(await _patrolItemRepository.GetQueryableAsync(), s => s.ItemCode.StartsWith(code));
            var serial = (currentSum + 1).ToString().PadLeft(4, '0');
            return $"{code}-{serial}";
        }

        /// <summary>
        /// 获取最大排序
        /// </summary>
        private async Task<int?> GetMaxSort()
        {
            // Max over the nullable SortNum gives null when there are no rows or no item has a
            // sort number; that case starts at 0, otherwise the result is the highest value plus
            // one.
            var maxSort = (await Repository.GetQueryableAsync()).Max(s => s.SortNum);
            if (maxSort == null)
                return 0;
            if (maxSort.HasValue)
            {
                return maxSort.Value + 1;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Moves the source item next to the target, then renumbers the whole list from 0. A
        /// positive Position inserts after the target, a negative one before it, and 0 only
        /// renumbers. Example: order A,B,C,D, with D as source, B as target and Position 1.
        /// Removing D leaves A,B,C, B sits at index 1, D is inserted at 2, and A,B,D,C get sort
        /// numbers 0 to 3.
        /// </summary>
        public async Task UpdateBatchSortAsync(UpdateBatchSortDto dto)
        {
            var target = await Repository.GetAsync(dto.TargetId);
            var source = await Repository.GetAsync(dto.SourceId);
            var lst = (await Repository.GetQueryableAsync()).OrderBy(s => s.SortNum).ToList();
            if (dto.Position != 0)
            {
                lst.RemoveAll(x => x.Id == dto.SourceId);
                lst.Insert(lst.IndexOf(target) + (dto.Position > 0 ? 1 : 0), source);
            }
            for (int i = 0; i < lst.Count; i++)
            {
                lst[i].SortNum = i;
            }
            await Repository.UpdateManyAsync(lst);
        }

        /// <summary>
        /// Routine updates both model items and work items, PatrolModel updates only model items,
        /// and Work updates only work items.
        /// </summary>
        public async Task SyncItemDataAsync(SyncItemDataDto dto)
        {
            var patrolItem = await _patrolItemRepository.GetAsync(dto.ItemId);
            if (dto.Type == Jalrinix.SopWork.Enums.DataUpdateType.Routine || dto.Type == Jalrinix.SopWork.Enums.DataUpdateType.PatrolModel)
            {
                List<Jalrinix.SopWork.PatrolModels.PatrolModelItem>? modelItems = await _patrolModelItemRepository.GetListAsync(x => x.ItemId == patrolItem.Id);
                if (!modelItems.IsNullOrEmpty())
                {
                    modelItems.ForEach(x => x.Update(patrolItem));
                    // Model items are saved with autoSave on, while work items below are saved
                    // with it off and are left to the surrounding unit of work.
                    await _patrolModelItemRepository.UpdateManyAsync(modelItems, true);

                    // Each dependent item's own id serves as both the group name and the field
                    // name, and its name and description give the display text.
                    await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(patrolItem.Id.ToString(), modelItems.Select(x => new SyncAlertGroupDto()
                    {
                        GroupName = x.Id.ToString(),
                        GroupDisplayName = x.ItemName,
                        GroupDescription = x.Description,
                        FieldName = x.Id.ToString()
                    }).ToList());
                }
            }
            if (dto.Type == Jalrinix.SopWork.Enums.DataUpdateType.Routine || dto.Type == Jalrinix.SopWork.Enums.DataUpdateType.Work)
            {
                List<WorkItem> workItems = await _workItemRepository.GetListAsync(x => x.ItemId == patrolItem.Id);
                if (!workItems.IsNullOrEmpty())
                {
                    workItems.ForEach(w => w.Update(patrolItem));
                    await _workItemRepository.UpdateManyAsync(workItems, false);

                    await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(patrolItem.Id.ToString(), workItems.Select(x => new SyncAlertGroupDto()
                    {
                        GroupName = x.Id.ToString(),
                        GroupDisplayName = x.ItemName,
                        GroupDescription = x.Description,
                        FieldName = x.Id.ToString()
                    }).ToList());
                }
            }
        }

        /// <summary>
        /// This does nothing unless PatrolModelItemId is set. It refreshes that one model item from
        /// the patrol item it points to, saves it, and syncs a single alert group for it.
        /// </summary>
        public async Task SyncItemAsync(SyncItemDto input)
        {
            if (input.PatrolModelItemId.HasValue)
            {
                var item = await _patrolModelItemRepository.GetAsync(input.PatrolModelItemId.Value);
                var patrolItem = await _patrolItemRepository.GetAsync(item.ItemId);
                item.Update(patrolItem);
                await _patrolModelItemRepository.UpdateAsync(item, true);
                await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(patrolItem.Id.ToString(), new List<SyncAlertGroupDto>
                {
                    new SyncAlertGroupDto()
                    {
                        GroupName = item.Id.ToString(),
                        GroupDisplayName = item.ItemName,
                        GroupDescription = item.Description,
                        FieldName = item.Id.ToString()
                    }
                });
            }
        }
    }
}
