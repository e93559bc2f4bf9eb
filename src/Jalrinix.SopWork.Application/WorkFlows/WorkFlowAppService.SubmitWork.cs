using Jalrinix.Utility;
using Jalrinix.SopWork.EntityExtensions;
using Jalrinix.EquipmentManagement.Devices;
using Jalrinix.EquipmentManagement.Devices.Dtos;
using Jalrinix.EquipmentManagement.ExtendProperties;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Jalrinix.AlertConfig.Configurations;
using Jalrinix.AlertConfig.Configurations.Dtos;

namespace Jalrinix.SopWork.WorkFlows
{
	
	public partial class WorkFlowAppService : CrudAppService<WorkFlow, WorkFlowDto, Guid, GetWorkFlowDto, CreateUpdateWorkFlowDto, CreateUpdateWorkFlowDto>, IWorkFlowAppService
	{
		
		public async Task<WorkDto> SubmitWork(SubmitWorkDto dto)
		{
			if (dto.Items.IsNullOrEmpty())
			{
				throw new UserFriendlyException("巡检项不能为空!", null, null, null, LogLevel.Warning);
			}
			Work work = await _workRepository.FindAsync((Work x) => x.Id == dto.Id, true, default(CancellationToken)).ConfigureAwait(false);
			if (work != null)
			{
				work.WorkFlowId = dto.WorkFlowId;
				work.WorkFlowPointId = dto.WorkFlowPointId;
				work.WorkCode = dto.WorkCode;
				work.WorkName = dto.WorkName;
				work.Description = dto.Description;
				work.UnlockType = dto.UnlockType;
				work.SortNum = dto.SortNum;
				work.Remark = dto.Remark;
				work.SetStatus(dto.StatusGroupId, default(int?));
				work.SetModel(dto.ModelType, dto.ModelId);
				work.SetObject(dto.ObjectId, dto.ObjectName);
				work.SetObjectInstance(dto.ObjectInstanceId, dto.ObjectInstanceCode, dto.ObjectInstanceName);
				List<WorkItem> list = new List<WorkItem>();
				foreach (SubmitWorkItemDto item in dto.Items)
				{
					WorkItem workItem = work.Items.FirstOrDefault((WorkItem x) => x.ItemId == item.ItemId);
					if (workItem != null)
					{
						workItem.ItemId = item.ItemId;
						workItem.Update(item);
					}
					else
					{
						workItem = new WorkItem(base.GuidGenerator.Create())
						{
							TenantId = base.CurrentTenant.Id,
							WorkId = work.Id,
							ItemId = item.ItemId
						};
						workItem.Update(item);
					}
					list.Add(workItem);
				}
				work.Items = list;
				work = await _workRepository.UpdateAsync(work, autoSave: true).ConfigureAwait(false);
			}
			if (work == null)
			{
				PatrolModel patrolModel = dto.ModelId.HasValue ? await _patrolModelRepository.GetAsync(dto.ModelId.Value, true, default(CancellationToken)).ConfigureAwait(false) : null;
				work = new Work(base.GuidGenerator.Create(), base.CurrentTenant.Id, dto.WorkFlowId, dto.WorkFlowPointId, dto.WorkCode, dto.WorkName, dto.Description, dto.SortNum, dto.Remark, dto.UnlockType);
				work.SetStatus(dto.StatusGroupId, default(int?));
				work.SetModel(dto.ModelType, dto.ModelId);
				work.SetObject(dto.ObjectId, dto.ObjectName);
				work.SetObjectInstance(dto.ObjectInstanceId, dto.ObjectInstanceCode, dto.ObjectInstanceName);
				foreach (SubmitWorkItemDto item2 in dto.Items)
				{
					WorkItem workItem2 = new WorkItem(base.GuidGenerator.Create())
					{
						TenantId = base.CurrentTenant.Id,
						WorkId = work.Id,
						ItemId = item2.ItemId
					};
					workItem2.Update(item2);
					PatrolModelItem patrolModelItem = patrolModel?.Items.FirstOrDefault((PatrolModelItem x) => x.ItemId == item2.ItemId);
					if (patrolModelItem?.Warns != null && patrolModelItem.Warns.Count > 0)
					{
						workItem2.Warns = patrolModelItem.Warns.Select(delegate(PatrolModelItemWarn x)
						{
							WorkItemWarn warn = new WorkItemWarn(base.GuidGenerator.Create())
							{
								TenantId = base.CurrentTenant.Id,
								WorkId = work.Id,
								ItemId = workItem2.ItemId,
								ItemWarnId = x.Id
							};
							warn.Update(x);
							return warn;
						}).ToList();
					}
					work.Items.Add(workItem2);
				}
				work = await _workRepository.InsertAsync(work, autoSave: true).ConfigureAwait(false);
			}
			return ObjectMapper.Map<Work, WorkDto>(work);
		}
	}
}
