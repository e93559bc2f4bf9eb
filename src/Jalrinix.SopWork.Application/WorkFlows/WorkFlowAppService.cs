/*
 * Manages inspection workflows and turns them into inspection works: standard create and read go
 * through the ABP CrudAppService base, with each workflow's points rebuilt from the input and read
 * results passed through AutoSortNumAsync. BatchWorkAsync creates one Work per selected patrol
 * model, one WorkItem per model item, and an alert group for each new item.
 * SyncWorkFromDeviceAsync replaces a device work's items with the extended properties of every
 * device under the work's object in the product tree. It also copies each matching alert
 * configuration into a new alert group named after the new item's id. All methods share only the
 * injected repositories and services.
 */
using AutoMapper.Internal.Mappers;
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.AlertConfig.Groups;
using Jalrinix.AlertConfig.Groups.Dtos;
using Jalrinix.EquipmentManagement.Devices;
using Jalrinix.EquipmentManagement.ExtendProperties;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using Jalrinix.ProductStructureManagement.ProductStructures;
using Jalrinix.SopWork.AlertConfigurations;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.SopWork.PatrolItems;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.DistributedLocking;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Json;
using Volo.Abp.Uow;

namespace Jalrinix.SopWork.WorkFlows;

[Authorize]
[RemoteService(false)]
public partial class WorkFlowAppService : CrudAppService<WorkFlow, WorkFlowDto, Guid, GetWorkFlowDto, CreateUpdateWorkFlowDto, CreateUpdateWorkFlowDto>, IWorkFlowAppService
{
    /// <summary>
    /// Local repositories for workflows, their snapshots and points, works, work items and their
    /// warnings, and patrol items and models.
    /// </summary>
    private readonly IWorkFlowRepository _workFlowRepository;
    private readonly IWorkFlowSnapshotRepository _workFlowSnapshotRepository;
    private readonly IWorkFlowSnapshotManager _workFlowSnapshotManager;
    private readonly IWorkFlowPointRepository _workFlowPointRepository;
    private readonly IWorkRepository _workRepository;
    private readonly IWorkItemRepository _workItemRepository;
    private readonly IWorkItemWarnRepository _workItemWarnRepository;
    private readonly IPatrolItemRepository _patrolItemRepository;
    private readonly IPatrolModelRepository _patrolModelRepository;
    private readonly IPatrolModelItemRepository _patrolModelItemRepository;

    /// <summary>
    /// Services from other modules: devices, device extended properties, the product tree, and
    /// alert configurations.
    /// </summary>
    private readonly IDeviceAppService _deviceAppService;
    private readonly IDeviceExtendPropertyAppService _deviceExtendPropertyAppService;
    private readonly IProductTreeAppService _productTreeAppService;
    private readonly IAlertConfigurationAppService _alertConfigurationAppService;

    private readonly ISyncAlertConfigurationHelper _syncAlertConfigurationHelper;
    private readonly IJsonSerializer _jsonSerializer;

    /// <summary>
    /// The workflow repository also goes to the base constructor, so the base class's Repository
    /// and _workFlowRepository are the same instance.
    /// </summary>
    public WorkFlowAppService(
        IWorkFlowRepository workFlowRepository,
        IWorkFlowPointRepository workFlowPointRepository,
        IWorkRepository workRepository,
        IWorkItemRepository workItemRepository,
        IWorkItemWarnRepository workItemWarnRepository,
        IPatrolItemRepository patrolItemRepository,
        IPatrolModelRepository patrolModelRepository,
        IPatrolModelItemRepository patrolModelItemRepository,
        IWorkFlowSnapshotRepository workFlowSnapshotRepository,
        IWorkFlowSnapshotManager workFlowSnapshotManager,
        IDeviceAppService deviceAppService,
        IDeviceExtendPropertyAppService deviceExtendPropertyAppService,
        IProductTreeAppService productTreeAppService,
        IAlertConfigurationAppService alertConfigurationAppService,
        IJsonSerializer jsonSerializer,
        ISyncAlertConfigurationHelper syncAlertConfigurationHelper
        )
        : base(workFlowRepository)
    {
        _workFlowRepository = workFlowRepository;
        _workFlowPointRepository = workFlowPointRepository;
        _workRepository = workRepository;
        _workItemRepository = workItemRepository;
        _workItemWarnRepository = workItemWarnRepository;
        _patrolItemRepository = patrolItemRepository;
        _patrolModelRepository = patrolModelRepository;
        _patrolModelItemRepository = patrolModelItemRepository;
        _workFlowSnapshotRepository = workFlowSnapshotRepository;
        _workFlowSnapshotManager = workFlowSnapshotManager;

        _deviceAppService = deviceAppService;
        _deviceExtendPropertyAppService = deviceExtendPropertyAppService;
        _productTreeAppService = productTreeAppService;
        _alertConfigurationAppService = alertConfigurationAppService;
        _syncAlertConfigurationHelper = syncAlertConfigurationHelper;
        _jsonSerializer = jsonSerializer;
    }

