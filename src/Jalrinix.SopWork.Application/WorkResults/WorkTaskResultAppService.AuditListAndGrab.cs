/*
 * Holds the audit list, executor lookup and task claiming for work task results.
 * GetListForAuditAsync resolves department ids and filter values through GetOrgIdsAsync and
 * CheckAsync, then sends the same filters to the Dapper repository twice: once for one sorted page
 * and once for the total count. GrabAsync loads a result and rejects it once its status reaches
 * Executing. It then clears completion state on the result and its executors, team workers and
 * works, and assigns the claimant by task type. Every change is saved in one UpdateAsync call at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.SopWork.WorkTasks;
using Jalrinix.SopWork.WorkTasks.Dtos;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.Works;


namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 巡检任务结果
/// </summary>
public partial class WorkTaskResultAppService : CrudAppService<WorkTaskResult, WorkTaskResultDto, Guid, GetWorkTaskResultDto, CreateUpdateWorkTaskResultDto, CreateUpdateWorkTaskResultDto>, IWorkTaskResultAppService
{
    public async Task<PagedResultDto<WorkTaskResultDto>> GetListForAuditAsync(GetWorkTaskResultDto input)
    {
        var deptIds = await GetOrgIdsAsync(input);

        // The tuple supplies the single executor filter, a second executor id, group ids and a
        // status list. Any of these may be null and is passed on as is.
        var (executorId, canExecutorId, groupIds, statusList) = await CheckAsync(input);

        // 获取状态数组
        var status = statusList?.Select(x => (int)x).ToList();

        // 执行人ID
        var userIdList = new List<Guid>();
        // With no executor id the list stays empty rather than null.
        if (executorId != null)
        {
            userIdList.Add(executorId.Value);
        }

        var workTaskResults = await _workTaskResultDapperRepository.GetListForAuditListAsync(
            input.KeyWords,
            input.BusinessType,
            input.WorkFlowId,
            deptIds,
            userIdList,
            canExecutorId,
            input.PlanBeginTime,
            input.PlanEndTime,
            input.BeginTime,
            input.EndTime,
            input.IsAbnormal,
            input.IsMissing,
            input.IsDeferred,
            status,
            groupIds,
            input.IncludeDetails,
            input.Sorting,
            input.SkipCount,
            input.MaxResultCount
        );

        // Takes the same filters as the page query but no sorting, skip or max count. The total
        // therefore covers every match, not just the returned page.
        var totalCount = await _workTaskResultDapperRepository.GetCountForAuditListAsync(
            input.KeyWords,
            input.BusinessType,
            input.WorkFlowId,
            deptIds,
            userIdList,
            canExecutorId,
            input.PlanBeginTime,
            input.PlanEndTime,
            input.BeginTime,
            input.EndTime,
            input.IsAbnormal,
            input.IsMissing,
            input.IsDeferred,
            status,
            groupIds
        );

        var list = await MapToGetListOutputDtosAsync(workTaskResults);
        return new PagedResultDto<WorkTaskResultDto>(totalCount, list);
    }


    /// <summary>
    /// 获取执行人
    /// </summary>
    /// <param name="workTaskResultId">巡检任务结果Id</param>
    /// <returns></returns>
    public async Task<List<WorkExecutorDto>> GetExecutorAsync(Guid workTaskResultId)
    {
        // Returns all executor rows linked to the result, or an empty list when none exist.
        var workExecutors = await _workExecutorRepository.GetListAsync(x => x.WorkTaskResultId == workTaskResultId);

        return ObjectMapper.Map<List<WorkExecutor>, List<WorkExecutorDto>>(workExecutors);
    }

    /// <summary>
    /// 抢单
    /// </summary>
    /// <param name="input">抢单传入参数</param>
    /// <returns></returns>
    public async Task GrabAsync(GrabInput input)
    {
        var workTaskResult = await _workTaskResultRepository.GetAsync(input.WorkTaskResultId);
        // Relies on enum order: Executing and every later status block a claim.
        if (workTaskResult.Status >= WorkResultStatus.Executing)
        {
            throw new UserFriendlyException("该任务已经开始，无法领取！");
        }

        // Built before the branch below but only stored if a branch adds it. FinishType is copied
        // from the result.
        var executor = new WorkExecutor(GuidGenerator.Create())
        {
            WorkTaskId = workTaskResult.WorkTaskId,
            WorkTaskResultId = workTaskResult.Id,
            ExecutorId = input.ExecutorId,
            ExecutorName = input.ExecutorName,
            FinishType = workTaskResult.FinishType
        };

        // A claim restarts the task. Completion flags and finish times are cleared on the result,
        // executors, team workers and works, and each work's object counters go back to 0.
        workTaskResult.IsCooperativeCompleted = false;
        workTaskResult.FinishTime = null;
        workTaskResult.IsCompleted = false;
        workTaskResult.Status = WorkResultStatus.Executing;
        foreach (var workExecutor in workTaskResult.Executors)
        {
            workExecutor.IsCooperativeCompleted = false;
            workExecutor.FinishTime = null;
            workExecutor.IsCompleted = null;
        }
        foreach (var worker in workTaskResult.TeamWorkers)
        {
            worker.IsCooperativeCompleted = null;
            worker.FinishTime = null;
            worker.IsCompleted = null;
        }
        foreach (var workResult in workTaskResult.Works)
        {
            workResult.ObjectResultCount = 0;
            workResult.ObjectCompletedCount = 0;
            workResult.ObjectAbnormalCount = 0;
            workResult.FinishTime = null;
            workResult.IsCompleted = false;
            workResult.Status = WorkResultStatus.Executing;
        }

        // 班制派发
        if (workTaskResult.TaskType == WorkTaskType.Group)
        {
            // The same person claiming twice does not get a second executor row.
            if (!workTaskResult.Executors.Any(x => x.ExecutorId == input.ExecutorId))
            {
                workTaskResult.Executors.Add(executor);
            }

            // Only works with no executor (null or Guid.Empty) or already held by the claimant are
            // assigned. Example: of three works, if one belongs to another user, the claimant
            // takes the other two.
            foreach (var item in workTaskResult.Works.Where(x => x.ExecutorId == null || x.ExecutorId == Guid.Empty || x.ExecutorId == input.ExecutorId))
            {
                if (item.ExecutorId != null && item.ExecutorId != Guid.Empty && item.ExecutorId != input.ExecutorId)
                    throw new UserFriendlyException("该任务已被认领，请刷新后重试！");

                item.ExecutorId = input.ExecutorId;
                item.ExecutorName = input.ExecutorName;
                item.StartTime = DateTime.Now;
            }
        }
        else
        {
            // Outside group dispatch, one executor owns the whole task. Any existing executor
            // blocks the claim, and the message names the first one.
            if (workTaskResult.Executors.Any())
                throw new UserFriendlyException($"巡检任务已被[{workTaskResult.Executors.First().ExecutorName}]抢单!");

            workTaskResult.Executors.Add(executor);

            // Every work is reassigned to the claimant, with StartTime set from local time.
            foreach (var item in workTaskResult.Works)
            {
                item.ExecutorId = input.ExecutorId;
                item.ExecutorName = input.ExecutorName;
                item.StartTime = DateTime.Now;
            }
        }

        // autoSave true writes all changes made above in one call.
        await _workTaskResultRepository.UpdateAsync(workTaskResult, autoSave: true);
    }
}
