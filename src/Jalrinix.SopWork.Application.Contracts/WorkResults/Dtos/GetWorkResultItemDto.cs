/*
 * Paged, sorted filter for inspection item results. Every field is optional, and the filter covers
 * the owning task result, result and work, item identity, data type, level and an execution time
 * window.
 */
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 巡检项结果查询
/// </summary>
public class GetWorkResultItemDto : PagedAndSortedResultRequestDto
{
    public Guid? WorkTaskResultId { get; set; }

    public Guid? WorkResultId { get; set; }

    public Guid? WorkId { get; set; }

    public Guid? ItemId { get; set; }

    public bool? IsRealtime { get; set; }

    /// <summary>
    /// The extend-property enum is used in nullable form, so leaving the filter unset differs from
    /// the enum's default value.
    /// </summary>
    public ExtendPropertyDataTypes? DataType { get; set; }

    public int? Level { get; set; }

    /// <summary>
    /// 是否已有执行结果
    /// </summary>
    public bool? IsNotNull { get; set; }

    public string? ItemKey { get; set; }

    public string? ItemName { get; set; }

    /// <summary>
    /// 执行时间起
    /// </summary>
    public DateTime? BeginTime { get; set; }

    /// <summary>
    /// 执行时间止
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// 关键字：编码、名称、标识、描述
    /// </summary>
    public string? KeyWords { get; set; }
}
