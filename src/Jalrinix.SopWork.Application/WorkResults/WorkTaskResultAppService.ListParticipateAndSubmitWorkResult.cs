/*
 * Serves the work-task-result list and count queries and the actions that change a result: joining
 * a grab-single task, adding a team worker, and submitting execution data. Both query paths first
 * widen the department filter with child organization units, then derive executor,
 * candidate-executor, business-id and status filters from the receive and auditor flags. The list
 * path sends these filters to the Dapper repository twice, once for the page and once for the
 * total. The count path sends them to the entity repository. Submission overwrites the work result
 * and its items and records each new file token as an attachment.
 */
using DataPipeline.Application.Contracts.OrgaizationUnits;
using Jalrinix.AbpFlowable.ProcessInstances;
using Jalrinix.AbpFlowable.ProcessInstances.Dtos;
using Jalrinix.AbpExtensions.Users.Extensions;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.Works;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.SettingManagement;
namespace Jalrinix.SopWork.WorkResults
{
    public partial class WorkTaskResultAppService : CrudAppService<WorkTaskResult, WorkTaskResultDto, Guid, GetWorkTaskResultDto, CreateUpdateWorkTaskResultDto, CreateUpdateWorkTaskResultDto>, IWorkTaskResultAppService
    {
        /// <summary>
        /// Builds the department filter by merging the single ExecDepartmentId into
        /// ExecDepartmentIds on the input itself. When IncludeChildOrgs is true it also adds every
        /// child unit returned by the lookup service. For example, ExecDepartmentId A with
        /// ExecDepartmentIds [A, B], where A has children C and D, yields [A, B, C, D]. The final
        /// Distinct removes repeats, so the result stays correct if the same input is passed
        /// through twice.
        /// </summary>
        private async Task<List<Guid>> GetOrgIdsAsync(GetWorkTaskResultDto input)
        {
            if (input.ExecDepartmentId.HasValue)
            {
                input.ExecDepartmentIds.Add(input.ExecDepartmentId.Value);
            }

            var orgIds = input.ExecDepartmentIds.Distinct().ToList();
            if (input.IncludeChildOrgs.GetValueOrDefault())
            {
                foreach (var item in input.ExecDepartmentIds.Distinct().ToList())
                {
                    var children = await _hdOrganizationUnitLookupAppService.GetListAllAsync(item).ConfigureAwait(false);
                    orgIds.AddRange(children.Items.Select(x => x.Id));
                }
            }
            return orgIds.Distinct().ToList();
        }

        /// <summary>
        /// Derives the executor, candidate-executor, business-id and status filters, applying the
        /// rules in order so that later rules win. The statuses list is the input's own Statuses
        /// list, so every Add and Clear here also changes the input.
        /// </summary>
        private async Task<(Guid? executorId, Guid? canExecutorId, List<Guid> ids, List<WorkResultStatus> statuses)> CheckAsync(GetWorkTaskResultDto input)
        {
            List<Guid> ids = null;
            Guid? executorId = input.ExecUserId;
            Guid? canExecutorId = null;
            var statuses = input.Statuses;
            if (input.Status != null)
            {
                statuses.Add(input.Status.Value);
            }
            if (!string.IsNullOrWhiteSpace(input.FlowableBusinessType))
            {
                // An auditor query drops any requested statuses. It keeps only the business ids
                // awaiting this user's audit in the named process type, together with the Auditing
                // status.
                if (input.Auditor != null)
                {
                    statuses.Clear();
                    ids = await _processInstanceAppService.GetAuditingBusinessIdListAsync(new GetAuditingProcessInstanceListDto()
                    {
                        BusinessType = input.FlowableBusinessType,
                        UserId = input.Auditor.Value,
                    }).ConfigureAwait(false);
                    statuses.Add(WorkResultStatus.Auditing);
                }
            }

            // A receive query discards the auditor result. It limits the query to the current user
            // as executor, with statuses WaitIssue and Transpond. ExecUserId is replaced.
            if (input.IsReceive == true)
            {
                statuses.Clear();
                ids = null;
                executorId = CurrentUser.Id;
                statuses.Add(WorkResultStatus.WaitIssue);
                statuses.Add(WorkResultStatus.Transpond);
            }

            // A false value selects the same statuses, but puts the current user in the
            // candidate-executor slot. ExecUserId stays as the executor filter.
            if (input.IsReceive == false)
            {
                statuses.Clear();
                ids = null;
                canExecutorId = CurrentUser.Id;
                statuses.Add(WorkResultStatus.WaitIssue);
                statuses.Add(WorkResultStatus.Transpond);
            }
            // Duplicates can arise when Status repeats an entry already in Statuses.
            statuses = statuses.Distinct().ToList();
            return (executorId, canExecutorId, ids, statuses);
        }

