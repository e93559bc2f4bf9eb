namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 工作结果状态
/// </summary>
public enum WorkResultStatus
{
    /// <summary>
    /// 草稿
    /// </summary>
    Draft = 0,
    New = Draft,

    /// <summary>
    /// 待下发
    /// </summary>
    WaitIssue = 1,

    /// <summary>
    /// 已转派
    /// </summary>
    Transpond = 2,

    /// <summary>
    /// 待执行
    /// </summary>
    NotStart = 3,
    WaitExecute = NotStart,

    /// <summary>
    /// 执行中
    /// </summary>
    Executing = 4,
    Excuting = Executing,

    /// <summary>
    /// 待提交
    /// </summary>
    WaitSubmit = 5,

    /// <summary>
    /// 待审批
    /// </summary>
    Wait = 6,
    PendingApproval = Wait,
    WaitReview = Wait,
    Auditing = Wait,

    /// <summary>
    /// 已完成
    /// </summary>
    Completed = 7
}
