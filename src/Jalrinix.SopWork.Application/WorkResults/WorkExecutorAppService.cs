/*
 * Runs create, update, delete, read and filtered listing for WorkExecutor records on top of ABP's
 * CrudAppService, and is not exposed as a remote API. On create, CreateAsync checks the policy,
 * then the overridden MapToEntityAsync maps the input and rejects it if the linked task result is
 * single-type or if the executor already joined it. Only after both checks pass does it set the
 * tenant and insert. Listing narrows results through CreateFilteredQueryAsync.
 */
using System;
using Volo.Abp;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Jalrinix.SopWork.WorkResults.Dtos;
using Volo.Abp.Authorization;
using Microsoft.AspNetCore.Authorization;


using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 协同主体应用服务
/// </summary>
[Authorize]
[RemoteService(IsEnabled = false)]
public class WorkExecutorAppService : CrudAppService<WorkExecutor, WorkExecutorDto, Guid, GetWorkExecutorDto, CreateUpdateWorkExecutorDto, CreateUpdateWorkExecutorDto>, IWorkExecutorAppService
{
	readonly IWorkExecutorRepository _workExecutorRepository;
	readonly IWorkTaskResultRepository _workTaskResultRepository;

	public WorkExecutorAppService(IWorkExecutorRepository workExecutorRepository,
									IWorkTaskResultRepository workTaskResultRepository) : base(workExecutorRepository)
	{
		_workExecutorRepository = workExecutorRepository;
		_workTaskResultRepository = workTaskResultRepository;
	}

	public override async Task<WorkExecutorDto> CreateAsync(CreateUpdateWorkExecutorDto input)
	{
		await CheckCreatePolicyAsync();

		var entity = await MapToEntityAsync(input);
		TryToSetTenantId(entity);
		// autoSave flushes the insert right away, so a database failure surfaces here rather than
		// later in the unit of work.
		await Repository.InsertAsync(entity, autoSave: true);
		return await MapToGetOutputDtoAsync(entity);
	}

	protected override async Task<WorkExecutor> MapToEntityAsync(CreateUpdateWorkExecutorDto input)
	{
		var entity = await base.MapToEntityAsync(input);

		// The repository's GetAsync throws if no task result has this id, so an unknown
		// WorkTaskResultId fails before any duplicate check.
		var workTaskResult = await _workTaskResultRepository.GetAsync(input.WorkTaskResultId);
		if (workTaskResult.TaskType == Jalrinix.SopWork.Works.WorkTaskType.Single)
		{
			throw new UserFriendlyException("任务为单人抢单!");
		}

		//查询是否已经在user 是否已经加入执行
		var queryable = await _workExecutorRepository.GetQueryableAsync();
		// Any existing row with the same WorkTaskResultId and ExecutorId pair counts as already
		// joined.
		var query = queryable
						.Where(x => x.WorkTaskResultId == input.WorkTaskResultId && x.ExecutorId == input.ExecutorId)
						.ToList();

		if (query.Count > 0)
		{
			throw new UserFriendlyException("已经参与协同!");
		}

		return entity;
	}


	public override async Task<WorkExecutorDto> UpdateAsync(Guid id, CreateUpdateWorkExecutorDto input)
	{
		await CheckUpdatePolicyAsync();

		var entity = await GetEntityByIdAsync(id);
		// This calls the base two-argument mapping overload, so the single-task and already-joined
		// checks in the override do not run on update.
		await MapToEntityAsync(input, entity);

		await Repository.UpdateAsync(entity, autoSave: true);
		return await MapToGetOutputDtoAsync(entity);
	}


	public override async Task DeleteAsync(Guid id)
	{
		await base.DeleteAsync(id);
	}

	public override async Task<WorkExecutorDto> GetAsync(Guid id)
	{
		return await base.GetAsync(id);
	}

	protected override async Task<IQueryable<WorkExecutor>> CreateFilteredQueryAsync(GetWorkExecutorDto input)
	{
		var queryable = (await base.CreateFilteredQueryAsync(input));
		// Each filter applies only when its input is set. BeginTime and EndTime both bound the
		// record's BeginTime, forming an inclusive range: with BeginTime on day 1 and EndTime on
		// day 5, rows that start on day 1 through day 5 are kept.
		var query = queryable.WhereIf(input.WorkTaskId.HasValue, x => x.WorkTaskId == input.WorkTaskId)	/*根据WorkTaskId查询*/
							 .WhereIf(input.ExecutorId.HasValue, x => x.ExecutorId == input.ExecutorId)	/*根据ExecutorId查询*/
							 .WhereIf(input.WorkTaskResultId.HasValue, x => x.WorkTaskResultId == input.WorkTaskResultId)	/*根据WorkTaskResultId查询*/
							 .WhereIf(input.FinishType.HasValue, x => x.FinishType == input.FinishType)	/*根据FinishType查询*/
							 .WhereIf(input.BeginTime.HasValue, x => x.BeginTime >= input.BeginTime) /*根据BeginTime范围查询*/
							.WhereIf(input.EndTime.HasValue, x => x.BeginTime <= input.EndTime)
							.WhereIf(!input.KeyWords.IsNullOrWhiteSpace(), x => x.ExecutorName.Contains(input.KeyWords));
		return query;
	}

}