        /// <summary>
        /// Returns one page together with the total. Both repository calls get the same filter
        /// values. The count call omits IncludeDetails, sorting and paging, so the total describes
        /// every matching row, not just the page.
        /// </summary>
        public override async Task<PagedResultDto<WorkTaskResultDto>> GetListAsync(GetWorkTaskResultDto input)
        {


            var orgIds = await GetOrgIdsAsync(input).ConfigureAwait(false);

            var (executorId, canExecutorId, ids, statuses) = await CheckAsync(input).ConfigureAwait(false);
            // The Dapper query takes statuses as plain integers, so each enum is cast to its
            // underlying value.
            var statusValues = statuses?.Select(x => (int)x).ToList();
            // The executor goes in as a list. An empty list stands for "no executor filter" when
            // neither ExecUserId nor a receive query set one.
            List<Guid> userIds = new List<Guid>();
            if (executorId.HasValue) { userIds.Add(executorId.Value); }
            //查询数据
            var list = await _workTaskResultDapperRepository.GetListForAuditListAsync(
                input.KeyWords,
                input.BusinessType,
                input.WorkFlowId,
                orgIds,
                userIds,
                canExecutorId,
                input.PlanBeginTime,
                input.PlanEndTime,
                input.BeginTime,
                input.EndTime,
                input.IsAbnormal,
                input.IsMissing,
                input.IsDeferred,
                statusValues,
                ids,
                input.IncludeDetails,
                input.Sorting, input.SkipCount, input.MaxResultCount).ConfigureAwait(false);

            var count = await _workTaskResultDapperRepository.GetCountForAuditListAsync(
                input.KeyWords,
                input.BusinessType,
                input.WorkFlowId,
                orgIds,
                userIds,
                canExecutorId,
                input.PlanBeginTime,
                input.PlanEndTime,
                input.BeginTime,
                input.EndTime,
                input.IsAbnormal,
                input.IsMissing,
                input.IsDeferred,
                statusValues,
                ids
                ).ConfigureAwait(false);
            var dtos = await MapToGetListOutputDtosAsync(list).ConfigureAwait(false);
            return new PagedResultDto<WorkTaskResultDto>(count, dtos);
        }

        /// <summary>
        /// Counts with the entity repository instead of the Dapper one, so it also applies filters
        /// the list path ignores: task result name, object instance, work task, instance identity,
        /// finish type and down time range. Its total may therefore differ from GetListAsync for
        /// the same input.
        /// </summary>
        public async Task<int> GetListCountAsync(GetWorkTaskResultDto input)
        {
            var orgIds = await GetOrgIdsAsync(input).ConfigureAwait(false);
            var (executorId, canExecutorId, ids, statuses) = await CheckAsync(input).ConfigureAwait(false);
            return await _workTaskResultRepository.GetCountAsync(
                 input.KeyWords,
                 input.BusinessType,
                 input.TaskResultName,
                 input.ObjectInstanceId,
                 input.WorkFlowId,
                 input.WorkTaskId,
                 input.WorkInstanceIdentity,
                 input.FinishType,
                 input.PlanBeginTime,
                 input.PlanEndTime,
                 input.BeginTime,
                 input.EndTime,
                 input.DownBeginTime,
                 input.DownEndTime,
                 statuses,
                 orgIds,
                 ids,
                 executorId,
                 canExecutorId,
                 null,
                 input.IsAbnormal,
                 input.IsMissing,
                 input.IsDeferred,
                 true).ConfigureAwait(false);
        }


        /// <summary>
        /// 参与
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task ParticipateAsync(ParticipateInput input)
        {
            // Only results whose status is at or below WaitExecute in enum order can be joined.
            // GetAsync throws if the id does not exist.
            WorkTaskResult workTaskResult = await _workTaskResultRepository.GetAsync(input.WorkTaskResultId).ConfigureAwait(false);
            if (workTaskResult.Status > WorkResultStatus.WaitExecute)
            {
                throw new UserFriendlyException("该任务当前无法参与！");
            }

            if (workTaskResult.TaskType == Works.WorkTaskType.GrabSingle)
            {
                // Joining is idempotent: if the executor is already recorded, nothing is inserted.
                // The new executor copies the task's FinishType.
                var currentWorkExecutor = workTaskResult.Executors.FirstOrDefault(x => x.ExecutorId == input.ExecutorId);
                if (currentWorkExecutor == null)
                {
                    currentWorkExecutor = new WorkExecutor(GuidGenerator.Create())
                    {
                        WorkTaskId = workTaskResult.WorkTaskId,
                        WorkTaskResultId = workTaskResult.Id,
                        ExecutorId = input.ExecutorId,
                        ExecutorName = input.ExecutorName,
                        FinishType = workTaskResult.FinishType,
                    };
                    await _workExecutorRepository.InsertAsync(currentWorkExecutor).ConfigureAwait(false);
                }
            }
            else
            {
                // Every task type other than GrabSingle is rejected here.
                throw new UserFriendlyException("该任务为单人抢单任务，无法参与！");
            }

        }

