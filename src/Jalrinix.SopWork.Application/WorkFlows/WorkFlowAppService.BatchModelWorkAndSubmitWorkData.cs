/*
 * Two operations that create or change works on a workflow. BatchModelWorkAsync builds one work
 * per requested object and saves them all in one bulk insert at the end. With a patrol model, each
 * work copies every model item and an alert group is synced for each copied item. With no model
 * and the equipment type, each work gathers the extended properties of every device under the
 * chosen node as items, copying matching alert configurations into new groups named after each
 * item. SubmitWorkData either edits the work whose id it receives, replacing its item list, or
 * creates a new one whose items pick up warn rules from the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.EquipmentManagement.ExtendProperties;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using Jalrinix.EquipmentManagement.Devices;
using Jalrinix.EquipmentManagement.Devices.Dtos;
using Jalrinix.ProductStructureManagement.ProductStructures;
using Jalrinix.SopWork.AlertConfigurations;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.AlertConfig.Groups;
using Jalrinix.AlertConfig.Groups.Dtos;
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace Jalrinix.SopWork.WorkFlows;

public partial class WorkFlowAppService
{
    /// <summary>
    /// The id must name an existing workflow, since the repository's GetAsync throws when none is
    /// found.
    /// </summary>
    public async Task BatchModelWorkAsync(Guid id, BatchModelWorkDto dto)
    {
        // 验证模型对象
        if (dto.Objects.IsNullOrEmpty())
        {
            throw new UserFriendlyException("对象列表不能为空!");
        }

        // Details are loaded so that workFlow.Works is filled, because the equipment branch reads
        // the existing sort numbers from it.
        var workFlow = await Repository.GetAsync(id, true);

        List<Work> works = new List<Work>();
        // 模型作业
        if (dto.ModelId != null)
        {
            // The model is loaded with details so that model.Items is filled, because every work
            // built below copies all of those items.
            var model = await _patrolModelRepository.GetAsync(dto.ModelId.Value, true);

            foreach (var obj in dto.Objects)
            {
                // Model works take the model code as work code and the instance name as work name,
                // and all start with sort number 0.
                var work = new Work(GuidGenerator.Create(), CurrentTenant.Id, workFlow.Id, dto.WorkFlowPointId, model.ModelCode,
                    obj.ObjectInstanceName, model.Description, 0, null, 0);
                // Model works get a null status group, while equipment works below take theirs
                // from the device.
                work.SetStatus(null);
                work.SetModel(dto.ModelType, model.Id);
                work.SetObject(model.ObjectId, model.ObjectName);
                work.SetObjectInstance(obj.ObjectInstanceId, obj.ObjectInstanceCode, obj.ObjectInstanceName);

                foreach (var modelItem in model.Items)
                {
                    // Each copied item gets a fresh id, so the same model item yields a separate
                    // work item for every object in the batch.
                    var workItem = new WorkItem(GuidGenerator.Create())
                    {
                        TenantId = CurrentTenant.Id,
                        WorkId = work.Id,
                        ItemId = modelItem.ItemId
                    };
                    workItem.Update(modelItem);
                    work.Items.Add(workItem);

                    // 同步告警配置
                    await _syncAlertConfigurationHelper.SyncAlertConfigurationAsync(modelItem.Id.ToString(),
                        new List<SyncAlertGroupDto>()
                        {
                            // workItem.Id修改为创建告警组的时候GroupName不为ItemId
                            new SyncAlertGroupDto()
                            {
                                // The group name and field name are the new work item's id, so
                                // each work item gets its own group, while the first argument
                                // passes the source model item's id.
                                GroupName = workItem.Id.ToString(),
                                GroupDisplayName = workItem.ItemName,
                                GroupDescription = workItem.Description,
                                FieldName = workItem.Id.ToString(),
                            }
                        });
                }

                works.Add(work);
            }
        }
        // 对象作业
        if (dto.ModelId == null)
        {
            // With no model, only the Equip type builds works; any other type leaves the list
            // empty, and an empty list is inserted.
            if (dto.ModelType == PatrolModelType.Equip)
            {
                // The numbering continues after the highest existing sort number, ignoring nulls:
                // with existing values 3, null and 7, new objects get 8, 9 and so on; with no
                // non-null values they start at 1.
                int maxSort = 0;
                if (workFlow.Works.Any(x => x.SortNum != null))
                {
                    maxSort = workFlow.Works.Where(x => x.SortNum != null).Max(x => x.SortNum.Value);
                }

                foreach (var obj in dto.Objects)
                {
                    maxSort += 1;
                    // ObjectInstanceId is read with .Value, so an object without an instance id
                    // throws InvalidOperationException here.
                    var device = await _deviceAppService.GetAsync(obj.ObjectInstanceId!.Value);

                    var work = new Work(GuidGenerator.Create(), CurrentTenant.Id, workFlow.Id, dto.WorkFlowPointId, null,
                        device.Name, null, maxSort, null, 0);
                    // The status comes from the device's group, with 0 as the second argument.
                    work.SetStatus(device.DeviceGroupId, 0);
                    work.SetModel(dto.ModelType);
                    work.SetObject();
                    work.SetObjectInstance(device.Id, device.Code, device.Name);
                    work.SetAssetId(device.AssetId);
                    
                    // 获取该节点下所有的设备ID
                    var deviceIds = await _productTreeAppService.GetDeviceIdsAsync(obj.ObjectInstanceId!.Value);
                    // Each device returned for the node adds its own properties as items of the
                    // same work, at the cost of two service calls per device plus one alert
                    // lookup.
                    foreach (var deviceId in deviceIds)
                    {
                        // 获取树下每个设备的设备数据
                        var treeDevice = await _deviceAppService.GetAsync(deviceId);
                        // 获取设备拓展属性
                        var extendProperties = await _deviceExtendPropertyAppService.GetDevicePropertiesAsync(
                            new GetDevicePropertiesRequestDto()
                            {
                                DeviceId = treeDevice.Id,
                                DeviceCode = treeDevice.Code
                            });

                        // 判断设备是否为执行拓展属性的设备
                        bool isNeedExecute = false;
                        // Only items from the selected device itself are flagged for execution;
                        // items from other devices under the node are kept with the flag off.
                        if (deviceId == obj.ObjectInstanceId.Value)
                        {
                            isNeedExecute = true;
                        }
                        
                        // 获取被绑定的告警
                        var alertConfigurations = await _alertConfigurationAppService.GetListByGroupNameAsync(
                            new GetListByGroupNameRequestDto()
                            {
                                GroupName = treeDevice.Id.ToString(),
                                IsEnabled = true,
                                IsBackground = false,
                            });
                        
                        // 创建设备拓展属性的 巡检项下的巡检编码数据 并且创建告警配置
                        foreach (var item in extendProperties.Items)
                        {
                            
                            // 巡检项下的巡检编码数据
                            var workItem = new WorkItem(GuidGenerator.Create())
                            {
                                TenantId = CurrentTenant.Id,
                                WorkId = work.Id,
                                ItemId = item.Id
                            };
                            // After Update copies the property's data, the source device id is
                            // stored as an extra property, so each item keeps track of which tree
                            // device it came from.
                            workItem.Update(item);
                            workItem.SetProperty("deviceId", treeDevice.Id);
                            // The flag set before this loop applies to every property of the
                            // current device.
                            workItem.IsNeedExecute(isNeedExecute);

                            // 获取对应该巡检项的告警配置deviceId相同
                            var filterAlertConfigurations = alertConfigurations.Items.Where(x => !string.IsNullOrEmpty(item.FieldName) && x.Expression.Contains(item.FieldName)).ToList();
                            // 创建告警配置
                            foreach (var alertConfiguration in filterAlertConfigurations)
                            {
                                // Receivers are copied with null ids and an empty configuration
                                // id, so they are sent as new receivers rather than linked to the
                                // source configuration.
                                var createUpdateAlertConfigurationReceives = new List<CreateUpdateAlertConfigurationReceiveDto>();
                                foreach (var alertConfigurationReceive in alertConfiguration.AlertConfigurationReceives)
                                {
                                    createUpdateAlertConfigurationReceives.Add(new CreateUpdateAlertConfigurationReceiveDto()
                                    {
                                        Id = null,
                                        IgnoreTag = alertConfigurationReceive.IgnoreTag,
                                        IgnoreExpression = alertConfigurationReceive.IgnoreExpression,
                                        IgnoreSeverityLevel = alertConfigurationReceive.IgnoreSeverityLevel,
                                        ExpressionType = alertConfigurationReceive.ExpressionType,
                                        IsEnabled = alertConfigurationReceive.IsEnabled,
                                        ExtData = alertConfigurationReceive.ExtData,
                                        AlarmReceiveWay = alertConfigurationReceive.AlarmReceiveWay,
                                        AlertConfigurationId = Guid.Empty,
                                        MessageTemplate = alertConfigurationReceive.MessageTemplate
                                    });
                                }

                                // An alert configuration matches a property when its expression
                                // contains the property's field name as a substring: field "temp"
                                // matches both "temp > 80" and "tempMax > 90", and a property with
                                // an empty field name matches none. Each match creates a group
                                // named after the work item id, with one string field whose
                                // default is the property value.
                                await _alertConfigurationAppService.CreateGroupAndConfigAsync(new AlertConfigurationOneTimeDto()
                                {
                                    AlertConfigurationId = null,
                                    GroupDisplayName = workItem.ItemName,
                                    CreateUpdateAlertConfiguration = new CreateUpdateAlertConfigurationDto()
                                    {
                                        GroupName = workItem.Id.ToString(),
                                        Name = alertConfiguration.Name,
                                        Expression = alertConfiguration.Expression,
                                        ExpressionType = alertConfiguration.ExpressionType,
                                        IsEnabled = alertConfiguration.IsEnabled,
                                        IsBackground = alertConfiguration.IsBackground,
                                        MessageTemplate = alertConfiguration.MessageTemplate,
                                        SeverityLevel = alertConfiguration.SeverityLevel,
                                        Tag = "",
                                        IsMulit = alertConfiguration.IsMulit,
                                        Times = alertConfiguration.Times,
                                        BeforeHours = alertConfiguration.BeforeHours,
                                        JudgmentType = alertConfiguration.JudgmentType,
                                        AlertField = alertConfiguration.AlertField,
                                        AlertFieldKey = alertConfiguration.AlertFieldKey,
                                        AlertValue = alertConfiguration.AlertValue,
                                        AlertConfigurationReceives = createUpdateAlertConfigurationReceives
                                    },
                                    AlertGroupFields = new List<CreateUpdateAlertGroupFieldDto>()
                                        {
                                            new CreateUpdateAlertGroupFieldDto()
                                            {
                                                GroupId = Guid.Empty,
                                                Name = item.FieldName!,
                                                DisplayName = item.DisplayName,
                                                DataType = AlertGroupFieldDataType.String,
                                                DefaultValue = item.Value
                                            }
                                        }
                                });
                            }
                            
                            // The item joins the work only after its alert groups have been
                            // created through the service.
                            work.Items.Add(workItem);
                        }
                    }

                    works.Add(work);
                }
            }
        }

        // This is the only save for the whole batch; every work and item built above is inserted
        // in this one call.
        await _workRepository.InsertManyAsync(works);
    }

    /// <summary>
    /// The attribute runs the lookup together with the update or insert path in one unit of work.
    /// </summary>
    [UnitOfWork]
    public async Task<WorkDto> SubmitWorkData(SubmitWorkDto dto)
    {
        // 验证巡检项
        if (dto.Items.IsNullOrEmpty())
        {
            throw new UserFriendlyException("巡检项不能为空!");
        }

        // FindAsync returns null when no work has this id, which selects the create path below;
        // details are included so existing items can be matched by ItemId.
        var work = await _workRepository.FindAsync(x => x.Id == dto.Id, true);
        // 编辑 
        if (work != null)
        {
            // Every field is overwritten from the dto, so a field left empty in the dto is cleared
            // on the stored work.
            work.WorkFlowId = dto.WorkFlowId;
            work.WorkFlowPointId = dto.WorkFlowPointId;
            work.WorkCode = dto.WorkCode;
            work.WorkName = dto.WorkName;
            work.Description = dto.Description;
            work.UnlockType = dto.UnlockType;
            work.SortNum = dto.SortNum;
            work.Remark = dto.Remark;
            work.SetStatus(dto.StatusGroupId);
            work.SetModel(dto.ModelType, dto.ModelId);
            work.SetObject(dto.ObjectId, dto.ObjectName);
            work.SetObjectInstance(dto.ObjectInstanceId, dto.ObjectInstanceCode, dto.ObjectInstanceName);

            List<WorkItem> workItems = new List<WorkItem>();
            foreach (var item in dto.Items)
            {
                // An existing item whose ItemId matches keeps its id and is updated in place,
                // while an unmatched dto item gets a new id; warn rules are not touched on this
                // path.
                var workItem = work.Items.FirstOrDefault(x => x.ItemId == item.ItemId);
                if (workItem != null)
                {
                    workItem.ItemId = item.ItemId;
                    workItem.Update(item);
                }
                else
                {
                    workItem = new WorkItem(GuidGenerator.Create())
                    {
                        TenantId = CurrentTenant.Id,
                        WorkId = work.Id,
                        ItemId = item.ItemId,
                    };
                    workItem.Update(item);
                }

                workItems.Add(workItem);
            }

            // The list is rebuilt from the dto, so existing items whose ItemId is missing from the
            // dto are no longer in the work's collection.
            work.Items = workItems;

            // UpdateAsync with autoSave returns the entity, which is not null, so the create block
            // below is skipped.
            work = await _workRepository.UpdateAsync(work, true);
        }
        // 新增
        if (work == null)
        {
            // The model is read only when ModelId has a value, because it is used just for copying
            // warn rules; without one, items are created with no warns.
            var model = dto.ModelId.HasValue ? await _patrolModelRepository.GetAsync(dto.ModelId.Value, true) : null;

            work = new Work(GuidGenerator.Create(), CurrentTenant.Id, dto.WorkFlowId, dto.WorkFlowPointId, dto.WorkCode,
                dto.WorkName, dto.Description, dto.SortNum, dto.Remark, dto.UnlockType);
            work.SetStatus(dto.StatusGroupId);
            work.SetModel(dto.ModelType, dto.ModelId);
            work.SetObject(dto.ObjectId, dto.ObjectName);
            work.SetObjectInstance(dto.ObjectInstanceId, dto.ObjectInstanceCode, dto.ObjectInstanceName);
            foreach (var item in dto.Items)
            {
                var workItem = new WorkItem(GuidGenerator.Create())
                {
                    TenantId = CurrentTenant.Id,
                    WorkId = work.Id,
                    ItemId = item.ItemId
                };
                workItem.Update(item);

                // 补充预警数据
                var modelItem = model?.Items.FirstOrDefault(x => x.ItemId == item.ItemId);
                // Warns are copied only when the model has an item with the same ItemId and that
                // item has at least one warn; each copy gets a new id and points at the new work
                // item.
                if (modelItem?.Warns != null && modelItem.Warns.Count > 0)
                {
                    workItem.Warns = modelItem.Warns.Select(x => new WorkItemWarn(GuidGenerator.Create())
                    {
                        WorkItemId = workItem.Id,
                        WarnId = x.WarnId,
                        WarnName = x.WarnName,
                        WarnLevel = x.WarnLevel,
                        Expression = x.Expression,
                        HaveAction = x.HaveAction,
                        ExecAction = x.ExecAction,
                        Phone = x.Phone,
                        Content = x.Content,
                        SortNum = x.SortNum,
                        Remark = x.Remark,
                    }).ToList();
                }

                work.Items.Add(workItem);
            }

            // The new work is inserted with autoSave, and the returned entity replaces the local
            // one before mapping.
            work = await _workRepository.InsertAsync(work, true);
        }

        // Both paths end here, so the result is the saved work as it stands after either the
        // update or the insert.
        return ObjectMapper.Map<Work, WorkDto>(work);
    }
}
