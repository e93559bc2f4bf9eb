/*
 * A tenant-scoped inspection model aggregate with its list of model items; SetItems reconciles
 * that list with a new one and links each kept item to this model's Id.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.PatrolModels;

/// <summary>
/// 巡检模型
/// </summary>
public class PatrolModel : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; protected set; }
    public string ModelCode { get; set; }
    public string? ModelName { get; set; }
    public PatrolModelType ModelType { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? LocationId { get; set; }
    public string? Description { get; set; }
    public string? Remark { get; set; }
    public int? SortNum { get; set; }
    public Guid? ObjectId { get; set; }
    public string? ObjectName { get; set; }
    public string? BusinessId { get; set; }
    public Guid? WorkUnitId { get; set; }
    public string? WorkUnitName { get; set; }
    public string? SourceFrom { get; set; }
    public List<PatrolModelItem> Items { get; set; } = new();

    protected PatrolModel()
    {
    }

    public PatrolModel(Guid id) : base(id)
    {
    }

    /// <summary>
    /// Matching uses List.Contains, so it depends on PatrolModelItem's Equals. Example: Items {A,
    /// B} with input {B, C} leaves {B, C}, with B kept in place. An empty input clears Items.
    /// </summary>
    public void SetItems(List<PatrolModelItem> items)
    {
        Items.RemoveAll(x => !items.Contains(x));
        foreach (var item in items)
        {
            // Every input item gets this Id, including items already present.
            item.PatrolModelId = Id;
            if (!Items.Contains(item))
                Items.Add(item);
        }
    }
}
