/*
 * Describes a whole patrol flow to create in one request as a tree: the flow holds points, each
 * point holds works, each work holds items, and each item holds its warnings. Every nested list
 * starts empty, so a request that omits one gets an empty list, not null.
 */
using System;
using System.Collections.Generic;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.Works.Dtos;
using Volo.Abp.Data;

namespace Jalrinix.SopWork.WorkFlows.Dtos;

/// <summary>
/// 创建完整巡检流程（节点、作业、巡检项、预警）
/// </summary>
public class CreateWorkFlowDto : WorkFlowBaseDto
{
    public List<CreateWorkFlowPointDto> WorkFlowPoints { get; set; } = new();

    /// <summary>
    /// 是否发布快照
    /// </summary>
    public bool IsPublishSnapshot { get; set; }
}

public class CreateWorkFlowPointDto
{
    public Guid? PointId { get; set; }
    public string PointCode { get; set; }
    public string PointName { get; set; }
    public string Remark { get; set; }
    public int? SortNum { get; set; }
    public List<CreateWorkDto> Works { get; set; } = new();
}

public class CreateWorkDto
{
    public string WorkCode { get; set; }
    public string WorkName { get; set; }
    public string Description { get; set; }
    public int? SortNum { get; set; }
    public string Remark { get; set; }
    /// <summary>
    /// Starts as an empty dictionary, so entries can be added without a null check.
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; set; } = new();
    public Guid? StatusGroupId { get; set; }
    /// <summary>
    /// Defaults to General (0) when omitted; Device, Equip, DevicePartPatrol and 设备 all share the
    /// value 1, so they cannot be told apart once bound.
    /// </summary>
    public PatrolModelType ModelType { get; set; }
    public Guid? ModelId { get; set; }
    public Guid? ObjectId { get; set; }
    public string ObjectName { get; set; }
    public Guid? ObjectInstanceId { get; set; }
    public string ObjectInstanceCode { get; set; }
    public string ObjectInstanceName { get; set; }
    public List<CreateWorkItemDto> WrokItems { get; set; } = new();
}

/// <summary>
/// Inherits the item fields used when submitting and adds only the warnings attached to that item.
/// </summary>
public class CreateWorkItemDto : SubmitWorkItemDto
{
    public List<CreateWorkItemWarnDto> WorkItemWarns { get; set; } = new();
}

public class CreateWorkItemWarnDto
{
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
