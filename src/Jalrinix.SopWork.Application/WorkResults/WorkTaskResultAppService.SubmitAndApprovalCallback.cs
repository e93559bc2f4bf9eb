/*
 * Submits work task results and handles the approval callback for them. Submit runs under one
 * distributed lock and first finds the caller's result. If there is none, it builds one from a
 * work task (the CanBeCreate path) or from a work task record. It then merges each submitted work
 * item through UpdateWorkResultInput and saves. When business data is present, it starts an
 * approval process, either directly or through WorkTaskRecordProcessService. ApprovalCallback
 * takes a process callback whose BusinessId is a result id and moves a result that is pending
 * approval to rejected or completed, depending on the end event name.
 */
using Jalrinix.SopWork.WorkResults.Dtos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.AbpExtensions.Core;
using Jalrinix.AlertConfig;
using Jalrinix.Basals;
using Jalrinix.SopWork.Domain;
using Jalrinix.SopWork.ProcessApprovalRequest;
using Jalrinix.SopWork.WorkTaskRecords;
using Jalrinix.SopWork.WorkTasks;
using Jalrinix.Utility;
using Jalrinix.Utility.JsonNet;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DistributedLocking;
using Volo.Abp.Json;
using Volo.Abp.ObjectExtending;
using Volo.Abp.ObjectMapping;
using DataPipeline.Application.Contracts.Common.Dtos;
using Jalrinix.AbpFlowable;
using Jalrinix.AbpFlowable.Dtos;
using Jalrinix.SopWork.Domain.Shared.WorkResultExtendProperties;
using Jalrinix.SopWork.WorkTasks.Specifications;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;

