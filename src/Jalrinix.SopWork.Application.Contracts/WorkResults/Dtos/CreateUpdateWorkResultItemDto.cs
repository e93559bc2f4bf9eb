using Jalrinix.ExtendPropertyManagement.ExtendProperties;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 巡检项结果
/// </summary>
public class CreateUpdateWorkResultItemDto
{
    /// <summary>
    /// 工作结果Id
    /// </summary>
    public Guid WorkResultId { get; set; }

    /// <summary>
    /// 工作Id
    /// </summary>
    public Guid? WorkId { get; set; }

    /// <summary>
    /// 巡检项Id
    /// </summary>
    public Guid ItemId { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    public string? ItemCode { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string? ItemName { get; set; }

    /// <summary>
    /// 标识
    /// </summary>
    public string? ItemKey { get; set; }

    /// <summary>
    /// 描述
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// 是否实时
    /// </summary>
    public bool IsRealtime { get; set; }

    /// <summary>
    /// 数据类型
    /// </summary>
    public ExtendPropertyDataTypes DataType { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    public int? SortNum { get; set; }

    /// <summary>
    /// 执行时间
    /// </summary>
    public DateTime? ExecTime { get; set; }

    /// <summary>
    /// 执行结果
    /// </summary>
    public string? Result { get; set; }

    /// <summary>
    /// 等级
    /// </summary>
    public int? Level { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string? Remark { get; set; }
}
