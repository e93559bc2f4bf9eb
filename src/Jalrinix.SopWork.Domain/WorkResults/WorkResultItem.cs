using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 巡检项结果
/// </summary>
public class WorkResultItem : Entity<Guid>, IHasExtraProperties, IMultiTenant
{
    public Guid? TenantId { get; set; }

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
    /// 数据类型Id
    /// </summary>
    public string? DataTypeId { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// 最大值
    /// </summary>
    public decimal? Maximum { get; set; }

    /// <summary>
    /// 最小值
    /// </summary>
    public decimal? Minimum { get; set; }

    /// <summary>
    /// 数据列表Id
    /// </summary>
    public Guid? DataListId { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    public int? SortNum { get; set; }

    /// <summary>
    /// 动作类型
    /// </summary>
    public int? ActionType { get; set; }

    /// <summary>
    /// 执行时间
    /// </summary>
    public DateTime? ExecTime { get; set; }

    /// <summary>
    /// 执行结果
    /// </summary>
    public string? Result { get; set; }

    /// <summary>
    /// 执行结果显示
    /// </summary>
    public string? ResultDisplay { get; set; }

    /// <summary>
    /// 等级
    /// </summary>
    public int? Level { get; set; }

    /// <summary>
    /// 附加内容
    /// </summary>
    public string? NoteContent { get; set; }

    /// <summary>
    /// 附加文件
    /// </summary>
    public string? NoteFiles { get; set; }

    /// <summary>
    /// 提醒
    /// </summary>
    public string? NoteReminders { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string? Remark { get; set; }

    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
}
