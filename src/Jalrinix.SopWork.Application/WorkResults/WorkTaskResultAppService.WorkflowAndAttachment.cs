/*
 * Submits a draft work task result into an approval workflow, deletes single attachments by id,
 * and handles a deprecated workflow callback that settles a waiting result. Submission needs Draft
 * status and a configured workflow key. The callback only acts on results in Wait status, where it
 * calls Reject or Complete and saves.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.AbpFlowable.Dtos;
using Jalrinix.SopWork.WorkResults.Dtos;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace Jalrinix.SopWork.WorkResults
{
    public partial class WorkTaskResultAppService : CrudAppService<WorkTaskResult, WorkTaskResultDto, Guid,
            GetWorkTaskResultDto, CreateUpdateWorkTaskResultDto, CreateUpdateWorkTaskResultDto>,
        IWorkTaskResultAppService
    {
        public async Task SubmitWorkResultFlowable(Guid id)
        {
            // GetAsync throws when the id is unknown, unlike the FindAsync lookup in the callback.
            var workTaskResult = await Repository.GetAsync(id, false).ConfigureAwait(false);
            if (workTaskResult.Status != WorkResultStatus.Draft)
                throw new UserFriendlyException("当前状态无法提交!");
            if (string.IsNullOrEmpty(workTaskResult.WorkflowKey))
                throw new UserFriendlyException("提交流程未配置!");

            // Starting the flow is left to the helper; no status change or save happens in this
            // method.
            await WorkTaskResultWorkFlowHelper.CreateWorkResultFlow(workTaskResult).ConfigureAwait(false);
        }

        /// <summary>
        /// 删除巡检附件
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        public async Task DeleteAttachmentAsync(Guid attachmentId)
        {
            await _workTaskResultAttachmentRepository.DeleteAsync(attachmentId).ConfigureAwait(false);
        }


        /// <summary>
        /// 工作任务结果审批流程回调
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Obsolete("改为工作流事件回调")]
        public async Task WorkflowCallback(ProcessCallbackRequestDto input)
        {
            // Invalid callbacks are logged and dropped rather than thrown, so the caller sees
            // success.
            if (input.BusinessId == null)
            {
                Logger.LogInformation("巡检任务结果审批流程回调错误:BusinessId为空!");
                return;
            }

            // Guid.Parse throws for a BusinessId that is not a GUID; only the null case is logged.
            var workTaskResult = await _workTaskResultRepository.FindAsync(Guid.Parse(input.BusinessId))
                .ConfigureAwait(false);
            if (workTaskResult == null)
            {
                Logger.LogInformation("巡检任务结果审批流程回调错误:申请单({id})不存在!", input.BusinessId);
                return;
            }

            // Results already settled or still in Draft are skipped, so a repeated callback
            // changes nothing.
            if (workTaskResult.Status != WorkResultStatus.Wait)
            {
                Logger.LogInformation("巡检任务结果审批流程回调错误:回调函数仅应处理待审批状态的申请单,当前单据状态[{status}]！",
                    workTaskResult.Status);
                return;
            }

            // Only an end event name containing one of the two reject words rejects; a null, blank
            // or any other name completes the result.
            if (!input.EndEventName.IsNullOrWhiteSpace() &&
                (input.EndEventName.Contains("驳回") || input.EndEventName.Contains("拒绝")))
            {
                workTaskResult.Reject();
                // Passing true saves the change immediately.
                await _workTaskResultRepository.UpdateAsync(workTaskResult, true).ConfigureAwait(false);
            }
            else
            {
                workTaskResult.Complete();
                await _workTaskResultRepository.UpdateAsync(workTaskResult, true).ConfigureAwait(false);
            }
        }
    }
}
