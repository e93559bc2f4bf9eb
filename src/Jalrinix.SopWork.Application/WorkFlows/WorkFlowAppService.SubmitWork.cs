/*
 * Saves a submitted work as an upsert. The work with the given id is loaded with its items. If it
 * is found, its fields and item list are overwritten from the request. Otherwise a new work is
 * built, with warnings copied from its patrol model, and inserted. Both paths save at once and
 * return the stored work mapped to a DTO.
 */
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
			// The check runs before any lookup, so an empty submission never creates or changes a
			// work.
			if (dto.Items.IsNullOrEmpty())
			{
				throw new UserFriendlyException("巡检项不能为空!", logLevel: LogLevel.Warning);
			}
			// Loads the work together with its items, which the matching loop below depends on.
			Work work = await _workRepository.FindAsync(x => x.Id == dto.Id, true).ConfigureAwait(false);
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
				work.SetStatus(dto.StatusGroupId);
				work.SetModel(dto.ModelType, dto.ModelId);
				work.SetObject(dto.ObjectId, dto.ObjectName);
				work.SetObjectInstance(dto.ObjectInstanceId, dto.ObjectInstanceCode, dto.ObjectInstanceName);
				var workItems = new List<WorkItem>();
				foreach (SubmitWorkItemDto item in dto.Items)
				{
					// Stored items are matched by ItemId rather than by their own id, so a
					// resubmitted item keeps its existing row and id.
					WorkItem workItem = work.Items.FirstOrDefault(x => x.ItemId == item.ItemId);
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
							ItemId = item.ItemId
						};
						workItem.Update(item);
					}
					workItems.Add(workItem);
				}
				// Replacing the collection drops every stored item whose ItemId is absent from the
				// request. Warnings are copied from the patrol model only on the creation path,
				// not here.
				work.Items = workItems;
				work = await _workRepository.UpdateAsync(work, autoSave: true).ConfigureAwait(false);
			}
			// This is still null only when no work had the id, because the update branch reassigns
			// work to the saved entity.
			if (work == null)
			{
				// The model is loaded only when a model id is given; ABP's GetAsync throws if no
				// entity has that id.
				PatrolModel patrolModel = dto.ModelId.HasValue ? await _patrolModelRepository.GetAsync(dto.ModelId.Value, true).ConfigureAwait(false) : null;
				work = new Work(GuidGenerator.Create(), CurrentTenant.Id, dto.WorkFlowId, dto.WorkFlowPointId, dto.WorkCode, dto.WorkName, dto.Description, dto.SortNum, dto.Remark, dto.UnlockType);
				work.SetStatus(dto.StatusGroupId);
				work.SetModel(dto.ModelType, dto.ModelId);
				work.SetObject(dto.ObjectId, dto.ObjectName);
				work.SetObjectInstance(dto.ObjectInstanceId, dto.ObjectInstanceCode, dto.ObjectInstanceName);
				foreach (SubmitWorkItemDto item in dto.Items)
				{
					WorkItem workItem = new WorkItem(GuidGenerator.Create())
					{
						TenantId = CurrentTenant.Id,
						WorkId = work.Id,
						ItemId = item.ItemId
					};
					workItem.Update(item);
					// For example, an item with ItemId X gets a copy of each warning on the model
					// item with ItemId X. Each copy has a fresh id and an ItemWarnId pointing at
					// the source warning. If nothing matches, Warns is left as constructed.
					PatrolModelItem patrolModelItem = patrolModel?.Items.FirstOrDefault(x => x.ItemId == item.ItemId);
					if (patrolModelItem?.Warns != null && patrolModelItem.Warns.Count > 0)
					{
						workItem.Warns = patrolModelItem.Warns.Select(x =>
						{
							WorkItemWarn warn = new WorkItemWarn(GuidGenerator.Create())
							{
								TenantId = CurrentTenant.Id,
								WorkId = work.Id,
								ItemId = workItem.ItemId,
								ItemWarnId = x.Id
							};
							warn.Update(x);
							return warn;
						}).ToList();
					}
					work.Items.Add(workItem);
				}
				work = await _workRepository.InsertAsync(work, autoSave: true).ConfigureAwait(false);
			}
			// Maps whichever entity was just saved, whether it was updated or inserted.
			return ObjectMapper.Map<Work, WorkDto>(work);
		}
	}
}
