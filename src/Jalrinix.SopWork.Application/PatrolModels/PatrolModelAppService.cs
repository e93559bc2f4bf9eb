/*
 * Patrol models are managed here through ABP's CrudAppService, with several standard steps
 * overridden. List queries are narrowed by whichever filter fields the input sets. Creation
 * assigns a generated model code and a default sort number, and deletion is refused while any work
 * references the model. Reads flag the items whose stored version no longer matches their patrol
 * item. BatchItemAsync rebuilds a model's item set from a list of patrol item ids and syncs alert
 * groups for newly added items, while UpdateBatchSortAsync moves one model next to another and
 * renumbers every model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using Jalrinix.SopWork.AlertConfigurations;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.SopWork.PatrolItems;
using Jalrinix.SopWork.PatrolModels.Dtos;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.PatrolModels
{
    /// <summary>
    /// 巡检模型
    /// </summary>
    [Authorize]
    [RemoteService(false)]
    public class PatrolModelAppService : CrudAppService<PatrolModel, PatrolModelDto, Guid, GetPatrolModelDto, CreateUpdatePatrolModelDto, CreateUpdatePatrolModelDto>, IPatrolModelAppService
    {

        private readonly IWorkRepository _workRepository;
        private readonly IPatrolModelRepository _patrolModelRepository;
        private readonly IPatrolModelItemRepository _patrolModelItemRepository;

        private readonly IPatrolModelManager _patrolModelManager;
        private readonly IPatrolItemRepository _patrolItemRepository;
        private readonly ISyncAlertConfigurationHelper _syncAlertConfigurationHelper;

        /// <summary>
        /// The base class receives patrolModelRepository as its Repository, so Repository and
        /// _patrolModelRepository refer to the same object.
        /// </summary>
        public PatrolModelAppService(IPatrolModelRepository patrolModelRepository
            , IPatrolModelItemRepository patrolModelItemRepository
            , IPatrolItemRepository patrolItemRepository
            , IPatrolModelManager patrolModelManager
            , IWorkRepository workRepository
            , ISyncAlertConfigurationHelper syncAlertConfigurationHelper
            ) : base(patrolModelRepository)
        {
            _patrolModelRepository = patrolModelRepository;
            _patrolModelItemRepository = patrolModelItemRepository;
            _patrolItemRepository = patrolItemRepository;
            _patrolModelManager = patrolModelManager;
            _workRepository = workRepository;
            _syncAlertConfigurationHelper = syncAlertConfigurationHelper;
        }

        /// <summary>
        /// Each filter applies only when its input value is set; code and name filters need exact
        /// equality, while KeyWords matches a substring of code, name or description.
        /// </summary>
        protected override async Task<IQueryable<PatrolModel>> CreateFilteredQueryAsync(GetPatrolModelDto input)
        {
            return (await ReadOnlyRepository.WithDetailsAsync())
                 .WhereIf(!input.ModelCode.IsNullOrEmpty(), x => x.ModelCode == input.ModelCode)
                 .WhereIf(!input.ModelName.IsNullOrEmpty(), x => x.ModelName == input.ModelName)
                 .WhereIf(input.ModelType.HasValue, x => x.ModelType == input.ModelType)
                 .WhereIf(input.DepartmentId.HasValue, x => x.DepartmentId == input.DepartmentId)
                 .WhereIf(input.LocationId.HasValue, x => x.LocationId == input.LocationId)
                 .WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x => x.ModelCode.Contains(input.KeyWords) || x.ModelName.Contains(input.KeyWords)|| x.Description.Contains(input.KeyWords));

        }

        /// <summary>
        /// Only the create path calls this single-argument overload, so ModelCode always comes from
        /// GetMaxCode("MODE") and overrides any code in the input, while SortNum falls back to
        /// GetMaxSort only when the input left it null.
        /// </summary>
        protected override async Task<PatrolModel> MapToEntityAsync(CreateUpdatePatrolModelDto input)
        {
            var entity = await base.MapToEntityAsync(input);
            entity.ModelCode = await _patrolModelManager.GetMaxCode("MODE");
            entity.SortNum ??= await _patrolModelManager.GetMaxSort();
            
            return entity;
        }
        
        public override async Task<PatrolModelDto> CreateAsync(CreateUpdatePatrolModelDto input)
        {
            await CheckCreatePolicyAsync();
            var entity = await MapToEntityAsync(input);

            TryToSetTenantId(entity);
            // autoSave: true flushes the insert before the entity is mapped back to a DTO.
            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<PatrolModelDto> UpdateAsync(Guid id, CreateUpdatePatrolModelDto input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await GetEntityByIdAsync(id);

            // The two-argument overload maps onto the existing entity and does not call the
            // override above, so an update never regenerates ModelCode.
            await MapToEntityAsync(input, entity);

            await Repository.UpdateAsync(entity, autoSave: true);

            return await MapToGetOutputDtoAsync(entity);
        }

        public override async Task DeleteAsync(Guid id)
        {
            //检查巡检模型是否被工单使用
            var workQueryable = await _workRepository.GetQueryableAsync();
            // All works that reference the model are materialised and then counted; even one
            // reference blocks deletion.
            if (workQueryable.Where(x => x.ModelId == id).ToList().Count >= 1)
                throw new UserFriendlyException("巡检模型已被使用,不能删除!");
            await base.DeleteAsync(id);
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task<PatrolModelDto> GetAsync(Guid id)
        {
            // The base call loads and maps the entity; the steps below only adjust the DTO and do
            // not write anything back.
            var data = await base.GetAsync(id);
            //json对象
            if (data.Items != null && data.Items.Count > 0)
            {
                var itemIds = data.Items.Select(x => x.ItemId).ToArray();
                var patrolItems = (await _patrolItemRepository.GetQueryableAsync()).Where(x => itemIds.Contains(x.Id)).ToList();

                data.Items = data.Items.OrderBy(x => x.SortNum).ToList();
                foreach (var item in data.Items)
                {
                    // NeedSync is true when the patrol item is missing or its Version differs; a
                    // stored version 2 against a patrol item at version 3 gives true.
                    item.NeedSync = !patrolItems.Any(x => x.Id == item.ItemId && x.Version == item.Version);
                    //排序
                    if (item.Warns != null && item.Warns.Count > 0)
                    {
                        item.Warns = item.Warns.OrderBy(x => x.SortNum).ToList();
                    }

                }

            }

            return data;
        }

        /// <summary>
        /// 批量添加单项指标
        /// </summary>
        /// <returns></returns>
        public async Task BatchItemAsync(Guid id, PatrolModelBatchDto dto)
        {
            // A null or empty list is rejected, so this method cannot clear all items from a
            // model.
            if (dto.ItemIds == null || dto.ItemIds.Count == 0)
            {
                throw new UserFriendlyException($"{nameof(dto.ItemIds)}不能为空!");
            }
            var patrolModel = await Repository.GetAsync(id);
            // Ids with no matching patrol item are silently ignored, and those items are later
            // removed from the model.
            var patrolItems = (await _patrolItemRepository.WithDetailsAsync()).Where(s=>dto.ItemIds.Contains(s.Id)).ToList();
            foreach (var patrolItem in patrolItems)
            {
                //不存在时才添加
                if (!patrolModel.Items.Any(s => s.ItemId == patrolItem.Id))
                {
                    // A new item starts with no warns; item.Update then copies its values from the
                    // patrol item.
                    var item = new PatrolModelItem(GuidGenerator.Create())
                    {
                        PatrolModelId = patrolModel.Id,
                        ItemId = patrolItem.Id,
                        Warns = new List<PatrolModelItemWarn>()
                    };
                    //更新值域与描述
                    item.Update(patrolItem);
                    patrolModel.Items.Add(item);
                    //同步预警设置中告警条件值域
                    await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(patrolItem.Id.ToString(), new List<SyncAlertGroupDto>()
                    {
                        new SyncAlertGroupDto()
                        {
                            // Each new model item gets its own alert group, keyed by the item's
                            // new id, under the patrol item's id.
                            GroupName = item.Id.ToString(),
                            GroupDisplayName = item.ItemName,
                            GroupDescription = item.Description,
                            FieldName = item.Id.ToString()
                        }
                    });
                }
            }
            //移除已经不存在的数据
            patrolModel.Items.RemoveAll((x) => !patrolItems.Select(o => o.Id).Contains(x.ItemId));
            // Surviving items are renumbered densely by their previous order, so sort numbers 3, 7
            // and 10 become 0, 1 and 2.
            var items = patrolModel.Items.OrderBy(x => x.SortNum).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                items[i].SortNum = i;
            }
            // The renumbered list is handed back through SetItems before the aggregate is saved
            // with autoSave.
            patrolModel.SetItems(items);
            await _patrolModelRepository.UpdateAsync(patrolModel, autoSave: true);
        }

        public async Task UpdateBatchSortAsync(UpdateBatchSortDto dto)
        {
            //目标对象
            var target = await Repository.GetAsync(dto.TargetId);
            //源对象
            var source = await Repository.GetAsync(dto.SourceId);
            //所有数据
            var items = (await Repository.GetQueryableAsync()).OrderBy(s => s.SortNum).ToList();
            // A zero Position skips the move but still renumbers all models. A positive value puts
            // the source after the target, and a negative value puts it before. With A, B, C, D,
            // source D, target B and Position 1, the order becomes A, B, D, C.
            if (dto.Position != 0)
            {
                items.RemoveAll(x => x.Id == dto.SourceId);
                // The source is removed first so the target's index is measured without it.
                items.Insert(items.IndexOf(target) + (dto.Position > 0 ? 1 : 0), source);
            }
            //重新排序
            for (int i = 0; i < items.Count; i++)
            {
                // Every patrol model is renumbered from 0, and not only the two that were moved.
                items[i].SortNum = i;
            }
            //更新
            await Repository.UpdateManyAsync(items, autoSave: false);
        }
    }
}
