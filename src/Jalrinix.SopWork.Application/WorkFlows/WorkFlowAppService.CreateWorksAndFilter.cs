/*
 * Turns a batch of patrol models into work records for one work flow, and builds the filtered
 * query used to list work flows. CreateWorksAsync loads the selected models with their details and
 * creates one Work per model and one WorkItem per model item. It syncs an alert configuration for
 * each item as it goes, then saves everything in two batch inserts at the end.
 * CreateFilteredQueryAsync extends the base CRUD query with optional text, time-range, status and
 * department filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalrinix.AbpExtensions.Core.Identities;
using Jalrinix.AbpFlowable;
using Jalrinix.Basals.Departments;
using Jalrinix.SopWork.AlertConfigurations;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.DistributedLocking;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectExtending;
using Volo.Abp.Security.Claims;
using Jalrinix.SopWork.PatrolModels;

namespace Jalrinix.SopWork.WorkFlows
{
    [Authorize()]
    public partial class WorkFlowAppService : CrudAppService<WorkFlow, WorkFlowDto, Guid, GetWorkFlowDto, CreateUpdateWorkFlowDto, CreateUpdateWorkFlowDto>,
        IWorkFlowAppService
    {
        /// <summary>
        /// Resolved lazily on each access, so the department provider is only fetched when the
        /// current-department filter runs.
        /// </summary>
        private ICurrentDepartmentProvider _currentDepartmentProvider => LazyServiceProvider.LazyGetRequiredService<ICurrentDepartmentProvider>();

        public async Task CreateWorksAsync(Guid id, WorkBatchDto dto)
        {
            // A null or empty list is rejected before any repository call.
            if (dto.ItemIds.IsNullOrEmpty())
            {
                throw new UserFriendlyException("巡检模型列表不能为空!");
            }
            // Requested ids that match no model are skipped silently, so fewer works are created.
            // A duplicated id still yields that model only once.
            var models = await _patrolModelRepository.GetListAsync(x=>dto.ItemIds.Contains(x.Id),includeDetails:true);
            // If the work flow does not exist, GetAsync throws before any work is built.
            var workFlow = await Repository.GetAsync(id);
            // Works and items are collected in memory and inserted together after the loop.
            var works = new List<Work>();
            var workItems = new List<WorkItem>();
            foreach (var model in models)
            {
                // Every created work gets sort 0 and the Artificial source type, whatever the
                // model holds.
                var work = new Work(
                    GuidGenerator.Create(),tenantId:CurrentTenant.Id,workFlowId: workFlow.Id,
                    workFlowPointId: dto.WorkFlowPointId, //作业节点id
                    modelCode: model.ModelCode, 
                   modelName: model.ModelName, 
                    description: model.Description,
                    sort:0, 
                    remark: model.Remark, 
                    sourceType: SourceTypeEnum.Artificial);
                work.SetModel(model.ModelType, model.Id);
                work.SetObject(model.ObjectId, model.ObjectName);
                foreach (var item in model.Items)
                {
                    // The work's client-generated Id links the item to it before either record is
                    // saved.
                    var workItem = new WorkItem(GuidGenerator.Create())
                    {
                        TenantId = CurrentTenant.Id,
                        WorkId = work.Id,
                        ItemId = item.ItemId,
                    };
                    workItem.Update(item);
                    workItems.Add(workItem);
                    // The sync is keyed by the model item's Id, while the group and field names
                    // use the new work item's Id. If a sync throws, the method stops before either
                    // insert runs.
                    await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(item.Id.ToString(), new List<SyncAlertGroupDto>()
                        {
                            new()
                            {
                                GroupName = workItem.Id.ToString(),
                                GroupDisplayName = workItem.ItemName,
                                GroupDescription = workItem.Description,
                                FieldName = workItem.Id.ToString()
                            }
                        });
                }
               
                works.Add(work);
            }
            // Works are inserted before the items that reference them.
            await _workRepository.InsertManyAsync(works);
            await _workItemRepository.InsertManyAsync(workItems);
        }

        /// <summary>
        /// 获取工单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected override async Task<IQueryable<WorkFlow>> CreateFilteredQueryAsync(GetWorkFlowDto input)
        {
            var query = await base.CreateFilteredQueryAsync(input);
            // Each text filter applies only when its input is non-empty and matches by substring.
            query = query
                .WhereIf(!string.IsNullOrEmpty(input.WorkFlowCode), x => x.WorkFlowCode.Contains(input.WorkFlowCode!))
                .WhereIf(!string.IsNullOrEmpty(input.WorkFlowName), x => x.WorkFlowName.Contains(input.WorkFlowName!))
                .WhereIf(!string.IsNullOrEmpty(input.ModelType), x => x.ModelType.Contains(input.ModelType!))
                .WhereIf(!string.IsNullOrEmpty(input.ObjectName), x => x.ObjectName.Contains(input.ObjectName!));
            // Creation and start time bounds are inclusive, and either bound can be used alone for
            // an open-ended range.
            if (input.StartCreationTime is not null)
            {
                query = query.Where(x => x.CreationTime >= input.StartCreationTime);
            }
            if (input.EndCreationTime is not null)
            {
                query = query.Where(x => x.CreationTime <= input.EndCreationTime);
            }
            if (input.StartStartTime is not null)
            {
                query = query.Where(x => x.StartTime >= input.StartStartTime);
            }
            if (input.EndStartTime is not null)
            {
                query = query.Where(x => x.StartTime <= input.EndStartTime);
            }
            // Both null and -1 mean no status filter. For example, a Status of 2 keeps work flows
            // whose enum value casts to 2.
            if (input.Status is not null && input.Status !=-1 )
            {
                query = query.Where(w=>(int)w.Status == input.Status);
            }

            // Rows are limited to the caller's department only when the flag is true and
            // IsStandard holds for the current user. Otherwise no department restriction applies.
            if (input.IsCurrentDeptData == true && CurrentUser.IsStandard())
            {
                var dept = await _currentDepartmentProvider.GetCurrentUserDepartmentAsync();
                query = query.Where(w=>w.UserDepartmentId == dept.Id);
            }
            return query;
        }
    }
}
