namespace Jalrinix.SopWork.Works;

/// <summary>
/// 工作任务类型
/// </summary>
public enum WorkTaskType
{
    /// <summary>
    /// 抢单（可多人参与）
    /// </summary>
    GrabSingle = 0,
    SingleOrderTask = GrabSingle,

    /// <summary>
    /// 单人任务
    /// </summary>
    Single = 1,

    /// <summary>
    /// 班制派发
    /// </summary>
    Group = 2
}
