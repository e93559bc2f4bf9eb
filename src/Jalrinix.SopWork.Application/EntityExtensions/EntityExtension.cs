/*
 * Copies patrol-item definitions in place from a source object onto a target entity. The targets
 * are model items, catalogue items, work items, workflow points, warnings and result items, and
 * each overload is an extension method on the target. Nothing is returned and no state is shared
 * between calls. Each overload only overwrites fields on an object the caller already holds, so
 * persisting the change is up to the caller. The overloads differ in which fields they clear,
 * derive or leave untouched.
 */
using System;
using Jalrinix.DeviceModelManagement.ExtendProperties;
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.SopWork.PatrolItems;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.WorkFlows;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.WorkResults;
using Volo.Abp.Data;

namespace Jalrinix.SopWork.EntityExtensions;

public static class EntityExtension
{
    /// <summary>
    /// Assigns each field directly, including Unit and ProfessionalName. The whole ExtraProperties
    /// dictionary is replaced by assignment rather than merged.
    /// </summary>
    public static void Update(this PatrolModelItem item, PatrolItem patrolItem)
    {
        item.ItemCode = patrolItem.ItemCode;
        item.ItemName = patrolItem.ItemName;
        item.ItemKey = patrolItem.ItemKey;
        item.Description = patrolItem.Description;
        item.IsRealtime = patrolItem.IsRealtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        item.Value = patrolItem.Value;
        item.Maximum = patrolItem.Maximum;
        item.Minimum = patrolItem.Minimum;
        item.DataListId = patrolItem.DataListId;
        item.SortNum = patrolItem.SortNum;
        item.Version = patrolItem.Version;
        item.Remark = patrolItem.Remark;
        // Previous extra properties on the model item are discarded. Only the catalogue item's set
        // remains reachable through this property.
        item.ExtraProperties = patrolItem.ExtraProperties;
        item.UnitId = patrolItem.UnitId;
        item.Unit = patrolItem.Unit;
        item.ProfessionalId = patrolItem.ProfessionalId;
        item.ProfessionalName = patrolItem.ProfessionalName;
    }

    /// <summary>
    /// This is the reverse direction of the overload above. It differs only in how extra properties
    /// are handled.
    /// </summary>
    public static void Update(this PatrolItem item, PatrolModelItem patrolItem)
    {
        item.ItemCode = patrolItem.ItemCode;
        item.ItemName = patrolItem.ItemName;
        item.ItemKey = patrolItem.ItemKey;
        item.Description = patrolItem.Description;
        item.IsRealtime = patrolItem.IsRealtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        item.Value = patrolItem.Value;
        item.Maximum = patrolItem.Maximum;
        item.Minimum = patrolItem.Minimum;
        item.DataListId = patrolItem.DataListId;
        item.SortNum = patrolItem.SortNum;
        item.Version = patrolItem.Version;
        item.Remark = patrolItem.Remark;
        // Merges key by key through SetProperty instead of assigning the dictionary. Keys that the
        // catalogue item already has but the model item lacks survive, and keys that appear in
        // both take the model item's value.
        foreach (var o in patrolItem.ExtraProperties)
        {
            item.SetProperty(o.Key, o.Value);
        }

        item.UnitId = patrolItem.UnitId;
        item.Unit = patrolItem.Unit;
        item.ProfessionalId = patrolItem.ProfessionalId;
        item.ProfessionalName = patrolItem.ProfessionalName;
    }

    /// <summary>
    /// ActionType is not assigned here, so a work item keeps whatever action type it already had.
    /// Unit and professional go through the entity's own setters rather than direct assignment.
    /// </summary>
    public static void Update(this WorkItem item, PatrolItem patrolItem)
    {
        item.ItemCode = patrolItem.ItemCode;
        item.ItemName = patrolItem.ItemName;
        item.ItemKey = patrolItem.ItemKey;
        item.Description = patrolItem.Description;
        item.IsRealtime = patrolItem.IsRealtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        item.Value = patrolItem.Value;
        item.Maximum = patrolItem.Maximum;
        item.Minimum = patrolItem.Minimum;
        item.DataListId = patrolItem.DataListId;
        item.SortNum = patrolItem.SortNum;
        item.Version = patrolItem.Version;
        item.Remark = patrolItem.Remark;
        item.ExtraProperties = patrolItem.ExtraProperties;
        // SetUnit and SetProfessional receive the id and the display value together, so the pair
        // is always updated as one.
        item.SetUnit(patrolItem.UnitId, patrolItem.Unit);
        item.SetProfessional(patrolItem.ProfessionalId, patrolItem.ProfessionalName);
    }

