/*
 * Shapes for inspection flows. The output repeats the WorkFlowBaseDto fields without inheriting
 * them, and it adds CurrentVersion, CreationTime and optional lists of points and works. The
 * create/update input inherits the base and carries its points as CreateUpdateWorkFlowPointDto
 * entries. The query filter adds time ranges, a nullable status and a current-department flag.
 */
using System;
using System.Collections.Generic;
using Jalrinix.SopWork.Works.Dtos;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkFlows.Dtos;

/// <summary>
/// 巡检流程
/// </summary>
public class WorkFlowDto : EntityDto<Guid>
{
    public string WorkFlowCode { get; set; }
    public string WorkFlowName { get; set; }
    public string ModelType { get; set; }
    public string ObjectName { get; set; }
    public DateTime? StartTime { get; set; }
    public int Status { get; set; }
    public Guid? UserDepartmentId { get; set; }
    public Guid? ParentId { get; set; }
    public string FlowName { get; set; }
    public string Description { get; set; }
    public Guid? DepartmentId { get; set; }
    public string DepartmentName { get; set; }
    public string Remark { get; set; }
    public string CurrentVersion { get; set; }
    /// <summary>
    /// CreationTime is non-nullable, so it reads DateTime.MinValue if it is never set.
    /// </summary>
    public DateTime CreationTime { get; set; }
    public List<WorkFlowPointDto>? Points { get; set; }
    /// <summary>
    /// Points and Works have no initializer and stay null until they are filled.
    /// </summary>
    public List<WorkDto>? Works { get; set; }
}

/// <summary>
/// 巡检流程查询条件
/// </summary>
public class GetWorkFlowDto : PagedAndSortedResultRequestDto
{
    public string? WorkFlowCode { get; set; }
    public string? WorkFlowName { get; set; }
    public string? ModelType { get; set; }
    public string? ObjectName { get; set; }
    public DateTime? StartCreationTime { get; set; }
    public DateTime? EndCreationTime { get; set; }
    public DateTime? StartStartTime { get; set; }
    public DateTime? EndStartTime { get; set; }

    /// <summary>
    /// 状态（-1 为全部）
    /// </summary>
    public int? Status { get; set; }

    /// <summary>
    /// 仅本部门数据
    /// </summary>
    public bool? IsCurrentDeptData { get; set; }
}

/// <summary>
/// The class is abstract, so it cannot be instantiated directly; CreateUpdateWorkFlowDto derives
/// from it.
/// </summary>
public abstract class WorkFlowBaseDto
{
    public string WorkFlowCode { get; set; }
    public string WorkFlowName { get; set; }
    public string ModelType { get; set; }
    public string ObjectName { get; set; }
    public DateTime? StartTime { get; set; }
    public int Status { get; set; }
    public Guid? UserDepartmentId { get; set; }
    public Guid? ParentId { get; set; }
    public string FlowName { get; set; }
    public string Description { get; set; }
    public Guid? DepartmentId { get; set; }
    public string DepartmentName { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// 新增/修改巡检流程（编辑时按流程编码定位）
/// </summary>
public class CreateUpdateWorkFlowDto : WorkFlowBaseDto
{
    /// <summary>
    /// The list defaults to empty, and each point carries its own WorkFlowId.
    /// </summary>
    public List<CreateUpdateWorkFlowPointDto> WorkFlowPointDtos { get; set; } = new();
}
