using Volo.Abp.Domain.Entities;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 工作结果附件
/// </summary>
public class WorkResultAttachment : Entity<Guid>
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 所属工作结果Id
    /// </summary>
    public Guid AttachmentId { get; set; }

    /// <summary>
    /// 业务Id
    /// </summary>
    public string? ReferenceId { get; set; }

    /// <summary>
    /// 文件Id
    /// </summary>
    public Guid FileId { get; set; }

    /// <summary>
    /// 文件名
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// 扩展名
    /// </summary>
    public string? Ext { get; set; }

    /// <summary>
    /// 大小（KB）
    /// </summary>
    public decimal? Size { get; set; }

    /// <summary>
    /// 历史文件Id
    /// </summary>
    public Guid? HistoryFileId { get; set; }

    /// <summary>
    /// 上传人Id
    /// </summary>
    public Guid? CreatorId { get; set; }

    /// <summary>
    /// 是否图片告警
    /// </summary>
    public bool? IsImageAlert { get; set; }
}
