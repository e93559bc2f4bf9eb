/*
 * Item template within a patrol model, carrying data type, value bounds, unit, professional,
 * action type and warning rules.
 */
using System;
using System.Collections.Generic;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.PatrolModels;

/// <summary>
/// 巡检模型项
/// </summary>
public class PatrolModelItem : FullAuditedEntity<Guid>, IMultiTenant, IHasExtraProperties
{
    public Guid? TenantId { get; protected set; }
    public Guid PatrolModelId { get; set; }
    public Guid ItemId { get; set; }
    public string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? ItemKey { get; set; }
    public string? Description { get; set; }
    public bool IsRealtime { get; set; }
    public ExtendPropertyDataTypes DataType { get; set; }
    public string? DataTypeId { get; set; }
    public string? Value { get; set; }
    public decimal? Maximum { get; set; }
    public decimal? Minimum { get; set; }
    public Guid? DataListId { get; set; }
    public int? SortNum { get; set; }
    public string? Version { get; set; }
    public string? Remark { get; set; }
    public Guid? UnitId { get; set; }
    public string? Unit { get; set; }
    public Guid? ProfessionalId { get; set; }
    public string? ProfessionalName { get; set; }
    public int? ActionType { get; set; }
    /// <summary>
    /// Parameters is a free-form string.
    /// </summary>
    public string? Parameters { get; set; }
    /// <summary>
    /// Initialized on construction so ExtraProperties is never null on a new instance.
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
    /// <summary>
    /// Initialized on construction so Warns is never null on a new instance.
    /// </summary>
    public List<PatrolModelItemWarn> Warns { get; set; } = new();

    /// <summary>
    /// Protected so application code must supply an id through the public constructor, while
    /// subclasses and materialization can still create empty instances.
    /// </summary>
    protected PatrolModelItem()
    {
    }

    public PatrolModelItem(Guid id) : base(id)
    {
    }
}
