/*
 * Stores a snapshot of one workflow version as JSON text, along with its name, department,
 * business type and version label, scoped to a tenant. Several snapshots can exist per workflow;
 * readers pick the newest by CreateTime.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkFlows;

/// <summary>
/// 巡检流程快照
/// </summary>
public class WorkFlowSnapshot : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Matched exactly by the parentId filter in the snapshot repository's list and count queries.
    /// </summary>
    public Guid? ParentId { get; set; }
    public Guid WorkFlowId { get; set; }
    public string? FlowName { get; set; }
    public string? Description { get; set; }
    public Guid? DepartmentId { get; set; }
    public string? DepartmentName { get; set; }

    /// <summary>
    /// 业务类型
    /// </summary>
    public string? BusinessType { get; set; }

    /// <summary>
    /// 版本号
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// 流程快照（JSON）
    /// </summary>
    public string? Snapshot { get; set; }
    public string? Remark { get; set; }
    /// <summary>
    /// Local time at construction; GetByVersionAsync, GetLatestAsync and the isLatest filter all
    /// rank snapshots by this value.
    /// </summary>
    public DateTime CreateTime { get; set; } = DateTime.Now;

    public WorkFlowSnapshot()
    {
    }

    public WorkFlowSnapshot(Guid id) : base(id)
    {
    }
}
