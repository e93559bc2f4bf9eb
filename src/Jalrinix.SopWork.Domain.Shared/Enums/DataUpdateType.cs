namespace Jalrinix.SopWork.Enums;

/// <summary>
/// 数据同步范围
/// </summary>
public enum DataUpdateType
{
    /// <summary>
    /// 模型项与工作项
    /// </summary>
    Routine = 0,

    /// <summary>
    /// 仅模型项
    /// </summary>
    PatrolModel = 1,

    /// <summary>
    /// 仅工作项
    /// </summary>
    Work = 2
}
