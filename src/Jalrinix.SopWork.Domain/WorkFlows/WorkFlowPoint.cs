/*
 * Point within a workflow, linked to it by WorkFlowId and optionally to a work point by PointId,
 * with code, name, remark and sort number.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkFlows;

/// <summary>
/// 巡检流程节点
/// </summary>
public class WorkFlowPoint : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid WorkFlowId { get; set; }

    /// <summary>
    /// 作业点Id
    /// </summary>
    public Guid? PointId { get; set; }
    public string? PointCode { get; set; }
    public string? PointName { get; set; }
    public string? Remark { get; set; }
    public int? SortNum { get; set; }

    public WorkFlowPoint()
    {
    }

    public WorkFlowPoint(Guid id) : base(id)
    {
    }

    /// <summary>
    /// Sets every property in one step. Nothing is validated, so null strings and a null sort
    /// number are stored as given.
    /// </summary>
    public WorkFlowPoint(Guid id, Guid? tenantId, Guid workFlowId, Guid? pointId, string pointCode, string pointName, string remark, int? sortNum)
        : base(id)
    {
        TenantId = tenantId;
        WorkFlowId = workFlowId;
        PointId = pointId;
        PointCode = pointCode;
        PointName = pointName;
        Remark = remark;
        SortNum = sortNum;
    }
}