    /// <summary>
    /// Builds a new entity from the DTO. The point collection is always rebuilt from
    /// input.WorkFlowPointDtos rather than taken from the base mapping.
    /// </summary>
    protected override async Task<WorkFlow> MapToEntityAsync(CreateUpdateWorkFlowDto input)
    {
        var result = await base.MapToEntityAsync(input);
        // Clearing first drops any points the base mapping may have produced, so points are not
        // duplicated alongside the ones created below.
        result.ClearWorkFlowPoints();

        //插入新数据
        var workFlowPoints = new List<WorkFlowPoint>();
        // An empty WorkFlowPointDtos leaves the workflow with no points.
        foreach (var item in input.WorkFlowPointDtos)
        {
            // Each point gets a fresh id and the current tenant. WorkFlowId takes result.Id, so
            // the base mapping must already have assigned the entity id.
            var workFlowPoint = new WorkFlowPoint(GuidGenerator.Create())
            {
                TenantId = CurrentTenant.Id,
                WorkFlowId = result.Id
            };
            // Copies the point's own fields from its DTO.
            workFlowPoint.Update(item);
            workFlowPoints.Add(workFlowPoint);
        }
        result.AddWorkFlowPoints(workFlowPoints);

        return result;
    }

    /// <summary>
    /// Delegates to the base mapping unchanged. GetAsync goes through this method for single reads.
    /// </summary>
    protected override async Task<WorkFlowDto> MapToGetListOutputDtoAsync(WorkFlow entity)
    {
        return await base.MapToGetListOutputDtoAsync(entity).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads with details (second argument true) so child data is present for mapping.
    /// AutoSortNumAsync then adjusts the DTO before it is returned.
    /// </summary>
    public override async Task<WorkFlowDto> GetAsync(Guid id)
    {
        var entity = await _workFlowRepository.GetAsync(id, true).ConfigureAwait(false);
        var dto = await MapToGetListOutputDtoAsync(entity).ConfigureAwait(false);
        return await AutoSortNumAsync(dto);
    }

    /// <summary>
    /// 批量按巡检模型生成巡检作业
    /// </summary>
    /// <param name="id">巡检流程Id</param>
    /// <param name="dto">批量生成参数</param>
    public async Task BatchWorkAsync(Guid id, WorkBatchDto dto)
    {
        // Rejects a null or empty model list before any query runs.
        if (dto.ItemIds.IsNullOrEmpty())
        {
            throw new UserFriendlyException("巡检模型列表不能为空!");
        }
        //巡检模型
        var models = await _patrolModelRepository.GetListAsync(x => dto.ItemIds.Contains(x.Id), true).ConfigureAwait(false);
        //巡检流程
        var workFlow = await Repository.GetAsync(id, true).ConfigureAwait(false);

        // Works and items are only collected here and written in two batch inserts at the end.
        // Alert configurations are synced inside the loop, before either insert.
        var works = new List<Work>();
        var workItems = new List<WorkItem>();
        // Only ids that match an existing patrol model produce a work. For example, ItemIds with
        // three ids, of which two exist, yields two works. A repeated id matches its model only
        // once.
        foreach (var patrolModel in models)
        {
            //巡检作业
            var work = new Work(GuidGenerator.Create(), CurrentTenant.Id, workFlow.Id, dto.WorkFlowPointId, patrolModel.ModelCode, patrolModel.ModelName, patrolModel.Description, 0, patrolModel.Remark, 0);
            // Records which patrol model and model type the work came from.
            work.SetModel(patrolModel.ModelType, patrolModel.Id);
            // Copies the model's inspection object onto the work.
            work.SetObject(patrolModel.ObjectId, patrolModel.ObjectName);

            //巡检项
            foreach (var modelItem in patrolModel.Items)
            {
                // One WorkItem per model item, linked to the new work by WorkId and to the patrol
                // item by ItemId.
                var workItem = new WorkItem(GuidGenerator.Create())
                {
                    TenantId = CurrentTenant.Id,
                    WorkId = work.Id,
                    ItemId = modelItem.ItemId,
                };
                // Fills the item's fields from the model item, so ItemName and Description used
                // below come from it.
                workItem.Update(modelItem);
                workItems.Add(workItem);
                //生成报警配置
                await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(modelItem.Id.ToString(), new List<SyncAlertGroupDto> {
                    new SyncAlertGroupDto{
                        // The alert group and its field are both named with the new work item's
                        // id. The sync call is keyed by the model item's id, so each work item
                        // gets its own group derived from its model item.
                        GroupName = workItem.Id.ToString(),
                        GroupDisplayName =workItem.ItemName,
                        GroupDescription =workItem.Description,
                        FieldName = workItem.Id.ToString() } }).ConfigureAwait(false);
            }
            // The work is added only after all its items have been built and their alert groups
            // synced.
            works.Add(work);
        }

        // Works are inserted before their items, which reference them through WorkId.
        await _workRepository.InsertManyAsync(works).ConfigureAwait(false);
        await _workItemRepository.InsertManyAsync(workItems).ConfigureAwait(false);
    }

    /// <summary>
    /// 从设备当中-同步巡检作业巡检项
    /// </summary>
    /// <exception cref="UserFriendlyException"></exception>
    public async Task<WorkDto> SyncWorkFromDeviceAsync(Guid workId)
    {
        // Loads with details so work.Items holds the current items that are replaced below.
        var work = await _workRepository.GetAsync(workId, true);
        // Only works created from device-type models can be synced. Any other model type throws
        // before anything changes.
        if (work.ModelType != PatrolModelType.Device)
        {
            throw new UserFriendlyException("巡检对象类型不是设备，无法同步");
        }

        // Existing items are discarded, and the work is rebuilt entirely from the current device
        // data.
        work.Items.Clear();
        //获取树中所有的设备id
        var deviceIds = await _productTreeAppService.GetDeviceIdsAsync(work.ObjectInstanceId!.Value).ConfigureAwait(false);
        // Each device in the tree is fetched with its own calls for device details, extended
        // properties and alert configurations.
        foreach (var deviceId in deviceIds)
        {
            // The device's Code is needed, together with its id, to query its extended properties.
            var treeDevice = await _deviceAppService.GetAsync(deviceId);

            var extendProperties = await _deviceExtendPropertyAppService.GetDevicePropertiesAsync(new GetDevicePropertiesRequestDto
            {
                DeviceId = treeDevice.Id,
                DeviceCode = treeDevice.Code
            }).ConfigureAwait(false);

            //关联的设备是否可以执行
            var isNeedExecute = false;
            // Only items of the device that is the work's own object are flagged for execution.
            // For example, in a tree of a pump and two sensors under it, where the pump is the
            // object, only the pump's properties get isNeedExecute true.
            if (deviceId == work.ObjectInstanceId!.Value)
            {
                isNeedExecute = true;
            }

            //查询的所有设备 获取条件报警
            var alertConfigurations = await _alertConfigurationAppService.GetListByGroupNameAsync(
                new GetListByGroupNameRequestDto()
                {
                    GroupName = treeDevice.Id.ToString(),
                    IsEnabled = true,
                    IsBackground = false
                });


            // One work item is created per extended property of the current device.
            foreach (var item in extendProperties.Items)
            {
                // ItemId is the extended property's id rather than a patrol item id.
                var workItem = new WorkItem(GuidGenerator.Create())
                {
                    TenantId = CurrentTenant.Id,
                    WorkId = work.Id,
                    ItemId = item.Id,
                };
                //当前设备的数据
                workItem.Update(item);
                // Stores the source device id as an extra property, because items from several
                // devices end up on the same work.
                workItem.SetProperty("deviceId", treeDevice.Id);
                // Applies the flag decided above for this device.
                workItem.IsNeedExecute(isNeedExecute);

                //调整条件报警
                var alertConfigurationList = alertConfigurations.Items.Where(x => !string.IsNullOrEmpty(item.FieldName) && x.Expression.Contains(item.FieldName)).ToList();
                // Configurations are matched by substring: every enabled, foreground configuration
                // of this device whose Expression text contains the property's FieldName. A
                // property with an empty FieldName matches none. Each match produces one copied
                // configuration.
                foreach (var alertConfig in alertConfigurationList)
                {
                    // Receivers are copied with a null Id and an empty AlertConfigurationId, so
                    // new receiver records are created for the new configuration instead of
                    // reusing the device's.
                    var createUpdateAlertConfigurationReceiveDtos = new List<CreateUpdateAlertConfigurationReceiveDto>();
                    foreach (var rec in alertConfig.AlertConfigurationReceives)
                    {
                        createUpdateAlertConfigurationReceiveDtos.Add(new CreateUpdateAlertConfigurationReceiveDto
                        {
                            Id = null,
                            IgnoreTag = rec.IgnoreTag,
                            IgnoreExpression = rec.IgnoreExpression,
                            IgnoreSeverityLevel = rec.IgnoreSeverityLevel,
                            ExpressionType = rec.ExpressionType,
                            IsEnabled = rec.IsEnabled,
                            ExtData = rec.ExtData,
                            AlarmReceiveWay = rec.AlarmReceiveWay,
                            AlertConfigurationId = Guid.Empty,
                            MessageTemplate = rec.MessageTemplate
                        });
                    }

                    //生成条件报警配置
                    await _alertConfigurationAppService.CreateGroupAndConfigAsync(new AlertConfigurationOneTimeDto
                    {
                        GroupDisplayName = workItem.ItemName,
                        AlertConfigurationId = null,
                        CreateUpdateAlertConfiguration = new CreateUpdateAlertConfigurationDto
                        {
                            GroupName = workItem.Id.ToString(),
                            Name = alertConfig.Name,
                            Expression = alertConfig.Expression,
                            ExpressionType = alertConfig.ExpressionType,
                            IsEnabled = alertConfig.IsEnabled,
                            IsBackground = alertConfig.IsBackground,
                            MessageTemplate = alertConfig.MessageTemplate,
                            SeverityLevel = alertConfig.SeverityLevel,
                            Tag = "",
                            IsMulit = alertConfig.IsMulit,
                            Times = alertConfig.Times,
                            BeforeHours = alertConfig.BeforeHours,
                            JudgmentType = alertConfig.JudgmentType,
                            AlertField = alertConfig.AlertField,
                            AlertFieldKey = alertConfig.AlertFieldKey,
                            AlertValue = alertConfig.AlertValue,
                            AlertConfigurationReceives = createUpdateAlertConfigurationReceiveDtos
                        },
                        AlertGroupFields =
                        [
                            new CreateUpdateAlertGroupFieldDto()
                            {
                                // The group id is left empty for the new group. The single field
                                // takes its name from the property's FieldName and its default
                                // from the property's current value, stored as a string.
                                GroupId = Guid.Empty,
                                Name = item.FieldName,
                                DisplayName = item.DisplayName,
                                DataType = AlertGroupFieldDataType.String,
                                DefaultValue = item.Value
                            },
                        ]
                    }).ConfigureAwait(false);
                }

                //添加点检项
                work.Items.Add(workItem);
            }
        }

        //更新到数据库
        await _workRepository.UpdateAsync(work);
        //返回数据
        return ObjectMapper.Map<Work, WorkDto>(work);
    }
}