    /// <summary>
    /// Same as the catalogue-item overload, with one difference: ActionType is copied as well,
    /// because the model item carries one.
    /// </summary>
    public static void Update(this WorkItem item, PatrolModelItem patrolItem)
    {
        item.ItemCode = patrolItem.ItemCode;
        item.ItemName = patrolItem.ItemName;
        item.ItemKey = patrolItem.ItemKey;
        item.Description = patrolItem.Description;
        item.IsRealtime = patrolItem.IsRealtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        item.Value = patrolItem.Value;
        item.Maximum = patrolItem.Maximum;
        item.Minimum = patrolItem.Minimum;
        item.DataListId = patrolItem.DataListId;
        item.SortNum = patrolItem.SortNum;
        item.Version = patrolItem.Version;
        item.Remark = patrolItem.Remark;
        item.ExtraProperties = patrolItem.ExtraProperties;
        item.ActionType = patrolItem.ActionType;
        item.SetUnit(patrolItem.UnitId, patrolItem.Unit);
        item.SetProfessional(patrolItem.ProfessionalId, patrolItem.ProfessionalName);
    }

    /// <summary>
    /// Builds a work item from a device extend property, which has no patrol-specific fields.
    /// Several values are therefore derived, and the rest are cleared.
    /// </summary>
    public static void Update(this WorkItem item, DeviceExtendPropertyDto patrolItem)
    {
        // FieldName feeds both ItemCode and ItemKey, so on this path the two are always equal.
        item.ItemCode = patrolItem.FieldName;
        item.ItemName = patrolItem.DisplayName;
        item.ItemKey = patrolItem.FieldName;
        item.Description = patrolItem.Description;
        // Realtime is inferred from the property type. Any type other than Realtime yields false.
        item.IsRealtime = patrolItem.PropertyType == ExtendPropertyType.Realtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        item.Value = patrolItem.Value;
        // A missing limit stays null, and a present one is explicitly cast to decimal.
        item.Maximum = patrolItem.MaxLimit.HasValue ? (decimal)patrolItem.MaxLimit.Value : null;
        item.Minimum = patrolItem.MinLimit.HasValue ? (decimal)patrolItem.MinLimit.Value : null;
        item.DataListId = patrolItem.ListId;
        item.SortNum = patrolItem.Sort;
        // Version, Remark and ActionType have no counterpart on the device property, so they are
        // cleared rather than left over from a previous source.
        item.Version = null;
        item.Remark = null;
        item.ExtraProperties = patrolItem.ExtraProperties;
        item.ActionType = null;
        // The unit is cleared first, so every case below that does not set it ends with no unit.
        item.SetUnit(null, null);
        // A unit is only attached for Number and Enum properties. For example, a Text property
        // with a non-blank DataTypeId still ends with a null unit.
        if (patrolItem.DataType == ExtendPropertyDataTypes.Number ||
             patrolItem.DataType == ExtendPropertyDataTypes.Enum)
        {
            // A blank or whitespace DataTypeId skips parsing and leaves the unit null, even for
            // Number or Enum.
            if (!string.IsNullOrWhiteSpace(patrolItem.DataTypeId))
            {
                // Here the DataTypeId string doubles as the unit id. Guid.Parse throws a
                // FormatException if it is non-blank but not a GUID, which leaves the fields
                // already assigned above changed.
                item.SetUnit(Guid.Parse(patrolItem.DataTypeId), patrolItem.Unit);
            }
        }
        // Device properties carry no professional, so any earlier professional is removed.
        item.SetProfessional(null, null);
    }

