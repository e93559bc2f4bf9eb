/*
 * Creates and edits a work flow together with its nested points, works, work items and work item
 * warnings. CreateAsync maps the input onto a new WorkFlow, walks the nested DTOs depth first, and
 * gives every child a new Guid and its parent's Id. It then inserts the parent and each child
 * list, saves, reloads the flow and can publish a snapshot. EditAsync hands off to
 * UpdateWorkFlowAsync, which finds the newest flow with the given code and updates it in place. It
 * reuses or creates points by PointCode and drops the works of points that are no longer listed.
 */
using Jalrinix.SopWork.WorkFlows.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Jalrinix.SopWork.EntityExtensions;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Json;
using Volo.Abp.Linq;

namespace Jalrinix.SopWork.WorkFlows
{
    /// <summary>
    /// 工作流程应用层服务实现
    /// </summary>
    [Authorize]
    public partial class WorkFlowAppService : CrudAppService<
        WorkFlow,
        WorkFlowDto,
        Guid,
        GetWorkFlowDto,
        CreateUpdateWorkFlowDto,CreateUpdateWorkFlowDto>, IWorkFlowAppService
    {
        /// <summary>
        /// 创建工作流程（包含工艺路线、作业以及检测项）。也可根据需要扩展入参
        /// </summary>
        /// <param name="input">工艺路线对象。包含作业和检测项。也可根据需要扩展</param>
        /// <returns></returns>
        public async Task<WorkFlowDto> CreateAsync(CreateWorkFlowDto input)
        {
            // 将DTO映射到实体
            var newWorkFlow = ObjectMapper.Map<CreateWorkFlowDto, WorkFlow>(input);

            // 设置ID和其他必要的属性
            SetIdForGuids(newWorkFlow);
            // The root gets its tenant here; each child below is given CurrentTenant.Id
            // explicitly.
            TryToSetTenantId(newWorkFlow);

            // 建立容器接收新建的下级对象
            var newWorkFlowPoints = new List<WorkFlowPoint>();
            var newWorks = new List<Works.Work>();
            var newWorkItems = new List<Works.WorkItem>();
            var newWorkItemWarns = new List<Works.WorkItemWarn>();

            // 处理下级对象
            foreach (var createWorkFlowPointDto in input.WorkFlowPoints)
            {
                // SetIdForGuids must run before this loop, because every point stores
                // newWorkFlow.Id as its foreign key.
                var workFlowPoint = new WorkFlowPoint(GuidGenerator.Create(), 
                    CurrentTenant.Id, 
                    newWorkFlow.Id, 
                    createWorkFlowPointDto.PointId,
                    createWorkFlowPointDto.PointCode,
                    createWorkFlowPointDto.PointName,
                    createWorkFlowPointDto.Remark,
                    createWorkFlowPointDto.SortNum);
                newWorkFlowPoints.Add(workFlowPoint);

                foreach (var createWorkDto in createWorkFlowPointDto.Works)
                {
                    // Each work is linked to both the flow and the point just built, so it carries
                    // two parent ids.
                    var newWork = new Works.Work(
                        GuidGenerator.Create(), 
                        CurrentTenant.Id, 
                        newWorkFlow.Id, 
                        workFlowPoint.Id,
                        createWorkDto.WorkCode,
                        createWorkDto.WorkName,
                        createWorkDto.Description,
                        createWorkDto.SortNum,
                        createWorkDto.Remark);
                    // Extra properties are copied key by key onto the entity, and a later
                    // duplicate key overwrites an earlier one.
                    foreach (var pair in createWorkDto.ExtraProperties)
                    {
                        newWork.SetProperty(pair.Key, pair.Value);
                    }
                    newWork.SetStatus(createWorkDto.StatusGroupId);
                    newWork.SetModel(createWorkDto.ModelType, createWorkDto.ModelId);
                    newWork.SetObject(createWorkDto.ObjectId, createWorkDto.ObjectName);
                    newWork.SetObjectInstance(createWorkDto.ObjectInstanceId, createWorkDto.ObjectInstanceCode, createWorkDto.ObjectInstanceName);
                    newWorks.Add(newWork);

                    foreach (var createWorkItemDto in createWorkDto.WrokItems)
                    {
                        // Only the id, tenant, parent work and ItemId are set here; Update on the
                        // next line fills the rest from the DTO.
                        var newWorkItem = new Works.WorkItem(GuidGenerator.Create())
                        {
                            TenantId = CurrentTenant.Id,
                            WorkId = newWork.Id,
                            ItemId = createWorkItemDto.ItemId
                        };
                        newWorkItem.Update(createWorkItemDto);
                        newWorkItems.Add(newWorkItem);

                        // Warnings hang off the work item, not the work, so only newWorkItem.Id
                        // links them upward.
                        foreach (var createWorkItemWarnDto in createWorkItemDto.WorkItemWarns)
                        {
                            var newWorkItemWarn = new Works.WorkItemWarn(
                                GuidGenerator.Create(),
                                CurrentTenant.Id,
                                newWorkItem.Id,
                                createWorkItemWarnDto.WarnName,
                                createWorkItemWarnDto.WarnLevel,
                                createWorkItemWarnDto.Expression,
                                createWorkItemWarnDto.HaveAction,
                                createWorkItemWarnDto.ExecAction,
                                createWorkItemWarnDto.Phone,
                                createWorkItemWarnDto.Content,
                                createWorkItemWarnDto.SortNum,
                                createWorkItemWarnDto.Remark
                                );
                            newWorkItemWarns.Add(newWorkItemWarn);
                        }
                    }
                }
            }

            // Every newly created flow starts at this version string, set before the insert so the
            // stored row carries it.
            newWorkFlow.CurrentVersion = "v.1";
            // 插入工作流程
            await _workFlowRepository.InsertAsync(newWorkFlow);
            // 批量插入下级对象
            await _workFlowPointRepository.InsertManyAsync(newWorkFlowPoints);
            await _workRepository.InsertManyAsync(newWorks);
            await _workItemRepository.InsertManyAsync(newWorkItems);
            await _workItemWarnRepository.InsertManyAsync(newWorkItemWarns);
            // Flushing here makes the inserts visible to the reload below within the same unit of
            // work.
            await CurrentUnitOfWork.SaveChangesAsync();

            // The flow is read back rather than mapped directly from newWorkFlow, so the result
            // reflects what was stored.
            var savedWorkFlow = await Repository.GetAsync(newWorkFlow.Id);
            var result = await MapToGetListOutputDtoAsync(savedWorkFlow);

            // 如果需要发布工艺路线快照
            if (input.IsPublishSnapshot)
            {
                // When a snapshot is requested, the returned DTO is the one produced by
                // publishing, not the freshly mapped one.
                result = await PublishSnapshotAsync(result);
            }

            return result;
        }

        /// <summary>
        /// 更新工作流程（包含工艺路线、作业以及检测项）。也可根据需要扩展入参
        /// </summary>
        /// <param name="input">工艺路线对象。包含作业和检测项。也可根据需要扩展</param>
        /// <returns></returns>
        public async Task<WorkFlow> EditAsync(CreateUpdateWorkFlowDto input)
        {
            return await UpdateWorkFlowAsync(input);
        }

        /// <summary>
        /// 按流程编码更新流程及其节点；移除的节点连同其作业一并删除
        /// </summary>
        private async Task<WorkFlow> UpdateWorkFlowAsync(CreateUpdateWorkFlowDto input)
        {
            // If several flows share a code, the one with the latest CreationTime is edited; if
            // none match, a user-facing exception stops the edit.
            var workFlow = (await _workFlowRepository.WithDetailsAsync())
                .Where(x => x.WorkFlowCode == input.WorkFlowCode)
                .OrderByDescending(x => x.CreationTime)
                .FirstOrDefault() ?? throw new UserFriendlyException("工作流程不存在!");
            // Scalar fields from the input overwrite the loaded entity in place.
            ObjectMapper.Map(input, workFlow);

            var points = new List<WorkFlowPoint>();
            foreach (var item in input.WorkFlowPointDtos)
            {
                // A point whose PointCode already exists is reused as the same instance, so its Id
                // is kept. An unknown code gets a new point bound to this flow.
                var point = workFlow.Points.FirstOrDefault(x => x.PointCode == item.PointCode)
                            ?? new WorkFlowPoint(GuidGenerator.Create()) { TenantId = CurrentTenant.Id, WorkFlowId = workFlow.Id };
                point.Update(item);
                points.Add(point);
            }

            // Example: existing points A and B and input codes A and C give points = [A, new C]. B
            // is absent, so every work whose WorkFlowPointId is B's Id is removed, while works of
            // A are kept.
            workFlow.Works.RemoveAll(x => workFlow.Points.Any(p => p.Id == x.WorkFlowPointId && !points.Contains(p)));
            // The point collection is cleared and refilled from the list, which now holds only the
            // points named in the input.
            workFlow.ClearWorkFlowPoints();
            workFlow.AddWorkFlowPoints(points);
            // autoSave flushes the change immediately rather than waiting for the unit of work to
            // complete.
            return await _workFlowRepository.UpdateAsync(workFlow, autoSave: true);
        }
    }
}
