using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 工作点位
/// </summary>
public class WorkPointDto : EntityDto<Guid>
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

/// <summary>
/// 工作点位
/// </summary>
public class CreateUpdateWorkPointDto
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
