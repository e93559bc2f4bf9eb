/*
 * Submits a work task result for approval with caller-supplied business data. Before delegating to
 * WorkTaskResultWorkFlowHelper.StartAsync, it merges explicit approvers, a root point and further
 * node candidates into the process variables. The business data's variables are copied first, so
 * neither this method nor the helper changes the caller's dictionary.
 */
using Jalrinix.SopWork.Domain.Shared.WorkResultExtendProperties;
using Jalrinix.SopWork.ProcessApprovalRequest;
using Jalrinix.SopWork.WorkResults;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Users;

namespace Jalrinix.SopWork.WorkTaskRecords;

/// <summary>
/// 工单任务结果提交审批
/// </summary>
public class WorkTaskRecordProcessService : ITransientDependency
{
    public const string OtherNodeCandidateUserIdsVariable = "flow_otherNodeCandidateUserIds";
    public const string RootPointIdVariable = "rootPointId";

    private readonly IWorkTaskResultRepository _workTaskResultRepository;
    private readonly WorkTaskResultWorkFlowHelper _workTaskResultWorkFlowHelper;

    public WorkTaskRecordProcessService(IWorkTaskResultRepository workTaskResultRepository, WorkTaskResultWorkFlowHelper workTaskResultWorkFlowHelper)
    {
        _workTaskResultRepository = workTaskResultRepository;
        _workTaskResultWorkFlowHelper = workTaskResultWorkFlowHelper;
    }

    /// <summary>
    /// 以业务数据发起任务结果审批：审批节点候选人取自参数与业务数据的流程变量
    /// </summary>
    public async Task SubmitDataToProcessAsync(WorkTaskResultBusinessData businessData, Guid workTaskResultId, string applicationName,
        ICurrentUser currentUser, List<Guid> approvalNodeUserId, Guid? rootPointId, List<List<Guid>>? otherNodeUserId)
    {
        // GetAsync throws when no result has this id. Details are not loaded because only the
        // header is submitted.
        var workTaskResult = await _workTaskResultRepository.GetAsync(workTaskResultId, includeDetails: false);
        var variables = new Dictionary<string, string>(businessData.Variables);
        // Explicit ids come first, followed by ids already in the variable split on '|' or ','.
        // Blanks are then removed and duplicates dropped, keeping first occurrences. For example,
        // [A] with "B|A" gives A, B. Entries are not trimmed here, so " B" and "B" stay distinct.
        var candidateUserIds = approvalNodeUserId.Select(x => x.ToString())
            .Concat(variables.GetValueOrDefault(ProcessHelper.NextNodeCandidateUserIdsVariable)?.Split('|', ',') ?? [])
            .Where(x => !string.IsNullOrWhiteSpace(x)).Distinct();
        // Overwrites the variable with the merged list, pipe-joined, which StartAsync splits
        // again.
        variables[ProcessHelper.NextNodeCandidateUserIdsVariable] = string.Join("|", candidateUserIds);
        if (rootPointId.HasValue)
        {
            variables[RootPointIdVariable] = rootPointId.Value.ToString();
        }

        if (otherNodeUserId is { Count: > 0 })
        {
            // Each inner list is pipe-joined and groups are joined by semicolons: [[A,B],[C]]
            // gives "A|B;C". A null or empty list leaves any value inherited from the business
            // data untouched.
            variables[OtherNodeCandidateUserIdsVariable] = string.Join(";", otherNodeUserId.Select(x => string.Join("|", x)));
        }

        await _workTaskResultWorkFlowHelper.StartAsync(workTaskResult, variables, businessData, currentUser.GetId(), applicationName);
    }
}
