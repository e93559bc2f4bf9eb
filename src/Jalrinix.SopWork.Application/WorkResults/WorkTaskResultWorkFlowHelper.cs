/*
 * Starts an approval process for a work task result and, on success, marks the result as submitted
 * and saves it. CreateWorkResultFlow builds minimal variables from the result's workflow key and
 * delegates to StartAsync. StartAsync is also called directly by WorkTaskRecordProcessService with
 * richer variables. StartAsync sets the initiator and derives candidate approvers from the
 * variables. It then sends a business payload to the process instance service and throws a
 * user-facing error when the reply code is non-zero.
 */
using Jalrinix.AbpFlowable.Dtos;
using Jalrinix.AbpFlowable.ProcessInstances;
using Jalrinix.SopWork.Domain.Shared.WorkResultExtendProperties;
using Jalrinix.SopWork.ProcessApprovalRequest;
using Jalrinix.Utility.JsonNet;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Users;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 任务结果审批流程
/// </summary>
public class WorkTaskResultWorkFlowHelper : ITransientDependency
{
    private readonly IProcessInstanceAppService _processInstanceAppService;
    private readonly IWorkTaskResultRepository _workTaskResultRepository;
    private readonly ICurrentUser _currentUser;
    private readonly ILogger<WorkTaskResultWorkFlowHelper> _logger;

    public WorkTaskResultWorkFlowHelper(IProcessInstanceAppService processInstanceAppService, IWorkTaskResultRepository workTaskResultRepository,
        ICurrentUser currentUser, ILogger<WorkTaskResultWorkFlowHelper> logger)
    {
        _processInstanceAppService = processInstanceAppService;
        _workTaskResultRepository = workTaskResultRepository;
        _currentUser = currentUser;
        _logger = logger;
    }

    /// <summary>
    /// 按任务结果配置的流程发起审批
    /// </summary>
    public async Task CreateWorkResultFlow(WorkTaskResult workTaskResult)
    {
        // A null WorkflowKey becomes an empty string, so the variable is always present and never
        // null.
        var variables = new Dictionary<string, string> { ["processDefinitionKey"] = workTaskResult.WorkflowKey ?? string.Empty };
        await StartAsync(workTaskResult, variables, null, _currentUser.GetId(), Consts.ApplicationName);
    }

    /// <summary>
    /// 发起审批流程，任务结果置为待审批
    /// </summary>
    public async Task StartAsync(WorkTaskResult workTaskResult, Dictionary<string, string> variables, WorkTaskResultBusinessData? businessData,
        Guid userId, string applicationName)
    {
        // Mutates the caller's dictionary: any existing initiator entry is overwritten, and the
        // change stays visible to the caller.
        variables[ProcessHelper.InitiatorUserVariable] = userId.ToString();
        // Splits on both '|' and ',', trimming and dropping blanks. For example, " a|b, ,c" gives
        // [a, b, c]. A missing variable gives an empty list. Duplicates are kept.
        var candidateUserIds = variables.GetValueOrDefault(ProcessHelper.NextNodeCandidateUserIdsVariable)?
            .Split(['|', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() ?? new List<string>();
        // Must follow the initiator assignment, because GetProcessParam copies the variables and
        // reads the initiator from them.
        var param = await ProcessHelper.GetProcessParam(variables);
        // Rejoins the candidates with commas whatever separator the variable used.
        param.ApprovalNodeUserId = string.Join(",", candidateUserIds);
        var business = new BusinessDTO
        {
            Id = workTaskResult.Id.ToString(),
            Title = $"{workTaskResult.AssignedPersonName ?? workTaskResult.Name}-{workTaskResult.ActualStartTime:yyyyMMdd}-单据审批",
            DataType = "真实",
            BusinessKey = workTaskResult.Id.ToString(),
            WorkFlowGroupName = Consts.WorkFlowGroupName,
            WorkFlowDefinitionType = WorkFlowDefinitionType.TaskResult,
            Data = JSONHelper.ToJSON(param),
            ApplicationName = applicationName,
            Variables = variables
        };
        var processResult = await _processInstanceAppService.CreateProcessAsync(business);
        // On failure the full reply is logged and its message thrown. The work task result is
        // neither submitted nor saved.
        if (processResult.Code != 0)
        {
            _logger.LogInformation("巡检任务结果创建审批单失败：{result}", JSONHelper.ToJSON(processResult));
            throw new UserFriendlyException(processResult.Message);
        }

        // An empty candidate list is passed as null rather than as an empty list.
        workTaskResult.Submit(processResult.Data.ProcessInstanceId, processResult.Data.WorkFlowGroupName, userId, businessData,
            candidateUserIds.Count > 0 ? candidateUserIds : null);
        // autoSave writes the submitted state immediately instead of waiting for the unit of work
        // to finish.
        await _workTaskResultRepository.UpdateAsync(workTaskResult, autoSave: true);
    }
}
