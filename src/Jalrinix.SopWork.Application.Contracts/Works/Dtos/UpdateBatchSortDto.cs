using System;

namespace Jalrinix.SopWork.Works.Dtos;

/// <summary>
/// 拖拽排序
/// </summary>
public class UpdateBatchSortDto
{
    /// <summary>
    /// 目标对象
    /// </summary>
    public Guid TargetId { get; set; }

    /// <summary>
    /// 源对象
    /// </summary>
    public Guid SourceId { get; set; }

    /// <summary>
    /// 相对位置：大于0放在目标之后，小于0放在目标之前
    /// </summary>
    public int Position { get; set; }
}
