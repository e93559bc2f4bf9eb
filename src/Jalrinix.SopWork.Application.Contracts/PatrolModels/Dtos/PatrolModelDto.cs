/*
 * Transfer shapes for patrol models: a full-audited output that can nest its model items, a
 * create/update input, a paged query, and a batch input that lists patrol item ids. The input has
 * no ModelCode, and it adds an optional BusinessId that the output does not return.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.PatrolModels.Dtos;

/// <summary>
/// 巡检模型
/// </summary>
public class PatrolModelDto : FullAuditedEntityDto<Guid>
{
    public string ModelCode { get; set; }
    public string ModelName { get; set; }
    /// <summary>
    /// PatrolModelType is non-nullable on the input and the output but nullable in the query, so a
    /// filter can leave it out.
    /// </summary>
    public PatrolModelType ModelType { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? LocationId { get; set; }
    public string Description { get; set; }
    public string Remark { get; set; }
    public int? SortNum { get; set; }
    public Guid? ObjectId { get; set; }
    public string ObjectName { get; set; }
    /// <summary>
    /// The list has no initializer, so it is null rather than empty when items are not filled in.
    /// </summary>
    public List<PatrolModelItemDto>? Items { get; set; }
}

public class CreateUpdatePatrolModelDto
{
    public string ModelName { get; set; }
    public PatrolModelType ModelType { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? LocationId { get; set; }
    public string Description { get; set; }
    public string Remark { get; set; }
    public int? SortNum { get; set; }
    public Guid? ObjectId { get; set; }
    public string ObjectName { get; set; }
    public string? BusinessId { get; set; }
}

public class GetPatrolModelDto : PagedAndSortedResultRequestDto
{
    public string? ModelCode { get; set; }
    public string? ModelName { get; set; }
    public PatrolModelType? ModelType { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? LocationId { get; set; }
    public string? KeyWords { get; set; }
}

/// <summary>
/// 批量设置模型项
/// </summary>
public class PatrolModelBatchDto
{
    /// <summary>
    /// 巡检项Id
    /// </summary>
    public List<Guid> ItemIds { get; set; }
}
