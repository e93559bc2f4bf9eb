/*
 * Builds work items for an existing work order from a batch of device codes, each paired with
 * selected patrol-model item ids, and saves them on that order. For each device it loads the
 * classification, the extended properties and the valid alert configurations. It then creates one
 * WorkItem for every patrol-model item whose id was selected for that device. Each item combines
 * the order's shift and type, the patrol model's work unit and source, and the device data. All
 * collected items go to workOrder.Generate, and then the order is updated.
 */
using AutoMapper;
using Jalrinix.AbpFlowable;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.EquipmentManagement.Devices.Dtos;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Jalrinix.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Json;

namespace Jalrinix.SopWork.WorkFlows
{
    /// <summary>
    /// 工单流程业务接口实现。
    /// </summary>
    /// <seealso cref="Jalrinix.SopWork.WorkFlows.IWorkFlowAppService" />
    [Authorize]
    public partial class WorkFlowAppService : CrudAppService<WorkFlow, WorkFlowDto, Guid, GetWorkFlowDto, CreateUpdateWorkFlowDto, CreateUpdateWorkFlowDto>, IWorkFlowAppService
    {
        public async Task BatchModelWorkOrderAsync(BatchModelWorkDto dto, Guid id)
        {
            // A default id or an empty object list is rejected before any repository call. A null
            // dto or a null list fails here with a NullReferenceException instead.
            if (id == Guid.Empty || dto.BatchModelWorkObjects.Count < 1)
            {
                throw new BusinessException("0", "指定工单不存在、见数据无效");
            }

            var workOrder = await _workRepository.GetAsync(id);

            List<WorkItem> items = new List<WorkItem>();

            // The patrol model is matched by BusinessId equal to the order's WorkCode. If none is
            // returned, no items are built, but Generate and UpdateAsync still run with an empty
            // list.
            PatrolModel patrolModel = await _patrolModelRepository.GetAsync(u => u.BusinessId == workOrder.WorkCode);

            foreach (var item in dto.BatchModelWorkObjects)
            {
                // An unknown device code is only logged and skipped, so the remaining codes in the
                // batch are still processed.
                var deviceResult = await _deviceAppService.GetAsync(item.Code);

                if (deviceResult == null)
                {
                    Logger.LogError($"设备编码为:{item.Code},不存在,请及时维护数据");
                    continue;
                }
                // This is null when the device has no model version.
                var deviceClassification = await GetDeviceClassificationAsync(deviceResult.WFDeviceModelVersionId);

                #region 设备扩展参数值处理
                // Extended properties are looked up with the device id as a string filter. They
                // are fetched once per device and serialized into every work item built for it.
                var extendProperties = await _deviceExtendPropertyAppService.GetListAsync(new GetDeviceExtendPropertyListDto
                {
                    Filter = deviceResult.Id.ToString()
                });

                #endregion

                #region 报警规则配置
                // Fetched once per device, so all items for that device share the same
                // configuration objects.
                var alertConfigurations = await _alertConfigurationAppService.GetValidConfigListAsync(deviceResult.Id, -1);

                #endregion
                if (patrolModel is not null)
                {
                    foreach (var patrolModelItem in patrolModel.Items)
                    {
                        // The same patrol model items are scanned for every device. Only those
                        // whose ids appear in this entry's Ids produce a work item.
                        if (item.Ids.Contains(patrolModelItem.Id))
                        {
                            // Only the part before the first "-" of each segment is kept, and
                            // every id ends with "|". For example, "a-1|b-2" becomes "a|b|". A
                            // null Parameters value yields "|".
                            var paramList = (patrolModelItem.Parameters ?? "").Split("|");
                            string parameterIds = "";
                            foreach (var s in paramList)
                            {
                                parameterIds += s.Split("-")[0] + "|";
                            }

                            WorkItem workItem = new WorkItem
                            {
                                ParameterIds = parameterIds,
                                WorkItemType = item.WorkItemType,
                                WorkShiftId = workOrder.WorkShiftId,
                                DeviceClassification = deviceClassification,
                                DeviceId = deviceResult!.Id,
                                WorkOrderId = workOrder.Id,
                                WorkShiftName = workOrder.WorkShiftName,
                                WorkTypeId = workOrder.WorkType,
                                WorkUnitId = patrolModel.WorkUnitId,
                                WorkUnitName = patrolModel.WorkUnitName,
                                DeviceModelId = deviceResult.DeviceModelId,
                                EquipmentId = deviceResult.AssetId,
                                DeviceName = deviceResult.Name,
                                SourceFrom = patrolModel.SourceFrom
                            };

                            // TenantId is left at its default when the current user has no tenant.
                            if (CurrentUser.TenantId is not null)
                            {
                                workItem.TenantId = CurrentUser.TenantId;
                            }

                            #region 设备参数配置

                            workItem.DeviceExtendPropertyStr = _jsonSerializer.Serialize(extendProperties);

                            #endregion

                            #region  填充工单工序报警规则配置

                            // The one-time configuration is looked up per configuration id and per
                            // order. Because this loop runs again for each matched item, the same
                            // shared objects are written repeatedly.
                            foreach (AlertConfigurationDataDto alertConfiguration in alertConfigurations.Items)
                            {
                                var alertConfigurationOnetime =
                                    await _alertConfigurationAppService.GetOnetimeConfigAsync(alertConfiguration
                                        .AlertConfigurationDatainfo.Id, workOrder.Id);

                                alertConfiguration.AlertConfigurationOneTime = alertConfigurationOnetime;
                            }

                            workItem.AlertConfigurations = alertConfigurations.Items.ToList();

                            #endregion

                            items.Add(workItem);
                        }
                    }
                }
            }

            // Generate receives every collected item together with the GUID generator, and the
            // order is persisted only after all devices have been processed.
            workOrder.Generate(GuidGenerator, items);

            await _workRepository.UpdateAsync(workOrder);
        }

        /// <summary>
        /// 按设备模型版本获取设备分类
        /// </summary>
        private async Task<string?> GetDeviceClassificationAsync(Guid? deviceModelVersionId)
        {
            // A missing version id returns null without resolving the service.
            if (deviceModelVersionId == null)
            {
                return null;
            }

            // The version service is resolved lazily on each call. A null version result also
            // yields a null classification.
            var version = await LazyServiceProvider.LazyGetRequiredService<Jalrinix.DeviceModelManagement.DeviceModels.IDeviceModelVersionAppService>()
                .GetAsync(deviceModelVersionId.Value);
            return version?.Classification;
        }
    }
}
