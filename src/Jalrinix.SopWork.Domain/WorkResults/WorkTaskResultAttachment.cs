/*
 * Records one file uploaded against a task result, tied to a work result and optionally to one of
 * its inspection item results, together with the uploader and a file token. After construction all
 * state comes from the public constructor's arguments.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 任务结果附件
/// </summary>
public class WorkTaskResultAttachment : CreationAuditedEntity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 工作结果Id
    /// </summary>
    public Guid WorkResultId { get; set; }

    /// <summary>
    /// 巡检项结果Id
    /// </summary>
    public Guid? WorkResultItemId { get; set; }

    /// <summary>
    /// 上传人Id
    /// </summary>
    public Guid? UserId { get; set; }

    /// <summary>
    /// 上传人
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// 文件Token
    /// </summary>
    public string FileToken { get; set; } = string.Empty;

    /// <summary>
    /// Leaves every property at its default, so FileToken is an empty string and the ids are empty
    /// Guids.
    /// </summary>
    protected WorkTaskResultAttachment()
    {
    }

    /// <summary>
    /// Copies every argument into its property; workResultId is required, while workResultItemId
    /// may be null when the file belongs to the whole work result rather than to one item.
    /// </summary>
    public WorkTaskResultAttachment(Guid id, Guid workTaskResultId, Guid workResultId, Guid? workResultItemId, Guid? userId, string? userName,
        string fileToken, Guid? tenantId) : base(id)
    {
        WorkTaskResultId = workTaskResultId;
        WorkResultId = workResultId;
        WorkResultItemId = workResultItemId;
        UserId = userId;
        UserName = userName;
        FileToken = fileToken;
        TenantId = tenantId;
    }
}
