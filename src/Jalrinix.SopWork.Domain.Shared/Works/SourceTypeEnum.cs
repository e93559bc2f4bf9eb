namespace Jalrinix.SopWork.Works;

/// <summary>
/// 作业来源
/// </summary>
public enum SourceTypeEnum
{
    /// <summary>
    /// 人工创建
    /// </summary>
    Artificial = 0
}
