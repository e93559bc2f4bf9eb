/*
 * Versioned snapshots of an inspection flow. The output and the input carry the flow id, a version
 * string and an optional Snapshot string. The query can limit results to the latest version of
 * each flow and can choose whether the snapshot content is returned.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkFlows.Dtos;

/// <summary>
/// 巡检流程快照
/// </summary>
public class WorkFlowSnapshotDto : EntityDto<Guid>
{
    public Guid? ParentId { get; set; }
    public Guid WorkFlowId { get; set; }
    public string FlowName { get; set; }
    public string Description { get; set; }
    public Guid? DepartmentId { get; set; }
    public string DepartmentName { get; set; }
    public string? BusinessType { get; set; }
    /// <summary>
    /// Version is a free string, so this type defines no ordering between versions.
    /// </summary>
    public string Version { get; set; }
    public string? Snapshot { get; set; }
    public string Remark { get; set; }
    /// <summary>
    /// This field is named CreateTime, not CreationTime, and the create/update input does not have
    /// it.
    /// </summary>
    public DateTime CreateTime { get; set; }
}

public class GetWorkFlowSnapshotDto : PagedAndSortedResultRequestDto
{
    public string? KeyWords { get; set; }
    public Guid? ParentId { get; set; }
    public Guid? WorkFlowId { get; set; }
    public Guid? DepartmentId { get; set; }
    public string? BusinessType { get; set; }

    /// <summary>
    /// 仅每个流程的最新版本
    /// </summary>
    public bool? IsLatest { get; set; }

    /// <summary>
    /// 是否返回快照内容
    /// </summary>
    public bool IncludeSnapshot { get; set; }
}

public class CreateUpdateWorkFlowSnapshotDto
{
    public Guid? ParentId { get; set; }
    public Guid WorkFlowId { get; set; }
    public string FlowName { get; set; }
    public string Description { get; set; }
    public Guid? DepartmentId { get; set; }
    public string DepartmentName { get; set; }
    public string? BusinessType { get; set; }
    public string Version { get; set; }
    public string? Snapshot { get; set; }
    public string Remark { get; set; }
}
