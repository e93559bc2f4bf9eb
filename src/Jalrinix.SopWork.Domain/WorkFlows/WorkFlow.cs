/*
 * Patrol workflow aggregate that owns its points and works as child collections, along with
 * department, version and status fields. TenantId is publicly settable here, unlike the protected
 * setter on other entities in this module.
 */
using System;
using System.Collections.Generic;
using Jalrinix.SopWork.Works;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkFlows;

/// <summary>
/// 巡检流程
/// </summary>
public class WorkFlow : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public string? WorkFlowCode { get; set; }
    public string? WorkFlowName { get; set; }

    /// <summary>
    /// 模型类型
    /// </summary>
    public string? ModelType { get; set; }
    public string? ObjectName { get; set; }
    public DateTime? StartTime { get; set; }
    public int Status { get; set; }

    /// <summary>
    /// 创建人部门Id
    /// </summary>
    public Guid? UserDepartmentId { get; set; }
    public Guid? ParentId { get; set; }
    public string? FlowName { get; set; }
    public string? Description { get; set; }
    public Guid? DepartmentId { get; set; }
    public string? DepartmentName { get; set; }
    public string? Remark { get; set; }

    /// <summary>
    /// 当前版本
    /// </summary>
    public string? CurrentVersion { get; set; }
    /// <summary>
    /// Initialized so Points is never null on a new instance.
    /// </summary>
    public List<WorkFlowPoint> Points { get; set; } = new();
    /// <summary>
    /// Initialized so Works is never null on a new instance.
    /// </summary>
    public List<Work> Works { get; set; } = new();

    public WorkFlow()
    {
    }

    /// <summary>
    /// Calling this and then AddWorkFlowPoints replaces the point set. This method only empties the
    /// in-memory list.
    /// </summary>
    public void ClearWorkFlowPoints()
    {
        Points.Clear();
    }

    /// <summary>
    /// Appends as given, with no duplicate check and no check that each point's WorkFlowId matches
    /// this flow.
    /// </summary>
    public void AddWorkFlowPoints(List<WorkFlowPoint> points)
    {
        Points.AddRange(points);
    }
}
