/*
 * Payload for submitting one inspection work with its items inline. SubmitWorkDto carries flow,
 * point, model and object-instance references and an Items list that starts out empty. Each
 * SubmitWorkItemDto repeats the model item fields, adds ABP extra properties and an IsExecute
 * flag, and refers back to its patrol item through ItemId.
 */
using System;
using System.Collections.Generic;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.SopWork.PatrolModels;
using Volo.Abp.Data;

namespace Jalrinix.SopWork.Works.Dtos;

/// <summary>
/// 提交巡检作业（存在则编辑，否则新增）
/// </summary>
public class SubmitWorkDto
{
    /// <summary>
    /// Id is not nullable, unlike WorkFlowPointId, ModelId and ObjectInstanceId.
    /// </summary>
    public Guid Id { get; set; }
    public Guid WorkFlowId { get; set; }
    public Guid? WorkFlowPointId { get; set; }
    public string WorkCode { get; set; }
    public string WorkName { get; set; }
    public string Description { get; set; }
    public string Remark { get; set; }
    public int UnlockType { get; set; }
    public int? SortNum { get; set; }
    public Guid? StatusGroupId { get; set; }
    public PatrolModelType ModelType { get; set; }
    public Guid? ModelId { get; set; }
    public Guid? ObjectId { get; set; }
    public string ObjectName { get; set; }
    public Guid? ObjectInstanceId { get; set; }
    public string ObjectInstanceCode { get; set; }
    public string ObjectInstanceName { get; set; }
    public List<SubmitWorkItemDto> Items { get; set; } = new();
}

public class SubmitWorkItemDto
{
    /// <summary>
    /// 巡检项Id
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
    public string Remark { get; set; }
    /// <summary>
    /// The property is initialized to an empty ABP ExtraPropertyDictionary, which is a string-keyed
    /// dictionary of object values.
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
    public int? ActionType { get; set; }
    public Guid? UnitId { get; set; }
    public string Unit { get; set; }
    public Guid? ProfessionalId { get; set; }
    public string ProfessionalName { get; set; }
    /// <summary>
    /// IsExecute is a plain bool, so it defaults to false when omitted.
    /// </summary>
    public bool IsExecute { get; set; }
}
