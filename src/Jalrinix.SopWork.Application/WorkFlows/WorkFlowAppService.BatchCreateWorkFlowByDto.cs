/*
 * Builds Work records for one workflow from a batch of objects, collects them in a list and saves
 * them with a single insert at the end. The DTO picks the path. With a model id, every object gets
 * a Work whose items copy the patrol model's items, and each item has an alert group synced. With
 * no model id and the device-part patrol type, each object is read as a device, its items come
 * from the extended properties of the devices returned by the product tree service, and matching
 * alert configurations are copied into new groups. Alert syncs and group creations happen during
 * the loops, before the works are inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.AlertConfig.Groups.Dtos;
using Jalrinix.EquipmentManagement.Devices;
using Jalrinix.ProductStructureManagement.ProductStructures;
using Jalrinix.SopWork.AlertConfigurations;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Data;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;

namespace Jalrinix.SopWork.WorkFlows
{
    public partial class WorkFlowAppService
    {
        /// <summary>
        /// 批量根据模型类型生成作业
        /// </summary>
		/// <param name="id"></param>
		/// <param name="dto"></param>
		/// <returns></returns>
        [Authorize]//传入权限
        public async Task BatchCreateWorkFlowByDto(Guid id, BatchModelWorkDto dto)
        {
            // The check runs before any repository read, so a null or empty list fails without
            // touching data.
            if (dto.Objects.IsNullOrEmpty())
            {
                throw new UserFriendlyException("对象列表不能为空!");
            }

            // Details are loaded so the device-part path can read the sort numbers of the
            // workflow's existing Works.
            var workFlow = await Repository.GetAsync(id: id, includeDetails: true);

            List<Work> insertWorks = new List<Work>();
            if (dto.ModelId != null)
            {
                // The model is read once and reused for every object in the batch.
                var patrolModel = await _patrolModelRepository.GetAsync(dto.ModelId.Value);
                foreach (var o in dto.Objects)
                {
                    // Each Work is keyed by the object's instance name and takes its description
                    // from the model. Its sort number is 0, unlike the device path.
                    var work = new Work(id: GuidGenerator.Create(), tenantId: CurrentTenant.Id, workFlowId: workFlow.Id, workFlowPointId: dto.WorkFlowPointId,
                        modelCode: patrolModel.ModelCode, businessKey: o.ObjectInstanceName, patrolModel.Description, 0, null, 0);
                    work.SetStatus();
                    work.SetModel(modelType: dto.ModelType, modelId: patrolModel.Id);
                    work.SetObject(objectId: patrolModel.ObjectId, objectName: patrolModel.ObjectName);
                    work.SetObjectInstance(objectInstanceId: o.ObjectInstanceId, objectInstanceCode: o.ObjectInstanceCode, objectInstanceName: o.ObjectInstanceName);


                    // Every model item becomes a new WorkItem with a fresh id. The alert sync runs
                    // once per item per object, so 3 objects with 4 items make 12 sync calls.
                    foreach (var item in patrolModel.Items)
                    {
                        var workItem = new WorkItem(id: GuidGenerator.Create())
                        {
                            TenantId = CurrentTenant.Id,
                            WorkId = work.Id,
                            ItemId = item.ItemId,
                        };
                        workItem.Update(item);

                        work.Items.Add(workItem);

                        // The sync is keyed by the model item's id. The group name and field name
                        // are the new work item's id, which ties each synced alert group to one
                        // specific work item.
                        await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(item.Id.ToString(), new List<SyncAlertGroupDto>()
                        {
                            new SyncAlertGroupDto()
                            {
                                GroupName = workItem.Id.ToString(),
                                GroupDisplayName = workItem.ItemName,
                                GroupDescription = workItem.Description,
                                FieldName = workItem.Id.ToString()
                            }
                        });

                    }
                    insertWorks.Add(work);
                }
            }

            // Only the device-part patrol type is handled without a model. Any other type with a
            // null ModelId adds no works, and the final insert then gets an empty list.
            if (dto.ModelId == null && dto.ModelType == PatrolModelType.DevicePartPatrol)
            {
                var sortNum = 0;
                // Sort numbers continue after the highest existing one. Existing works numbered 3,
                // 7 and null give a start of 7, so new objects get 8, 9 and so on. With no
                // numbered works, the first object gets 1.
                if (workFlow.Works.Any(x => x.SortNum != null))
                {
                    //启用排序号的场合
                    var inWorks = workFlow.Works.Where(x => x.SortNum != null);
                    sortNum = inWorks.Max(x => x.SortNum!.Value);
                }
                foreach (var o in dto.Objects)
                {
                    sortNum += 1;
                    // Each object must carry an instance id. Reading .Value on a null id throws
                    // before any work is built for that object.
                    var device = await _deviceAppService.GetAsync(o.ObjectInstanceId!.Value);
                    var work = new Work(id: GuidGenerator.Create(), tenantId: CurrentTenant.Id, workFlowId: workFlow.Id, workFlowPointId: dto.WorkFlowPointId,
                        modelCode: null, businessKey: device.Name, null, sortNum, null, 0);
                    // The status group comes from the device's own group, so statuses follow the
                    // device rather than a model.
                    work.SetStatus(statusGroupId: device.DeviceGroupId, 0);
                    work.SetModel(modelType: dto.ModelType, modelId: null);
                    work.SetObject(null, null);
                    work.SetObjectInstance(objectInstanceId: device.Id, objectInstanceCode: device.Code, objectInstanceName: device.Name);
                    work.SetAssetId(device.AssetId);


                    // Each returned id is loaded as a device, and its extended properties become
                    // items of this one Work.
                    var ids = await _productTreeAppService.GetDeviceIdsAsync(o.ObjectInstanceId!.Value);
                    foreach (var childId in ids)
                    {
                        var child = await _deviceAppService.GetAsync(childId);
                        var childProperties = await _deviceExtendPropertyAppService.GetDevicePropertiesAsync(new()
                        {
                            DeviceId = child.Id,
                            DeviceCode = child.Code,
                        });
                        var isNeedExecute = false;
                        // Only items from the object's own device are marked as needing execution.
                        // Items from the other returned devices are added but flagged false.
                        if (childId == o.ObjectInstanceId!.Value)
                        {
                            isNeedExecute = true;
                        }
                        // Alert configurations are fetched once per child device, filtered to
                        // enabled, non-background ones in the group named after that device's id.
                        var alerts = await _alertConfigurationAppService.GetListByGroupNameAsync(new GetListByGroupNameRequestDto()
                        {
                            GroupName = child.Id.ToString(),
                            IsEnabled = true,
                            IsBackground = false
                        });

                        foreach (var item in childProperties.Items)
                        {
                            var workItem = new WorkItem(id: GuidGenerator.Create())
                            {
                                TenantId = CurrentTenant.Id,
                                WorkId = work.Id,
                                ItemId = item.Id,
                            };
                            workItem.Update(item);
                            // The source device id is stored on the item, because one Work can
                            // hold properties from several devices.
                            workItem.SetProperty("deviceId", child.Id);
                            workItem.IsNeedExecute(isNeedExecute);

                            //需要将扩展属性上的告警信息初始化到
                            var needConfigurationList = alerts.Items.Where(x => x.FieldName == item.FieldName).ToList();
                            // Every configuration whose field name matches this property is
                            // copied, so one property can create several alert groups.
                            foreach (var configuration in needConfigurationList)
                            {
                                var receives = new List<CreateUpdateAlertConfigurationReceiveDto>();
                                foreach (var receive in configuration.AlertConfigurationReceives)
                                {
                                    // Receivers are copied with no id and an empty configuration
                                    // id, so they are created fresh with the new configuration
                                    // rather than shared with the source.
                                    receives.Add(new CreateUpdateAlertConfigurationReceiveDto()
                                    {
                                        Id = null,
                                        IgnoreTag = receive.IgnoreTag,
                                        IgnoreExpression = receive.IgnoreExpression,
                                        IgnoreSeverityLevel = receive.IgnoreSeverityLevel,
                                        ExpressionType = receive.ExpressionType,
                                        IsEnabled = receive.IsEnabled,
                                        ExtData = receive.ExtData,
                                        AlarmReceiveWay = receive.AlarmReceiveWay,
                                        AlertConfigurationId = Guid.Empty,
                                        MessageTemplate = receive.MessageTemplate
                                    });
                                }

                                // The copy goes into a group named after the work item's id,
                                // mirroring the naming in the model path, and the group takes the
                                // item's name as its display name. Tag is cleared rather than
                                // copied.
                                await _alertConfigurationAppService.CreateGroupAndConfigAsync(new AlertConfigurationOneTimeDto()
                                {
                                    GroupDisplayName = workItem.ItemName,
                                    AlertConfigurationId = null,
                                    CreateUpdateAlertConfiguration = new CreateUpdateAlertConfigurationDto()
                                    {
                                        GroupName = workItem.Id.ToString(),
                                        Name = configuration.Name,
                                        Expression = configuration.Expression,
                                        ExpressionType = configuration.ExpressionType,
                                        IsEnabled = configuration.IsEnabled,
                                        IsBackground = configuration.IsBackground,
                                        MessageTemplate = configuration.MessageTemplate,
                                        SeverityLevel = configuration.SeverityLevel,
                                        Tag = "",
                                        IsMulit = configuration.IsMulit,
                                        Times = configuration.Times,
                                        BeforeHours = configuration.BeforeHours,
                                        JudgmentType = configuration.JudgmentType,
                                        AlertField = configuration.AlertField,
                                        AlertFieldKey = configuration.AlertFieldKey,
                                        AlertValue = configuration.AlertValue,
                                        AlertConfigurationReceives = receives
                                    },
                                    AlertGroupFields =
                                    [
                                        new CreateUpdateAlertGroupFieldDto()
                                        {
                                            // The group field uses the property's field name and
                                            // takes the property's current value as its default,
                                            // always typed as a string.
                                            GroupId = Guid.Empty,
                                            Name = item.FieldName,
                                            DisplayName = item.DisplayName,
                                            DataType = Jalrinix.AlertConfig.Groups.AlertGroupFieldDataType.String,
                                            DefaultValue = item.Value
                                        }
                                    ]
                                });
                            }

                            // The item is added after its alert groups are created. A failure
                            // partway leaves those groups in place with the Work not yet inserted.
                            work.Items.Add(workItem);
                        }
                    }

                    insertWorks.Add(work);
                }
            }

            // All Works from either path, together with their items, are persisted in this one
            // call.
            await _workRepository.InsertManyAsync(insertWorks);
        }
    }
}