    /// <summary>
    /// Applies a submitted work item. Unlike the create overload, the submitted Value is kept.
    /// </summary>
    public static void Update(this WorkItem item, SubmitWorkItemDto patrolItem)
    {
        item.ItemCode = patrolItem.ItemCode;
        item.ItemName = patrolItem.ItemName;
        item.ItemKey = patrolItem.ItemKey;
        item.Description = patrolItem.Description;
        item.IsRealtime = patrolItem.IsRealtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        item.Value = patrolItem.Value;
        item.Maximum = patrolItem.Maximum;
        item.Minimum = patrolItem.Minimum;
        item.DataListId = patrolItem.DataListId;
        item.SortNum = patrolItem.SortNum;
        // Version is always cleared on submission, whatever the item held before.
        item.Version = null;
        item.Remark = patrolItem.Remark;
        item.ExtraProperties = patrolItem.ExtraProperties;
        item.ActionType = patrolItem.ActionType;
        item.SetUnit(patrolItem.UnitId, patrolItem.Unit);
        item.SetProfessional(patrolItem.ProfessionalId, patrolItem.ProfessionalName);

        // The execution flag is applied last, after all the other fields are in place.
        item.IsNeedExecute(patrolItem.IsExecute);
    }

    /// <summary>
    /// Applies a creation request. Value always starts empty, so a new item never carries a preset
    /// reading.
    /// </summary>
    public static void Update(this WorkItem item, CreateWorkItemDto patrolItem)
    {
        item.ItemCode = patrolItem.ItemCode;
        item.ItemName = patrolItem.ItemName;
        item.ItemKey = patrolItem.ItemKey;
        item.Description = patrolItem.Description;
        item.IsRealtime = patrolItem.IsRealtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        item.Value = null;
        item.Maximum = patrolItem.Maximum;
        item.Minimum = patrolItem.Minimum;
        item.DataListId = patrolItem.DataListId;
        item.SortNum = patrolItem.SortNum;
        item.Version = null;
        item.Remark = patrolItem.Remark;
        item.ExtraProperties = patrolItem.ExtraProperties;
        item.ActionType = patrolItem.ActionType;
        item.SetUnit(patrolItem.UnitId, patrolItem.Unit);
        item.SetProfessional(patrolItem.ProfessionalId, patrolItem.ProfessionalName);
        item.IsNeedExecute(patrolItem.IsExecute);
    }

    /// <summary>
    /// Overwrites only the point's reference and display fields. Everything else about the point is
    /// left as it was.
    /// </summary>
    public static void Update(this WorkFlowPoint point, CreateUpdateWorkFlowPointDto dto)
    {
        point.PointId = dto.PointId;
        point.PointCode = dto.PointCode;
        point.PointName = dto.PointName;
        point.Remark = dto.Remark;
        point.SortNum = dto.SortNum;
    }

    /// <summary>
    /// Copies a model-level warning rule onto a work item's warning. This covers the expression,
    /// the action settings, and the phone and content used by the action.
    /// </summary>
    public static void Update(this WorkItemWarn warn, PatrolModelItemWarn itemWarn)
    {
        warn.WarnId = itemWarn.WarnId;
        warn.WarnName = itemWarn.WarnName;
        warn.WarnLevel = itemWarn.WarnLevel;
        warn.Expression = itemWarn.Expression;
        warn.HaveAction = itemWarn.HaveAction;
        warn.ExecAction = itemWarn.ExecAction;
        warn.Phone = itemWarn.Phone;
        warn.Content = itemWarn.Content;
        warn.SortNum = itemWarn.SortNum;
        warn.Remark = itemWarn.Remark;
    }

    /// <summary>
    /// Seeds a result item from a work item. Unit, professional, Version and Remark are not touched
    /// here.
    /// </summary>
    public static void Update(this WorkResultItem item, WorkItemDto patrolItem)
    {
        item.ItemCode = patrolItem.ItemCode;
        item.ItemName = patrolItem.ItemName;
        item.ItemKey = patrolItem.ItemKey;
        item.Description = patrolItem.Description;
        item.IsRealtime = patrolItem.IsRealtime;
        item.DataType = patrolItem.DataType;
        item.DataTypeId = patrolItem.DataTypeId;
        // The result value is always reset to null, so a result starts unrecorded even when the
        // work item had a value.
        item.Value = null;
        item.Maximum = patrolItem.Maximum;
        item.Minimum = patrolItem.Minimum;
        item.DataListId = patrolItem.DataListId;
        item.SortNum = patrolItem.SortNum;
        item.ExtraProperties = patrolItem.ExtraProperties;
        item.ActionType = patrolItem.ActionType;
    }
}