        /// <summary>
        /// 协同
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task CooperateAsync(CooperateInput input)
        {
            // Uses the same status cutoff as participation. When an executor is named, that
            // executor must already be attached to the task result.
            WorkTaskResult workTaskResult = await _workTaskResultRepository.GetAsync(input.WorkTaskResultId).ConfigureAwait(false);
            if (workTaskResult.Status > WorkResultStatus.WaitExecute)
            {
                throw new UserFriendlyException("该任务已经开始，无法协同！");
            }
            if (input.ExecutorId.HasValue && !workTaskResult.Executors.Any(x => x.ExecutorId == input.ExecutorId))
            {
                throw new UserFriendlyException("执行人不存在，无法协助");
            }

            // Team workers are unique per (ExecutorId, TeamWorkerId) pair. With no ExecutorId, a
            // match needs a team worker whose ExecutorId is also null. The insert saves at once.
            var currentTeamWorker = workTaskResult.TeamWorkers.FirstOrDefault(x => x.ExecutorId == input.ExecutorId && x.TeamWorkerId == input.TeamWorkerId);
            if (currentTeamWorker == null)
            {
                currentTeamWorker = new WorkTeamWorker(GuidGenerator.Create(), CurrentTenant.Id, workTaskResult.WorkTaskId, workTaskResult.Id, input.TeamWorkerId, input.TeamWorkerName, input.ExecutorId, input.ExecutorName);
                await _workTeamWorkerRepository.InsertAsync(currentTeamWorker, true).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 提交实施
        /// </summary>
        /// <param name="submitWorkResult">实施数据</param>
        /// <exception cref="UserFriendlyException"></exception>
        public async Task SubmitWorkResultAsync(SubmitWorkResultDto submitWorkResult)
        {
            // FindAsync returns null for an unknown id, which is turned into a user-facing error.
            // Changes are written with UpdateAsync only after SubmitAsync has run on the loaded
            // entity.
            var workResult = await _workResultRepository.FindAsync(submitWorkResult.Id).ConfigureAwait(false) ?? throw new UserFriendlyException("提交对象不存在！");


            await SubmitAsync(workResult, submitWorkResult).ConfigureAwait(false);

            await _workResultRepository.UpdateAsync(workResult, true).ConfigureAwait(false);
        }


        /// <summary>
        /// 提交实施数据
        /// </summary>
        /// <param name="workResult"></param>
        /// <param name="submitWorkResult"></param>
        /// <returns></returns>
        private async Task SubmitWorkResultAsync(WorkResult workResult, SubmitWorkResultDto submitWorkResult)
        {
            // Every scalar field is overwritten with the submitted value, including nulls, so a
            // partial submission clears the fields it omits.
            workResult.UnlockKey = submitWorkResult.UnlockKey;
            workResult.UnlockTime = submitWorkResult.UnlockTime;
            workResult.ExecutorId = submitWorkResult.ExecutorId;
            workResult.ExecutorName = submitWorkResult.ExecutorName;

            // The result status changes only when an id is supplied. Its display value comes from
            // the base-data lookup and is null if that lookup finds nothing.
            if (submitWorkResult.ResultStatusId.HasValue) workResult.SetResultStatus(submitWorkResult.ResultStatusId, (await FindBaseDataAsync(submitWorkResult.ResultStatusId.Value).ConfigureAwait(false))?.Value);

            workResult.StartTime = submitWorkResult.StartTime;
            workResult.FinishTime = submitWorkResult.FinishTime;
            workResult.IsCompleted = submitWorkResult.IsCompleted;
            workResult.Remark = submitWorkResult.Remark;
            // FileTokens is a comma-separated list; "a,b" gives two tokens.
            var fileTokens = submitWorkResult.FileTokens == null ? new List<string>() : submitWorkResult.FileTokens.Split(",").ToList();
            foreach (var fileToken in fileTokens)
            {
                // A token is skipped when any attachment of this work result already has it.
                // Item-level attachments also carry the work result id, so they count too.
                if (!await _workTaskResultAttachmentRepository.AnyAsync(x => x.WorkResultId == workResult.Id && x.FileToken == fileToken).ConfigureAwait(false))
                {
                    var workTaskResultAttachment = new WorkTaskResultAttachment(GuidGenerator.Create(), workResult.WorkTaskResultId, workResult.Id, null, CurrentUser.Id, CurrentUser.GetFullName(), fileToken, CurrentTenant.Id);
                    await _workTaskResultAttachmentRepository.InsertAsync(workTaskResultAttachment, true).ConfigureAwait(false);
                }
            }
            // Only the submitted items change; others keep their values. An ItemId with no
            // matching item aborts with an error. Attachments inserted before that point were
            // saved immediately, one by one.
            foreach (var submitWorkResultItem in submitWorkResult.Items)
            {
                var workResultItem = workResult.Items.FirstOrDefault(s => s.ItemId == submitWorkResultItem.ItemId) ?? throw new UserFriendlyException($"巡检项[{submitWorkResultItem.ItemId}]不存在！");

                workResultItem.ExecTime = submitWorkResultItem.ExecTime;
                workResultItem.Result = submitWorkResultItem.Result;
                workResultItem.ResultDisplay = submitWorkResultItem.ResultDisplay;
                workResultItem.Level = submitWorkResultItem.Level;
                workResultItem.NoteContent = submitWorkResultItem.NoteContent;
                workResultItem.NoteFiles = submitWorkResultItem.NoteFiles;
                workResultItem.NoteReminders = submitWorkResultItem.NoteReminders;
                workResultItem.Remark = submitWorkResultItem.Remark;

                var noteFiles = submitWorkResultItem.NoteFiles == null ? new List<string>() : submitWorkResultItem.NoteFiles.Split(",").ToList();
                foreach (var noteFile in noteFiles)
                {
                    // Item attachments are deduplicated per item, so the same token may appear
                    // under different items.
                    if (!await _workTaskResultAttachmentRepository.AnyAsync(x => x.WorkResultItemId == workResultItem.Id && x.FileToken == noteFile).ConfigureAwait(false))
                    {
                        var workTaskResultAttachment = new WorkTaskResultAttachment(GuidGenerator.Create(), workResult.WorkTaskResultId, workResult.Id, workResultItem.Id, CurrentUser.Id, CurrentUser.GetFullName(), noteFile, CurrentTenant.Id);
                        await _workTaskResultAttachmentRepository.InsertAsync(workTaskResultAttachment, true).ConfigureAwait(false);
                    }
                }
            }
            // A completed result with no start time takes the earliest item ExecTime. For items at
            // 09:00, 08:30 and one with no time, StartTime becomes 08:30. If no item has a time,
            // Min returns null and StartTime stays null.
            if (workResult.StartTime == null && workResult.IsCompleted)
            {
                workResult.StartTime = workResult.Items.Where(x => x.ExecTime.HasValue).Min(x => x.ExecTime);
            }
        }

        /// <summary>
        /// 检查巡检执行结果是否完成
        /// </summary>
        /// <param name="workTaskResult"></param>
        /// <returns></returns>
        private async Task<bool> CheckWorkTaskResultIsComplete(WorkTaskResult workTaskResult)
        {
            // 判断所有执行人是否执行了任务
            var executorAllOver = workTaskResult.Executors.All(x => x.EndTime != null);

            //判读所有巡检结果中的状态是否为已完成
            var workAllOver = workTaskResult.Works.All(x => x.IsCompleted);

            //判断是否需要都需要执行人执行
            if ((await SettingManager.GetOrNullForCurrentTenantAsync("SopWork.WorkTaskResultSetting.IsNeedExecutorAllOver", true).ConfigureAwait(false))?.ToLower() == "true")
            {
                // The tenant setting, compared case-insensitively to "true", makes completion also
                // require every executor to have an EndTime. All returns true on an empty
                // collection, so a result with no executors or no works passes that part of the
                // check.
                return workAllOver && executorAllOver;

            }
            else
            {
                // A missing setting or any value other than "true" lands here, and only the works'
                // IsCompleted flags decide.
                return workAllOver;

            }
        }


        /// <summary>
        /// 取当年编号前缀及已有数量
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private async Task<(string code, int count)> GetWorkMaxCode(string title = "PM05")
        {
            // 计算工单号
            string code = $"{title}-{DateTime.Now:yyyy}";
            // Counts existing work codes that begin with the prefix, which is the title, a dash
            // and the current local four-digit year. The count restarts once the year changes.
            var count = await _workResultRepository.CountAsync(s => s.WorkCode.StartsWith(code)).ConfigureAwait(false);
            // Returns the prefix together with how many codes already use it.
            return (code, count);
        }
    }
}
