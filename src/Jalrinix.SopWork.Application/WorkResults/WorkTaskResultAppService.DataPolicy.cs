/*
 * Builds the filter for the current user's own work results: the executor, the auditor, an
 * optional list of business ids and the statuses to match. It starts from the requested executor
 * and statuses, then applies the pending-review branch and the receive branches in order, so later
 * branches overwrite what earlier ones set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Jalrinix.SopWork.WorkTasks;
using Jalrinix.SopWork.WorkResults.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Auditing;
using Volo.Abp.Data;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using AutoMapper.Internal.Mappers;
using Volo.Abp.Caching;
using Microsoft.Extensions.Caching.Distributed;
using Jalrinix.AbpFlowable.ProcessInstances;
using Jalrinix.AbpFlowable.ProcessInstances.Dtos;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 任务结果业务类
/// </summary>
public partial class WorkTaskResultAppService : CrudAppService<WorkTaskResult, WorkTaskResultDto, Guid, GetWorkTaskResultDto, CreateUpdateWorkTaskResultDto, CreateUpdateWorkTaskResultDto>, IWorkTaskResultAppService
{
    /// <summary>
    /// 获取当前用户，我执行、我参与、我审核的结果数据权限
    /// </summary>
    /// <returns></returns>
    private async Task<(Guid? executorId, Guid? auditor, List<Guid> ids, List<WorkResultStatus> statuses)> GetMeWorkDataPolicyAsync(GetWorkTaskResultDto input)
    {
        List<Guid>? ids = null;
        Guid? executorId = input.ExecUserId;
        Guid? auditor = null;
        var statuses = input.Statuses;
        if (input.Status != null) statuses.Add(input.Status.Value);
        // Applies only when both a business type and an auditor are given; it replaces any
        // requested statuses with WaitReview and takes the ids of that auditor's pending process
        // instances.
        if (!input.FlowableBusinessType.IsNullOrWhiteSpace() && input.Auditor != null)
        {
            statuses.Clear();
            ids = await _processInstanceAppService.GetAuditingBusinessIdListAsync(new GetAuditingProcessInstanceListDto
            {
                BusinessType = input.FlowableBusinessType,
                UserId = input.Auditor.Value,
            }).ConfigureAwait(false);
            // 如果当前用户是审核人，则获取当前业务类型下等待审核的业务id
            //权限控制审核
            statuses.Add(WorkResultStatus.WaitReview);
        }
        // Runs after the review branch, so IsReceive true wins: ids are dropped and the current
        // user becomes the executor.
        if (input.IsReceive != null && input.IsReceive.Value)
        {
            statuses.Clear();
            ids = null;
            executorId = CurrentUser.Id;
            statuses.Add(WorkResultStatus.Executing);
            statuses.Add(WorkResultStatus.WaitSubmit);
        }
        // IsReceive false sets the current user as auditor instead, keeping the executor from the
        // input.
        if (input.IsReceive != null && input.IsReceive.Value == false)
        {
            statuses.Clear();
            ids = null;
            auditor = CurrentUser.Id;
            statuses.Add(WorkResultStatus.Executing);
            statuses.Add(WorkResultStatus.WaitSubmit);
        }
        // Removes repeats, e.g. when Status is already in Statuses.
        statuses = statuses.Distinct().ToList();
        return (executorId, auditor, ids, statuses);
    }
}
