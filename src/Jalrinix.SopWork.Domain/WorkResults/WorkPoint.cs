using Volo.Abp.Domain.Entities;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 工作点位
/// </summary>
public class WorkPoint : Entity<Guid>
{
    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    public int? SortNum { get; set; }
}
