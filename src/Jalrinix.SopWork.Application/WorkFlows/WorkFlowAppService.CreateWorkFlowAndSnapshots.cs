/*
 * Builds a workflow and its nested points, works, work items and warns from one input DTO, inserts
 * each level in bulk, then reloads the saved workflow and can publish it as a snapshot. Publishing
 * numbers the version from the count of existing snapshots, sorts the DTO, attaches enabled alert
 * configurations to each item and stores the DTO as JSON. GetSnapshotAsync reads the newest
 * matching snapshot back and sorts it again. AutoSortNumAsync orders every level by SortNum and
 * flags items whose patrol item version no longer matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Volo.Abp.Domain.Entities;
using Jalrinix.SopWork.EntityExtensions;
using Volo.Abp;
using Volo.Abp.Data;
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Volo.Abp.Json;

namespace Jalrinix.SopWork.WorkFlows
{
    public partial class WorkFlowAppService :
        CrudAppService<
            WorkFlow, //Use the entity class directly, instead of a DTO class
            WorkFlowDto, //It's used to return to client
            Guid,
            GetWorkFlowDto, //Used to get the list
            CreateUpdateWorkFlowDto, //Used to create
            CreateUpdateWorkFlowDto>, //Used to update
        IWorkFlowAppService //implement the interface
    {
        public async Task<WorkFlowDto> CreateWorkFlowAsync(CreateWorkFlowDto input)
        {
            var workFlow = ObjectMapper.Map<CreateWorkFlowDto, WorkFlow>(input);

            //创建流程主节点
            SetIdForGuids(workFlow);
            // Every point and work built below takes workFlow.Id, so whatever identity these two
            // calls set must be in place before the loop runs.
            TryToSetTenantId(workFlow);

            // These flat lists gather entities from all nesting levels so each level can be
            // inserted in one InsertManyAsync call. The hierarchy survives only through the parent
            // Ids passed into each constructor.
            var workFlowPoints = new List<WorkFlowPoint>();
            var works = new List<Work>();
            var workItems = new List<WorkItem>();
            var workItemWarns = new List<WorkItemWarn>();
            // No level of the input is null-checked, so a null collection of points, works, items
            // or warns throws when its foreach starts.
            foreach (var point in input.WorkFlowPoints)
            {
                //创建指针
                var workFlowPoint = new WorkFlowPoint(
                    GuidGenerator.Create(),
                    CurrentTenant.Id,
                    workFlow.Id,
                    point.PointId,
                    point.PointCode,
                    point.PointName,
                    point.Remark,
                    point.SortNum
                );

                workFlowPoints.Add(workFlowPoint);

                foreach (var workDto in point.Works)
                {
                    //创建工作
                    var work = new Work(
                        GuidGenerator.Create(),
                        CurrentTenant.Id,
                        workFlow.Id,
                        workFlowPoint.Id,
                        workDto.WorkCode,
                        workDto.WorkName,
                        workDto.Description,
                        workDto.SortNum,
                        workDto.Remark);
                    //设置额外属性
                    foreach (var extraProperty in workDto.ExtraProperties)
                    {
                        // Extra properties are copied before the typed setters below run.
                        work.SetProperty(extraProperty.Key, extraProperty.Value);
                    }

                    work.SetStatus(workDto.StatusGroupId);
                    work.SetModel(workDto.ModelType, workDto.ModelId);
                    work.SetObject(workDto.ObjectId, workDto.ObjectName);
                    work.SetObjectInstance(workDto.ObjectInstanceId, workDto.ObjectInstanceCode,
                        workDto.ObjectInstanceName);

                    works.Add(work);

                    // A work item's parent link is the generated work.Id, not any Id sent in the
                    // DTO.
                    foreach (var workItemDto in workDto.WrokItems)
                    {
                        //创建工作项目表
                        var workItem = new WorkItem(GuidGenerator.Create())
                        {
                            TenantId = CurrentTenant.Id,
                            WorkId = work.Id,
                            ItemId = workItemDto.ItemId
                        };

                        // TenantId, WorkId and ItemId are set in the initializer first, and the
                        // remaining fields come from the DTO through Update.
                        workItem.Update(workItemDto);

                        workItems.Add(workItem);

                        foreach (var workItemWarnDto in workItemDto.WorkItemWarns)
                        {
                            var workItemWarn = new WorkItemWarn(
                                GuidGenerator.Create(),
                                CurrentTenant.Id,
                                workItem.Id,
                                workItemWarnDto.WarnName,
                                workItemWarnDto.WarnLevel,
                                workItemWarnDto.Expression,
                                workItemWarnDto.HaveAction,
                                workItemWarnDto.ExecAction,
                                workItemWarnDto.Phone,
                                workItemWarnDto.Content,
                                workItemWarnDto.SortNum,
                                workItemWarnDto.Remark
                            );

                            workItemWarns.Add(workItemWarn);
                        }
                    }
                }
            }

            // A new workflow always starts at "v.1". When a snapshot is published for it, the
            // count of existing snapshots is 0, so that snapshot is also labelled "v.1".
            workFlow.CurrentVersion = "v.1";

            // Parents are inserted before children, which matches the order of the foreign Ids set
            // above.
            await _workFlowRepository.InsertAsync(workFlow);
            await _workFlowPointRepository.InsertManyAsync(workFlowPoints);
            await _workRepository.InsertManyAsync(works);
            await _workItemRepository.InsertManyAsync(workItems);
            await _workItemWarnRepository.InsertManyAsync(workItemWarns);

            // Saving here lets the reload below find the new rows together with their details.
            await CurrentUnitOfWork.SaveChangesAsync();

            // The workflow is reloaded with details so the mapped DTO contains the nested points,
            // works and items just inserted.
            workFlow = await Repository.GetAsync(workFlow.Id, includeDetails: true);

            var workFlowDto = await MapToGetListOutputDtoAsync(workFlow);
            if (input.IsPublishSnapshot)
            {
                // The published DTO is returned in place of the plain one, so the caller sees
                // sorted collections, alert configurations and NeedSync flags.
                workFlowDto = await PublishSnapshotAsync(workFlowDto);
            }

            return workFlowDto;
        }

        async Task<WorkFlowDto> PublishSnapshotAsync(WorkFlowDto workFlowDto)
        {
            // The version comes from the snapshot count, not from the entity's stored version.
            // With two existing snapshots, count is 2 and the new version is "v.3".
            var count = await _workFlowSnapshotRepository.CountAsync(x => x.WorkFlowId == workFlowDto.Id);
            var version = $"v.{count + 1}";
            workFlowDto.CurrentVersion = version;

            // Sorting before serialization keeps the stored JSON in SortNum order and sets
            // NeedSync on each item.
            workFlowDto = await AutoSortNumAsync(workFlowDto);

            foreach (var workDto in workFlowDto.Works)
            {
                foreach (var itemDto in workDto.Items)
                {
                    //获取该工作项绑定的异常规则
                    var configurations = await _alertConfigurationAppService.GetListByGroupNameAsync(new
                        GetListByGroupNameRequestDto()
                        {
                            GroupName = itemDto.Id.ToString(),
                            IsEnabled = true
                        });

                    // The configurations are placed on the DTO so they become part of the
                    // serialized snapshot.
                    itemDto.AlertConfigurations = configurations.Items.ToList();
                }
            }

            var snapshot = new WorkFlowSnapshot(GuidGenerator.Create())
            {
                ParentId = workFlowDto.ParentId,
                WorkFlowId = workFlowDto.Id,
                FlowName = workFlowDto.FlowName,
                Description = workFlowDto.Description,
                DepartmentId = workFlowDto.DepartmentId,
                DepartmentName = workFlowDto.DepartmentName,
                Version = version,
                Snapshot = _jsonSerializer.Serialize(workFlowDto),
                Remark = workFlowDto.Remark,
                CreateTime = DateTime.Now
            };

            await _workFlowSnapshotManager.CreateAsync(snapshot);

            return workFlowDto;
        }

        public async Task PublishSnapshotAsync(Guid id)
        {
            var workFlow = await Repository.GetAsync(id, includeDetails: true);

            var dto = await MapToGetListOutputDtoAsync(workFlow);

            // The mapped DTO is published first, and its computed version is then written back to
            // the entity.
            var publishedDto = await PublishSnapshotAsync(dto);

            workFlow.CurrentVersion = publishedDto.CurrentVersion;

            // Only CurrentVersion changes on the entity. The snapshot row itself is created by the
            // snapshot manager.
            await Repository.UpdateAsync(workFlow);
        }

        public async Task<WorkFlowDto> GetSnapshotAsync(Guid id, string version)
        {
            // With a null or empty version this returns the newest snapshot of any version.
            // Otherwise it returns the newest snapshot whose Version string matches exactly, such
            // as "v.2".
            var workFlowSnapshot =
                (await _workFlowSnapshotRepository.GetQueryableAsync())
                .Where(x => x.WorkFlowId == id)
                .WhereIf(!version.IsNullOrEmpty(), x => x.Version == version)
                .OrderByDescending(x => x.CreateTime)
                .FirstOrDefault();

            // A missing snapshot and an empty stored JSON both give the same user-facing error.
            if (workFlowSnapshot == null || workFlowSnapshot.Snapshot.IsNullOrEmpty())
            {
                throw new UserFriendlyException("无快照");
            }

            var dto = _jsonSerializer.Deserialize<WorkFlowDto>(workFlowSnapshot.Snapshot);

            // Sorting again recomputes NeedSync against the current patrol items, so the flag
            // reflects now rather than publish time.
            return await AutoSortNumAsync(dto);
        }

        async Task<WorkFlowDto> AutoSortNumAsync(WorkFlowDto dto)
        {
            //自动排序工作流指针
            if (dto.Points != null && dto.Points.Count > 0)
            {
                // OrderBy is stable, so points with equal SortNum keep their stored order.
                dto.Points = dto.Points.OrderBy(x => x.SortNum).ToList();
            }

            //自动排序工作
            if (dto.Works != null && dto.Works.Count > 0)
            {
                dto.Works = dto.Works.OrderBy(x => x.SortNum).ToList();

                //自动排巡检项
                foreach (var work in dto.Works)
                {
                    //因新建或修改工作流巡检主体项目都会产生项目快照，所以无项目同步状态，自动根据工作流项目版本与当前版本的项目判断是都需要同步(版本不一致就是需要同步)
                    if (work.Items != null && work.Items.Count > 0)
                    {
                        // One query per work loads the patrol items its items refer to.
                        var itemIds = work.Items.Select(x => x.ItemId).ToArray();
                        var items = (await _patrolItemRepository.GetQueryableAsync()).Where(x => itemIds.Contains(x.Id))
                            .ToList();

                        work.Items = work.Items.OrderBy(x => x.SortNum).ToList();

                        foreach (var item in work.Items)
                        {
                            // NeedSync is true unless a patrol item has both the same Id and the
                            // same Version. If the item holds version "2" and the patrol item is
                            // now "3", the flag is true; if the patrol item is gone, it is also
                            // true.
                            item.NeedSync = !items.Any(x => x.Id == item.ItemId && x.Version == item.Version);

                            if (item.Warns != null && item.Warns.Count > 0)
                            {
                                // Warns are sorted only when present, so a null Warns list stays
                                // null.
                                item.Warns = item.Warns.OrderBy(x => x.SortNum).ToList();
                            }
                        }
                    }
                }
            }

            return dto;
        }
    }
}
