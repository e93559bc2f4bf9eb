namespace Jalrinix.SopWork.ProcessApprovalRequest;

/// <summary>
/// 审批流程常量
/// </summary>
public static class Consts
{
    /// <summary>
    /// 审批流程分组
    /// </summary>
    public const string WorkFlowGroupName = "SopWork";

    /// <summary>
    /// 应用名称
    /// </summary>
    public const string ApplicationName = "Jalrinix.SopWork";
}

/// <summary>
/// 审批流程参数
/// </summary>
public class ProcessParam
{
    /// <summary>
    /// 发起人
    /// </summary>
    public string? InitiatorUser { get; set; }

    /// <summary>
    /// 审批节点候选人，逗号分隔
    /// </summary>
    public string? ApprovalNodeUserId { get; set; }

    /// <summary>
    /// 流程变量
    /// </summary>
    public Dictionary<string, string> Variables { get; set; } = new();
}

/// <summary>
/// 审批流程参数构造
/// </summary>
public static class ProcessHelper
{
    public const string InitiatorUserVariable = "initiatorUser";
    public const string NextNodeCandidateUserIdsVariable = "flow_nextNodeCandidateUserIds";

    public static Task<ProcessParam> GetProcessParam(Dictionary<string, string> variables)
    {
        return Task.FromResult(new ProcessParam
        {
            InitiatorUser = variables.GetValueOrDefault(InitiatorUserVariable),
            Variables = new Dictionary<string, string>(variables)
        });
    }
}
