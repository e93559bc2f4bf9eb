/*
 * Models one item inside a work: the inspection item's code, key, data type, value limits and
 * list, plus its device, shift, work unit and alert configuration data. Most properties are freely
 * settable. Unit, professional and the execute flag have protected setters and change only through
 * methods that set each id and its name together. Warnings are held as a list of WorkItemWarn
 * entries, which point back through WorkItemId and WorkId.
 */
using System;
using System.Collections.Generic;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.Works;

/// <summary>
/// 巡检作业项
/// </summary>
public class WorkItem : Entity<Guid>, IMultiTenant, IHasExtraProperties
{
    public Guid? TenantId { get; set; }
    public Guid WorkId { get; set; }

    /// <summary>
    /// 巡检项Id
    /// </summary>
    public Guid ItemId { get; set; }
    public string? ItemCode { get; set; }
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
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
    public int? ActionType { get; set; }
    /// <summary>
    /// Changes only through SetUnit, together with Unit.
    /// </summary>
    public Guid? UnitId { get; protected set; }
    public string? Unit { get; protected set; }
    /// <summary>
    /// Changes only through SetProfessional, together with ProfessionalName.
    /// </summary>
    public Guid? ProfessionalId { get; protected set; }
    public string? ProfessionalName { get; protected set; }

    /// <summary>
    /// 是否需要执行
    /// </summary>
    public bool IsExecute { get; protected set; }
    /// <summary>
    /// Starts as an empty list, so callers can add warnings without a null check.
    /// </summary>
    public List<WorkItemWarn> Warns { get; set; } = new();

    public string? ParameterIds { get; set; }
    public int? WorkItemType { get; set; }
    public Guid? WorkShiftId { get; set; }
    public string? WorkShiftName { get; set; }
    public string? DeviceClassification { get; set; }
    public Guid? DeviceId { get; set; }
    public string? DeviceName { get; set; }
    public Guid? DeviceModelId { get; set; }
    public Guid? EquipmentId { get; set; }
    public Guid? WorkOrderId { get; set; }
    public Guid? WorkTypeId { get; set; }
    public Guid? WorkUnitId { get; set; }
    public string? WorkUnitName { get; set; }
    public string? SourceFrom { get; set; }

    /// <summary>
    /// 设备扩展参数（JSON）
    /// </summary>
    public string? DeviceExtendPropertyStr { get; set; }

    /// <summary>
    /// 报警规则配置
    /// </summary>
    public List<AlertConfigurationDataDto> AlertConfigurations { get; set; } = new();

    public WorkItem()
    {
    }

    public WorkItem(Guid id) : base(id)
    {
    }

    /// <summary>
    /// Internal, so only code in this assembly can reassign the entity key.
    /// </summary>
    internal void SetId(Guid id)
    {
        Id = id;
    }

    /// <summary>
    /// Despite its name it returns nothing; it only assigns IsExecute, whose setter is protected.
    /// </summary>
    public void IsNeedExecute(bool isExecute)
    {
        IsExecute = isExecute;
    }

    /// <summary>
    /// Sets the unit id and its display text in one step, so outside code cannot update one without
    /// the other.
    /// </summary>
    public void SetUnit(Guid? unitId, string? unit)
    {
        UnitId = unitId;
        Unit = unit;
    }

    /// <summary>
    /// Sets the professional id and name in one step, for the same reason as SetUnit.
    /// </summary>
    public void SetProfessional(Guid? professionalId, string? professionalName)
    {
        ProfessionalId = professionalId;
        ProfessionalName = professionalName;
    }
}
