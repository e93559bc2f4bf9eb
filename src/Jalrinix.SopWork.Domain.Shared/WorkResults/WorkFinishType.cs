namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 完成方式
/// </summary>
public enum WorkFinishType
{
    /// <summary>
    /// 全部完成
    /// </summary>
    All = 0,

    /// <summary>
    /// 任一完成
    /// </summary>
    Any = 1
}
