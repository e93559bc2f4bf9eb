/*
 * Warning rule belonging to a patrol model item through PatrolModelItemId and optionally linked to
 * another warning by WarnId. It holds a level, name and expression, plus an action flag with
 * action, phone and content fields.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.PatrolModels;

/// <summary>
/// 巡检模型项预警
/// </summary>
public class PatrolModelItemWarn : FullAuditedEntity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; protected set; }
    public Guid PatrolModelItemId { get; set; }
    public Guid? WarnId { get; set; }
    public int? SortNum { get; set; }
    public int WarnLevel { get; set; }
    public string? WarnName { get; set; }
    public string? Expression { get; set; }
    public bool HaveAction { get; set; }
    public string? ExecAction { get; set; }
    public string? Phone { get; set; }
    public string? Content { get; set; }
    public string? Remark { get; set; }
}
