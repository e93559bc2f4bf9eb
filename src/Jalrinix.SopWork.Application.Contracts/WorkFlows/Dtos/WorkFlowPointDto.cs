/*
 * Shapes for flow nodes. The output, the query and the create/update input each tie a node to a
 * WorkFlowId, with an optional PointId plus a code, name, remark and sort number.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkFlows.Dtos;

/// <summary>
/// 巡检流程节点
/// </summary>
public class WorkFlowPointDto : EntityDto<Guid>
{
    public Guid WorkFlowId { get; set; }
    public Guid? PointId { get; set; }
    public string PointCode { get; set; }
    public string PointName { get; set; }
    public string Remark { get; set; }
    public int? SortNum { get; set; }
}

public class GetWorkFlowPointDto : PagedAndSortedResultRequestDto
{
    public Guid? WorkFlowId { get; set; }
    public string? PointCode { get; set; }
    public string? PointName { get; set; }
    public string? KeyWords { get; set; }
}

public class CreateUpdateWorkFlowPointDto
{
    public Guid WorkFlowId { get; set; }
    /// <summary>
    /// PointId is nullable, while WorkFlowId is required on the input.
    /// </summary>
    public Guid? PointId { get; set; }
    public string PointCode { get; set; }
    public string PointName { get; set; }
    public string Remark { get; set; }
    public int? SortNum { get; set; }
}
