/*
 * Carries a patrol work, its items and each item's warnings across the application boundary, plus
 * slimmer inputs for creating or updating each of those levels. WorkDto holds a list of
 * WorkItemDto, and each item can hold WorkItemWarnDto entries and alert configurations. Children
 * point back to their parents through WorkId and WorkItemId. The three create/update inputs carry
 * only text, sort number and remark fields, plus warning level and expression for warnings. Flow,
 * model, object and data-type links therefore cannot be set through them.
 */
using System;
using System.Collections.Generic;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.SopWork.PatrolModels;
using Volo.Abp.Data;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.Works.Dtos;

/// <summary>
/// 巡检作业
/// </summary>
public class WorkDto : EntityDto<Guid>
{
    public Guid WorkFlowId { get; set; }
    public Guid? WorkFlowPointId { get; set; }
    public string WorkCode { get; set; }
    public string WorkName { get; set; }
    public string Description { get; set; }
    public int? SortNum { get; set; }
    public string Remark { get; set; }
    public int UnlockType { get; set; }
    public SourceTypeEnum SourceType { get; set; }
    public Guid? StatusGroupId { get; set; }
    public int? Status { get; set; }
    public PatrolModelType ModelType { get; set; }
    public Guid? ModelId { get; set; }
    public Guid? ObjectId { get; set; }
    public string ObjectName { get; set; }
    public Guid? ObjectInstanceId { get; set; }
    public string ObjectInstanceCode { get; set; }
    public string ObjectInstanceName { get; set; }
    public Guid? AssetId { get; set; }
    /// <summary>
    /// No initializer, so this stays null unless the mapper or caller assigns it.
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; set; }
    /// <summary>
    /// Nullable, so consumers must handle a missing list as well as an empty one.
    /// </summary>
    public List<WorkItemDto>? Items { get; set; }
}

/// <summary>
/// 巡检作业项
/// </summary>
public class WorkItemDto : EntityDto<Guid>
{
    public Guid WorkId { get; set; }
    public Guid ItemId { get; set; }
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public string ItemKey { get; set; }
    public string Description { get; set; }
    public bool IsRealtime { get; set; }
    public ExtendPropertyDataTypes DataType { get; set; }
    public string DataTypeId { get; set; }
    public string? Value { get; set; }
    public decimal? Maximum { get; set; }
    public decimal? Minimum { get; set; }
    public Guid? DataListId { get; set; }
    public int? SortNum { get; set; }
    public string? Version { get; set; }
    public string? Remark { get; set; }
    /// <summary>
    /// As on WorkDto, this has no initializer and is null unless assigned.
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; set; }
    public int? ActionType { get; set; }
    public Guid? UnitId { get; set; }
    public string? Unit { get; set; }
    public Guid? ProfessionalId { get; set; }
    public string? ProfessionalName { get; set; }
    public bool IsExecute { get; set; }

    /// <summary>
    /// 巡检项已修改，需要同步
    /// </summary>
    public bool NeedSync { get; set; }

    /// <summary>
    /// 报警配置（发布快照时填充）
    /// </summary>
    public List<AlertConfigurationDto>? AlertConfigurations { get; set; }
    /// <summary>
    /// Nullable like Items on WorkDto; absent warnings may arrive as null rather than an empty
    /// list.
    /// </summary>
    public List<WorkItemWarnDto>? Warns { get; set; }
}

/// <summary>
/// 巡检作业项预警
/// </summary>
public class WorkItemWarnDto : EntityDto<Guid>
{
    public Guid WorkItemId { get; set; }
    public Guid? ItemWarnId { get; set; }
    public Guid? WarnId { get; set; }
    public string WarnName { get; set; }
    public int WarnLevel { get; set; }
    public string Expression { get; set; }
    public bool HaveAction { get; set; }
    public string ExecAction { get; set; }
    public string Phone { get; set; }
    public string Content { get; set; }
    public int? SortNum { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// Holds only the editable header fields. WorkFlowId, point, model and object links are not part of
/// this input.
/// </summary>
public class CreateUpdateWorkDto
{
    public string WorkCode { get; set; }
    public string WorkName { get; set; }
    public string Description { get; set; }
    public int? SortNum { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// Lacks ItemId, DataType, bounds and unit, so only name, description, sort and remark come from
/// the caller.
/// </summary>
public class CreateUpdateWorkItemDto
{
    public string ItemName { get; set; }
    public string Description { get; set; }
    public int? SortNum { get; set; }
    public string? Remark { get; set; }
}

/// <summary>
/// WarnLevel is a non-nullable int, so a request that omits it binds as 0 rather than failing.
/// </summary>
public class CreateUpdateWorkItemWarnDto
{
    public string WarnName { get; set; }
    public int WarnLevel { get; set; }
    public string Expression { get; set; }
    public int? SortNum { get; set; }
    public string Remark { get; set; }
}
