/*
 * Rebuilds a work order's item list from the devices under its patrol object and copies each
 * device's matching alert rules onto the new items. SyncFromDeviceAsync loads the work and rejects
 * it unless its model type is 设备. It then clears the work's items and walks the device ids
 * returned by the product tree for the work's object instance. For each device it reads the
 * extended properties and the enabled, non-background alert configurations grouped under the
 * device id. It creates one work item per property, plus a new alert group keyed by that item's id
 * for each configuration whose name equals the property field name. The work is saved once, after
 * all devices are processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Data;
using Jalrinix.SopWork.EntityExtensions;
using Volo.Abp;
using Jalrinix.ProductStructureManagement.ProductStructures;
using Jalrinix.EquipmentManagement.Devices;
using Jalrinix.EquipmentManagement.Devices.Dtos;
using Jalrinix.EquipmentManagement.ExtendProperties;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using System.Threading.Tasks;
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.AlertConfig.Groups;
using Jalrinix.AlertConfig.Groups.Dtos;
using Jalrinix.SopWork.PatrolModels;
using Microsoft.Extensions.Logging;
using System.Runtime;
using Volo.Abp.Uow;

namespace Jalrinix.SopWork.WorkFlows
{
    public partial class WorkFlowAppService : CrudAppService<WorkFlow, WorkFlowDto, Guid, GetWorkFlowDto, CreateUpdateWorkFlowDto, CreateUpdateWorkFlowDto>, IWorkFlowAppService
    {
        /// <summary>
        /// 从设备同步工单项
        /// </summary>
        /// <param name="workId"></param>
        /// <returns></returns>
        public async Task<WorkDto> SyncFromDeviceAsync(Guid workId)
        {
            var work = await _workRepository.GetAsync(workId);
            // The check runs before any change, so a work of the wrong type keeps its existing
            // items.
            if (work.ModelType != PatrolModelType.设备)
            {
                throw new UserFriendlyException("巡检对象类型不是设备，无法同步", logLevel: LogLevel.Warning);
            }

            // All existing items are dropped and replaced by the rebuilt set, so each run produces
            // items with freshly generated ids.
            work.Items.Clear();
            // ObjectInstanceId is nullable, and .Value throws InvalidOperationException when it is
            // null.
            var deviceIds = await _productTreeAppService.GetDeviceIdsAsync(work.ObjectInstanceId.Value);


            foreach (var deviceId in deviceIds)
            {
                // Each device costs two lookups and one alert-config query, plus one create call
                // per matching rule.
                var device = await _deviceAppService.GetAsync(deviceId);
                var deviceExtendProperties = await _deviceExtendPropertyAppService.GetDevicePropertiesAsync(new GetDevicePropertiesRequestDto()
                {
                    DeviceId = device.Id,
                    DeviceCode = device.Code
                });

                // Only items from the device that is itself the work's object instance are marked
                // for execution. For example, if the tree returns devices A and B and the object
                // instance is A, A's items get true and B's get false.
                var isNeedExecute = false;
                if (deviceId == work.ObjectInstanceId.Value)
                {
                    isNeedExecute = true;
                }

                // Device alert configurations are grouped under the device id's string form, so
                // the same form is used here as the group name.
                var alertConfigs = await _alertConfigurationAppService.GetListByGroupNameAsync(new GetListByGroupNameRequestDto()
                {
                    GroupName = device.Id.ToString(),
                    IsEnabled = true,
                    IsBackground = false//后台的设备配置信息是巡检项的
                });

                foreach (var item in deviceExtendProperties.Items)
                {
                    // The id is generated here, before any alert group is built, because each new
                    // group is named after this id as text.
                    var workItem = new WorkItem(GuidGenerator.Create())
                    {
                        TenantId = CurrentTenant.Id,
                        WorkId = work.Id,
                        ItemId = item.Id
                    };
                    workItem.Update(item);
                    // Stores the source device id on the item, since items from several devices
                    // end up in one work.
                    workItem.SetProperty("deviceId", device.Id);
                    workItem.IsNeedExecute(isNeedExecute);//默认采集项在设备配置节点时需要执行其余都不需要
                    // Rules are matched to a property by exact equality of rule Name and property
                    // FieldName. A property with no match gets no alert group, and several matches
                    // create several groups.
                    var alertConfigsByProperty = alertConfigs.Items.Where(p => p.Name == item.FieldName).ToList();
                    foreach (var alertConfig in alertConfigsByProperty)
                    {
                        // Each call creates a separate group immediately, before the work itself
                        // is saved. GroupDisplayName reads workItem.ItemName after Update(item)
                        // has already run.
                        await _alertConfigurationAppService.CreateGroupAndConfigAsync(new AlertConfigurationOneTimeDto()
                        {
                            GroupDisplayName = workItem.ItemName,
                            AlertConfigurationId = null,
                            CreateUpdateAlertConfiguration = new CreateUpdateAlertConfigurationDto()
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
                                AlertConfigurationReceives = new List<CreateUpdateAlertConfigurationReceiveDto>(alertConfig.AlertConfigurationReceives.Select(c => new CreateUpdateAlertConfigurationReceiveDto
                                {
                                    Id = default,
                                    IgnoreTag = c.IgnoreTag,
                                    IgnoreExpression = c.IgnoreExpression,
                                    IgnoreSeverityLevel = c.IgnoreSeverityLevel,
                                    ExpressionType = c.ExpressionType,
                                    IsEnabled = c.IsEnabled,
                                    ExtData = c.ExtData,
                                    AlarmReceiveWay = c.AlarmReceiveWay,
                                    AlertConfigurationId = Guid.Empty,
                                    MessageTemplate = c.MessageTemplate
                                }))
                            },
                            AlertGroupFields =new List<CreateUpdateAlertGroupFieldDto>() {
                            new CreateUpdateAlertGroupFieldDto()
                            {
                            // The group field carries the property's name, its display name and
                            // its current value as a text default.
                            GroupId = Guid.Empty,
                            Name= item.FieldName,
                            DisplayName= item.DisplayName,
                            DataType = AlertGroupFieldDataType.文本,
                            DefaultValue = item.Value
                            }
                            }
                        });
                    }
                    work.Items.Add(workItem);
                }
            }

            // One update persists the cleared and rebuilt item collection together.
            await _workRepository.UpdateAsync(work);
            // The returned DTO reflects the rebuilt items, including their execution flags.
            return ObjectMapper.Map<Work, WorkDto>(work);
        }
    }
}