namespace Jalrinix.SopWork.WorkResults
{
    public partial class WorkTaskResultAppService : CrudAppService<WorkTaskResult,
        WorkTaskResultDto,
        Guid,
        GetWorkTaskResultDto,
        CreateUpdateWorkTaskResultDto, CreateUpdateWorkTaskResultDto>, IWorkTaskResultAppService
    {
        /// <summary>
        /// Both repositories are resolved through LazyServiceProvider when the property is read,
        /// rather than through the constructor; the partial class's other parts hold the injected
        /// services.
        /// </summary>
        private IWorkTaskRecordRepository _workTaskRecordRepository => LazyServiceProvider.LazyGetRequiredService<IWorkTaskRecordRepository>();
        private WorkTaskRecordProcessService _workTaskRecordProcessService => LazyServiceProvider.LazyGetRequiredService<WorkTaskRecordProcessService>();

        /// <summary>
        /// 提交作业任务结果。
        /// </summary>
        /// <param name="submitWorkTaskResult">提交的任务结果对象</param>
        /// <exception cref="UserFriendlyException">当工单不存在且无法创建时抛出异常</exception>
        public async Task Submit(SubmitWorkTaskResultDto submitWorkTaskResult)
        {
            // The lock name is a constant, so every Submit call, whatever the user or result,
            // contends for the same lock and submissions run one at a time; the call waits up to
            // 30 seconds and yields null if the lock is still held.
            await using var handle = await _distributedLock.TryAcquireAsync("Jalrinix.SopWork:WorkTaskResultAppService", TimeSpan.FromSeconds(30));
            if (handle is null)
            {
                throw new UserFriendlyException("系统繁忙，请稍后重试!");
            }

            // Without BusinessData no extend property is built, and a null HasTaskPostpempent
            // becomes false; only the CanBeCreate branch below attaches this object to a result.
            var workTaskResultExtendProperty = submitWorkTaskResult.BusinessData is null ? null : new WorkTaskResultExtendProperty
            {
                CorrectiveActions = submitWorkTaskResult.BusinessData.CorrectiveActions,
                ExceptionTreatment = submitWorkTaskResult.BusinessData.ExceptionTreatment,
                WorkInstruction = submitWorkTaskResult.BusinessData.WorkInstruction,
                MaintenanceWorkListInfo = submitWorkTaskResult.BusinessData.MaintenanceWorkListInfo,
                IsEquipmentDeployment = submitWorkTaskResult.BusinessData.IsEquipmentDeployment,
                EquipmentDeploymentInfo = submitWorkTaskResult.BusinessData.EquipmentDeploymentInfo,
                ExperimentDemand = submitWorkTaskResult.BusinessData.ExperimentDemand,
                ReagentApply = submitWorkTaskResult.BusinessData.ReagentApply,
                HasTaskPostpempent = submitWorkTaskResult.BusinessData.HasTaskPostpempent ?? false,
                PostponedWorkRemarks = submitWorkTaskResult.BusinessData.PostponedWorkRemarks,
                ResponsibleRecommendations = submitWorkTaskResult.BusinessData.ResponsibleRecommendations,
                UsedRespotatories = submitWorkTaskResult.BusinessData.UsedRespotatories,
                ImprovementSuggestion = submitWorkTaskResult.BusinessData.ImprovementSuggestion,
                CheckList = submitWorkTaskResult.BusinessData.CheckList,
        };


            // The lookup is scoped to the current user, so another user's result with the same Id
            // counts as not found and falls into the creation paths.
            var result = await _workTaskResultRepository.GetByIdAndUserIdAsync(submitWorkTaskResult.Id,
                CurrentUser.GetId());
            
            if (result is null)
            {
                // A null CanBeCreate is treated the same as false and leads to the work task
                // record path further down.
                if (submitWorkTaskResult.CanBeCreate is not null && submitWorkTaskResult.CanBeCreate.Value)
                {
                    //无工单记录，先创建再提交
                    var workTask =
                        await _workTaskRepository.FirstOrDefaultAsync(new WorkTaskByIdSpecification(submitWorkTaskResult
                            .TaskRecordId));
                    if (workTask is null)
                    {
                        throw new UserFriendlyException("工单记录不存在，无法创建!");
                    }

                    // A missing ActualCompleteTime becomes default(DateTime) rather than null.
                    var newWorkTaskResult = new WorkTaskResult(submitWorkTaskResult.TaskRecordId,
                            workTask.ActualStartTime,
                            workTask.ActualCompleteTime ?? default,
                            workTask.RootTaskType,
                            workTask.RootPointId,
                            CurrentUser.UserName,
                            workTask.AssignedPersonName,
                            CurrentTenant.Id,
                            CurrentUser.GetId())
                        { ExtendProperty = workTaskResultExtendProperty };

                    if (submitWorkTaskResult.SubmitWorkResults is not null )
                    {
                        foreach (var submitWorkResult in submitWorkTaskResult.SubmitWorkResults)
                        {
                            UpdateWorkResultInput(submitWorkResult, newWorkTaskResult);
                        }
                    }
                    // The result is saved before the process is created because its Id is used
                    // below as the business Id, business key and title source.
                    await _workTaskResultRepository.InsertAsync(newWorkTaskResult, autoSave: true);
                    if (submitWorkTaskResult.BusinessData is not null)
                    {
                        List<Guid> approvalNodeUserId = new List<Guid>();
                        {
                            List<string> userIds = new List<string>();
                            foreach (var userId in approvalNodeUserId)
                            {
                                userIds.Add(userId.ToString());
                            }

                            // TryAdd keeps any candidate list the caller already put in Variables;
                            // the ids are joined with "|", and the next lines convert that form to
                            // commas.
                            submitWorkTaskResult.BusinessData.Variables.TryAdd("flow_nextNodeCandidateUserIds",
                                userIds.JoinAsString("|"));
                            submitWorkTaskResult.BusinessData.Variables.Add("initiatorUser", CurrentUser.GetId().ToString());
                            var param = await ProcessHelper.GetProcessParam(submitWorkTaskResult.BusinessData.Variables);
                            // The process parameter carries candidates comma-separated, so "a|b"
                            // in Variables becomes "a,b"; if the key is absent the value is null.
                            param.ApprovalNodeUserId = submitWorkTaskResult.BusinessData.Variables.ContainsKey("flow_nextNodeCandidateUserIds")?submitWorkTaskResult.BusinessData.Variables["flow_nextNodeCandidateUserIds"].Replace("|",","):null;
                            // The title combines the assigned person's name with the actual start
                            // date formatted as yyyyMMdd; the same Variables dictionary, now
                            // holding the candidate and initiator entries, is passed through.
                            var business = new BusinessDTO
                            {
                                Id = newWorkTaskResult.Id.ToString(),
                                Title = $"{newWorkTaskResult.AssignedPersonName}-{newWorkTaskResult.ActualStartTime.ToString("yyyyMMdd")}-单据审批",
                                DataType = "真实",
                                BusinessKey = newWorkTaskResult.Id.ToString(),
                                WorkFlowGroupName = Consts.WorkFlowGroupName,
                                WorkFlowDefinitionType = WorkFlowDefinitionType.TaskResult,
                                Data = JSONHelper.ToJSON(param),
                                ApplicationName = Consts.ApplicationName,
                                ApiName = null,
                                ProcessInstanceId = null,
                                Variables = submitWorkTaskResult.BusinessData.Variables
                            };
                            var processResult = await _processInstanceAppService.CreateProcessAsync(business);
                            // Any non-zero Code counts as failure: the response is logged as JSON
                            // and its Message is shown to the user.
                            if (processResult.Code != 0)
                            {
                                Logger.LogInformation("巡检任务结果创建审批单失败：" + JSONHelper.ToJSON(processResult));
                                throw new UserFriendlyException(processResult.Message);
                            }

                            // Submit on the entity receives the process instance id and group name
                            // returned by the process service, so a later callback can be tied
                            // back to this result; an empty candidate list is passed as null.
                            newWorkTaskResult.Submit(processResult.Data.ProcessInstanceId,
                                processResult.Data.WorkFlowGroupName, CurrentUser.GetId(), submitWorkTaskResult.BusinessData,
                                userIds.Count > 0 ? userIds : null);
                            await _workTaskResultRepository.UpdateAsync(newWorkTaskResult, autoSave: true);
                        }
                    }

                    // Returning here skips the shared merge-and-process steps below, which this
                    // branch has already done in its own form.
                    return;
                }

                // This path reads from the work task record repository instead of the work task
                // specification used above, and the result it inserts gets no ExtendProperty.
                var workTaskRecord = await _workTaskRecordRepository.FindAsync(submitWorkTaskResult.TaskRecordId);
                if (workTaskRecord is null)
                {
                    throw new UserFriendlyException("工单记录不存在!");
                }

                result = await _workTaskResultRepository.InsertAsync(new WorkTaskResult(
                    workTaskRecord.Id,
                    workTaskRecord.ActualStartTime,
                    workTaskRecord.ActualCompleteTime ?? default,
                    workTaskRecord.RootTaskType,
                    workTaskRecord.RootPointId,
                    CurrentUser.UserName,
                    workTaskRecord.AssignedPersonName,
                    CurrentTenant.Id,
                    CurrentUser.GetId()
                ));
            }

            // Both an existing result and one just created from a work task record reach this
            // point, and each submitted work item is merged into it.
            if (submitWorkTaskResult.SubmitWorkResults is not null)
            {
                foreach (var submitWorkResult in submitWorkTaskResult.SubmitWorkResults)
                {
                    UpdateWorkResultInput(submitWorkResult, result);
                }
            }

           await _workTaskResultRepository.UpdateAsync(result, autoSave: true);
            // Here the process submission goes through WorkTaskRecordProcessService, passing empty
            // lists for the approval node users and other node users, along with the result's root
            // point.
            if (submitWorkTaskResult.BusinessData is not null)
            {
                List<Guid> approvalNodeUserId = new List<Guid>();
                List<List<Guid>>? otherNodeUserId=
                     new List<List<Guid>>();
                await _workTaskRecordProcessService.SubmitDataToProcessAsync(
                    submitWorkTaskResult.BusinessData, result.Id, Consts.ApplicationName, CurrentUser, approvalNodeUserId,
                    result.RootPointId, otherNodeUserId);
            }
        }

        /// <summary>
        /// 更新工单结果输入项
        /// </summary>
        /// <param name="submitWorkResult">提交的工单结果</param>
        /// <param name="workTaskResult">工单结果对象</param>
        private void UpdateWorkResultInput(SubmitWorkResultDto submitWorkResult, WorkTaskResult workTaskResult)
        {
            // Items are matched by Id against the result's existing works; an unmatched Id is
            // treated as a new work item.
            var wr = workTaskResult.Works?.FirstOrDefault(row => row.Id == submitWorkResult.Id);
            if (wr is null)
            {
                // A new work item is mapped straight from the DTO, and its ValueFile is not turned
                // into an attachment here.
                var newModel = ObjectMapper.Map<SubmitWorkResultDto,
                    WorkResult>(submitWorkResult);
                workTaskResult.Works.Add(newModel);
            }
            else
            {
                // For an existing work item the result property is overwritten, even when the
                // submitted value is null.
                wr.WorkResultProperty = submitWorkResult.ResultProperty;
                if (!string.IsNullOrWhiteSpace(submitWorkResult.ValueFile))
                {
                    // ValueFile is a JSON file descriptor; an attachment is only recorded when it
                    // names a BusinessId.
                    var dto = submitWorkResult.ValueFile.ToObject<CommonHdFileInfoDto>();
                    if (!string.IsNullOrWhiteSpace(dto.BusinessId))
                    {
                        // The attachment points to the work item through AttachmentId; Guid.Parse
                        // throws a FormatException if FileUploadId is not a valid Guid.
                        var wrAttach = new WorkResultAttachment
                        {
                            AttachmentId = wr.Id,
                            ReferenceId = dto.BusinessId,
                            FileId = Guid.Parse(dto.FileUploadId),
                            Name = dto.FileName,
                            Ext = dto.FileExt,
                            Size = dto.SizeInKb,
                            HistoryFileId = dto.HistoryFileId,
                            TenantId = CurrentTenant.Id,
                            CreatorId = CurrentUser.GetId()
                        };
                        // Path.GetExtension keeps the leading dot and the comparison is made in
                        // lowercase, so "photo.JPG" gives ".jpg" and takes the submitted
                        // IsImageAlert, while "report.pdf" leaves IsImageAlert unset.
                        var extName = Path.GetExtension(wrAttach.Name);
                        if (!string.IsNullOrWhiteSpace(extName) &&
                            new[] { ".jpg", ".png", ".bmp", ".jpeg" }.Contains(extName.ToLower()))
                        {
                            wrAttach.IsImageAlert = submitWorkResult.IsImageAlert;
                        }

                        // Without business data the attachment is appended with no duplicate
                        // check. With business data it is added only if no attachment already has
                        // the same FileId for the same work item, so a resubmission does not add
                        // that file twice.
                        if (submitWorkResult.BusinessData is null)
                        {
                            workTaskResult.WorkResultAttachments.Add(wrAttach);
                        }
                        else
                        {
                            var attach = workTaskResult.WorkResultAttachments.FirstOrDefault(attachment =>
                                attachment.FileId == wrAttach.FileId &&
                                attachment.AttachmentId == wrAttach.AttachmentId);
                            if (attach is null)
                            {
                                workTaskResult.WorkResultAttachments.Add(wrAttach);
                            }
                        }
                    }
                }

                // BusinessData is assigned last, after the duplicate check above has read the
                // submitted value.
                wr.BusinessData = submitWorkResult.BusinessData;
            }
        }

        /// <summary>
        /// 处理审批事件回调
        /// </summary>
        /// <param name="input">回调处理的输入参数</param>
        /// <returns>异步任务</returns>
        public async Task ApprovalCallback(ProcessCallbackRequestDto input)
        {
            // Each early exit only logs and returns normally, so the caller gets no error for a
            // bad or stale callback.
            if (input.BusinessId is null)
            {
                Logger.LogInformation("巡检任务结果审批流程回调错误:BusinessId为空!");
                return;
            }

            // A BusinessId that is not a valid Guid makes Guid.Parse throw instead of taking the
            // logged not-found exit.
            var wtr = await _workTaskResultRepository.FindAsync(Guid.Parse(input.BusinessId));
            if (wtr is null)
            {
                Logger.LogInformation("巡检任务结果审批流程回调错误:申请单({id})不存在!", input.BusinessId);
                return;
            }

            // Only results pending approval are changed, so a second callback for a result that is
            // already completed or rejected is logged and ignored.
            if (wtr.Status != WorkResultStatus.PendingApproval)
            {
                Logger.LogInformation(
                    "巡检任务结果审批流程回调错误:回调函数仅应处理待审批状态的申请单,当前单据状态[{status}]！", wtr.Status);
                return;
            }

            // The end event counts as a rejection when its name contains either of the two
            // rejection words; Reject is called with true.
            if (!input.EndEventName.IsNullOrWhiteSpace() && (input.EndEventName.Contains("驳回") || input.EndEventName.Contains("拒绝")))
            {
                wtr.Reject(true);
                await _workTaskResultRepository.UpdateAsync(wtr, autoSave: true);
                return;
            }

            // Any other end event, including a null or blank EndEventName, completes the result.
            wtr.Complete();
            await _workTaskResultRepository.UpdateAsync(wtr, autoSave: true);
        }}
}
