/*
 * Copies a submitted execution report onto a work result and its inspection items, records newly
 * seen file tokens as attachments, and starts the submission workflow for a task result.
 * SubmitAsync only changes the WorkResult passed in; the one thing it writes itself is the
 * attachment rows. CreateWorkResultAsync loads a task result, requires status New and a configured
 * workflow key, then hands it to WorkTaskResultWorkFlowHelper.
 */
using Jalrinix.AbpExtensions.Users.Extensions;
using Jalrinix.Basals;
using Jalrinix.SopWork.WorkFlows;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.WorkTasks;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults
{
    public partial class WorkTaskResultAppService : CrudAppService<WorkTaskResult, WorkTaskResultDto, Guid, GetWorkTaskResultDto, CreateUpdateWorkTaskResultDto, CreateUpdateWorkTaskResultDto>, IWorkTaskResultAppService
    {
        /// <summary>
        /// Fields are overwritten from the DTO, including with null values, except the result
        /// status, which changes only when a status id is supplied.
        /// </summary>
        public async Task SubmitAsync(WorkResult workResult, SubmitWorkResultDto submitWorkResult)
        {
            //提交执行情况
            workResult.UnlockKey = submitWorkResult.UnlockKey;
            workResult.UnlockTime = submitWorkResult.UnlockTime;

            workResult.ExecutorId = submitWorkResult.ExecutorId;
            workResult.ExecutorName = submitWorkResult.ExecutorName;

            if (submitWorkResult.ResultStatusId != null)
            {
                // A status id with no matching base data still sets the id, with a null status
                // value.
                var workStatus = await FindBaseDataAsync(submitWorkResult.ResultStatusId.Value);
                workResult.SetResultStatus(submitWorkResult.ResultStatusId, workStatus?.Value);
            }

            workResult.StartTime = submitWorkResult.StartTime;
            workResult.FinishTime = submitWorkResult.FinishTime;
            workResult.IsCompleted = submitWorkResult.IsCompleted;
            workResult.Remark = submitWorkResult.Remark;          

            // FileTokens is a comma-separated string, e.g. "a1,b2" gives tokens "a1" and "b2";
            // null gives no tokens.
            var fileTokenList = submitWorkResult.FileTokens == null ? new List<string>() : submitWorkResult.FileTokens.Split(",").ToList();
            // The duplicate check matches any attachment of this work result, including item-level
            // ones, so a token already attached to an item is not added again at work level.
            foreach (var fileToken in fileTokenList)
            {
                //存在不再保存
                if (await _workTaskResultAttachmentRepository.AnyAsync(x=>x.WorkResultId==workResult.Id && x.FileToken == fileToken)) continue;
                //保存
                var workTaskResultAttachment = new WorkTaskResultAttachment(GuidGenerator.Create(), workResult.WorkTaskResultId, workResult.Id, null, CurrentUser.Id, CurrentUser.GetFullName(), fileToken, CurrentTenant.Id);
                // Saving at once lets the AnyAsync check in later iterations see this row, so a
                // token repeated in the same list is stored once.
                await _workTaskResultAttachmentRepository.InsertAsync(workTaskResultAttachment, true);
            }

            foreach (var submitWorkResultItem in submitWorkResult.Items)
            {
                // An unknown ItemId throws, and items after it are not processed.
                var workResultItem = workResult.Items.FirstOrDefault(s => s.ItemId == submitWorkResultItem.ItemId) ?? throw new UserFriendlyException($"巡检项[{submitWorkResultItem.ItemId}]不存在！", logLevel: LogLevel.Warning);
                workResultItem.ExecTime = submitWorkResultItem.ExecTime;
                workResultItem.Result = submitWorkResultItem.Result;//执行结果
                workResultItem.ResultDisplay = submitWorkResultItem.ResultDisplay;//执行结果
                workResultItem.Level = submitWorkResultItem.Level;//等级
                workResultItem.NoteContent = submitWorkResultItem.NoteContent;//附加内容
                workResultItem.NoteFiles = submitWorkResultItem.NoteFiles;
                workResultItem.NoteReminders = submitWorkResultItem.NoteReminders;
                workResultItem.Remark = submitWorkResultItem.Remark;//备注

                // Item note files are compared only against attachments of this item, so the same
                // token may also exist on the work result or on other items.
                var noteFileList = submitWorkResultItem.NoteFiles == null ? new List<string>() : submitWorkResultItem.NoteFiles.Split(",").ToList();
                foreach (var noteFile in noteFileList)
                {
                    //存在不再保存
                    if (await _workTaskResultAttachmentRepository.AnyAsync(x => x.WorkResultItemId == workResultItem.Id && x.FileToken == noteFile)) continue;
                    //保存
                    var workTaskResultAttachment = new WorkTaskResultAttachment(GuidGenerator.Create(), workResult.WorkTaskResultId, workResult.Id, workResultItem.Id, CurrentUser.Id, CurrentUser.GetFullName(), noteFile, CurrentTenant.Id);
                    await _workTaskResultAttachmentRepository.InsertAsync(workTaskResultAttachment, true);
                }
            }

            // A completed result without a start time takes the earliest item execution time, e.g.
            // items run at 09:10 and 08:55 give 08:55; if no item has one, Min over nullable
            // values returns null.
            if (workResult.StartTime == null && workResult.IsCompleted)
            {
                workResult.StartTime = workResult.Items.Where(x => x.ExecTime != null).Min(x => x.ExecTime);
            }
        }

        /// <summary>
        /// 创建并启动工作流程
        /// </summary>
        public async Task CreateWorkResultAsync(Guid id)
        {
            // Details are not loaded, because only Status and WorkflowKey are checked here.
            var taskResult = await Repository.GetAsync(id, false);
            // Only a task result still in New can be submitted, so a second submission is
            // rejected.
            if (taskResult.Status != WorkResultStatus.New) throw new UserFriendlyException("当前状态无法提交!");

            //流程未配置时不支持提交
            #region 流程未配置时不支持提交
            if (taskResult.WorkflowKey.IsNullOrEmpty())
            {
                throw new UserFriendlyException("提交流程未配置!");
            }
            #endregion 

            await WorkTaskResultWorkFlowHelper.CreateWorkResultFlow(taskResult);
        }
    }
}
