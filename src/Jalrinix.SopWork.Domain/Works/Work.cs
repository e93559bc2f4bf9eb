/*
 * A tenant-scoped inspection work inside a workflow, with code, name, unlock type and source, plus
 * status, model, object and asset fields that change only through their Set methods. The
 * constructors fill the basic fields. Generate attaches work items, giving Ids to those without
 * one and copying this work's Id and tenant onto them.
 */
using System;
using System.Collections.Generic;
using Jalrinix.SopWork.PatrolModels;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.Works;

/// <summary>
/// 巡检作业
/// </summary>
public class Work : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 巡检流程Id
    /// </summary>
    public Guid WorkFlowId { get; set; }

    /// <summary>
    /// 作业节点Id
    /// </summary>
    public Guid? WorkFlowPointId { get; set; }
    public string? WorkCode { get; set; }
    public string? WorkName { get; set; }
    public string? Description { get; set; }
    public int? SortNum { get; set; }
    public string? Remark { get; set; }

    /// <summary>
    /// 解锁方式
    /// </summary>
    public int UnlockType { get; set; }
    public SourceTypeEnum SourceType { get; set; }

    /// <summary>
    /// 状态分组Id
    /// </summary>
    public Guid? StatusGroupId { get; protected set; }
    /// <summary>
    /// These and the fields below through AssetId have protected setters; change them through
    /// SetStatus, SetModel, SetObject, SetObjectInstance and SetAssetId.
    /// </summary>
    public int? Status { get; protected set; }
    public PatrolModelType ModelType { get; protected set; }
    public Guid? ModelId { get; protected set; }
    public Guid? ObjectId { get; protected set; }
    public string? ObjectName { get; protected set; }
    public Guid? ObjectInstanceId { get; protected set; }
    public string? ObjectInstanceCode { get; protected set; }
    public string? ObjectInstanceName { get; protected set; }
    public Guid? AssetId { get; protected set; }

    public Guid? WorkShiftId { get; set; }
    public string? WorkShiftName { get; set; }
    public Guid? WorkType { get; set; }
    public List<WorkItem> Items { get; set; } = new();

    public Work()
    {
    }

    /// <summary>
    /// Chains to the main constructor with unlockType left at 0, then records the source type;
    /// modelName is stored as WorkName.
    /// </summary>
    public Work(Guid id, Guid? tenantId, Guid workFlowId, Guid? workFlowPointId, string? modelCode, string? modelName,
        string? description, int? sort, string? remark, SourceTypeEnum sourceType)
        : this(id, tenantId, workFlowId, workFlowPointId, modelCode, modelName, description, sort, remark)
    {
        SourceType = sourceType;
    }

    /// <summary>
    /// modelCode becomes WorkCode and businessKey becomes WorkName. SourceType is not set here, so
    /// it stays at its default, Artificial (0), unless the overload above is used.
    /// </summary>
    public Work(Guid id, Guid? tenantId, Guid workFlowId, Guid? workFlowPointId, string? modelCode, string? businessKey,
        string? description, int? sort, string? remark, int unlockType = 0) : base(id)
    {
        TenantId = tenantId;
        WorkFlowId = workFlowId;
        WorkFlowPointId = workFlowPointId;
        WorkCode = modelCode;
        WorkName = businessKey;
        Description = description;
        SortNum = sort;
        Remark = remark;
        UnlockType = unlockType;
    }

    /// <summary>
    /// Both arguments default to null, so SetStatus() with no arguments clears the status and its
    /// group.
    /// </summary>
    public void SetStatus(Guid? statusGroupId = null, int? status = null)
    {
        StatusGroupId = statusGroupId;
        Status = status;
    }

    public void SetModel(PatrolModelType modelType, Guid? modelId = null)
    {
        ModelType = modelType;
        ModelId = modelId;
    }

    /// <summary>
    /// Called with no arguments, it clears both the object Id and name.
    /// </summary>
    public void SetObject(Guid? objectId = null, string? objectName = null)
    {
        ObjectId = objectId;
        ObjectName = objectName;
    }

    public void SetObjectInstance(Guid? objectInstanceId, string? objectInstanceCode, string? objectInstanceName)
    {
        ObjectInstanceId = objectInstanceId;
        ObjectInstanceCode = objectInstanceCode;
        ObjectInstanceName = objectInstanceName;
    }

    public void SetAssetId(Guid? assetId)
    {
        AssetId = assetId;
    }

    /// <summary>
    /// 生成工单项
    /// </summary>
    public void Generate(IGuidGenerator guidGenerator, List<WorkItem> items)
    {
        // Items are appended without a duplicate check, so passing the same list twice adds each
        // item twice.
        foreach (var item in items)
        {
            // Only items whose Id is Guid.Empty get a generated Id; preset Ids are kept.
            if (item.Id == Guid.Empty)
            {
                item.SetId(guidGenerator.Create());
            }

            // WorkId is overwritten even when the item already pointed at another work.
            item.WorkId = Id;
            // An item's own TenantId wins; it takes this work's tenant only when null.
            item.TenantId ??= TenantId;
            Items.Add(item);
        }
    }
}
