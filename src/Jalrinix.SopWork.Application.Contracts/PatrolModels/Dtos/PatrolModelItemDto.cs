/*
 * Shapes for model items, which carry a patrol item's fields under one patrol model. The output
 * adds PatrolModelId, the ItemId, ActionType, the NeedSync flag and nested warnings. The
 * create/update input mirrors the patrol item input and adds PatrolModelId, ActionType and an
 * optional Parameters string, but it has no ItemId, so the link to the patrol item cannot be set
 * through it. The query adds PatrolModelId to the patrol item filters.
 */
using System;
using System.Collections.Generic;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.PatrolModels.Dtos;

/// <summary>
/// 巡检模型项
/// </summary>
public class PatrolModelItemDto : FullAuditedEntityDto<Guid>
{
    public Guid PatrolModelId { get; set; }
    /// <summary>
    /// ItemId is distinct from Id: Id keys the model item, while ItemId refers to a patrol item.
    /// </summary>
    public Guid ItemId { get; set; }
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public string ItemKey { get; set; }
    public string Description { get; set; }
    public bool IsRealtime { get; set; }
    public ExtendPropertyDataTypes DataType { get; set; }
    public string DataTypeId { get; set; }
    public string Value { get; set; }
    public decimal? Maximum { get; set; }
    public decimal? Minimum { get; set; }
    public Guid? DataListId { get; set; }
    public int? SortNum { get; set; }
    public string Version { get; set; }
    public string Remark { get; set; }
    public Guid? UnitId { get; set; }
    public string Unit { get; set; }
    public Guid? ProfessionalId { get; set; }
    public string ProfessionalName { get; set; }
    public int? ActionType { get; set; }

    /// <summary>
    /// 巡检项已修改，需要同步
    /// </summary>
    public bool NeedSync { get; set; }
    /// <summary>
    /// These are warnings at the model-item level, and each carries its own optional WarnId and
    /// action settings.
    /// </summary>
    public List<PatrolModelItemWarnDto>? Warns { get; set; }
}

public class CreateUpdatePatrolModelItemDto
{
    public Guid PatrolModelId { get; set; }
    public string ItemName { get; set; }
    public string ItemKey { get; set; }
    public string Description { get; set; }
    public bool IsRealtime { get; set; }
    public ExtendPropertyDataTypes DataType { get; set; }
    public string DataTypeId { get; set; }
    public string Value { get; set; }
    public decimal? Maximum { get; set; }
    public decimal? Minimum { get; set; }
    public Guid? DataListId { get; set; }
    public int? SortNum { get; set; }
    public string Remark { get; set; }
    public Guid? UnitId { get; set; }
    public string Unit { get; set; }
    public Guid? ProfessionalId { get; set; }
    public string ProfessionalName { get; set; }
    public int? ActionType { get; set; }
    /// <summary>
    /// Parameters is only on the input; the output type has no such property, so it is never
    /// returned.
    /// </summary>
    public string? Parameters { get; set; }
}

public class GetPatrolModelItemDto : PagedAndSortedResultRequestDto
{
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? ItemKey { get; set; }
    public Guid? PatrolModelId { get; set; }
    public Guid? ProfessionalId { get; set; }
    public ExtendPropertyDataTypes? DataType { get; set; }
    public string? KeyWords { get; set; }
}
