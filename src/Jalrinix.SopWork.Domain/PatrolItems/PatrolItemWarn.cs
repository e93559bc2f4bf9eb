/*
 * Warning rule attached to a patrol item through PatrolItemId, with level, name and expression.
 * TenantId can be set only from within this type or its subclasses.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.PatrolItems;

/// <summary>
/// 巡检项预警
/// </summary>
public class PatrolItemWarn : FullAuditedEntity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; protected set; }
    public Guid PatrolItemId { get; set; }
    public int? SortNum { get; set; }
    public int WarnLevel { get; set; }
    public string? WarnName { get; set; }
    public string? Expression { get; set; }
}
