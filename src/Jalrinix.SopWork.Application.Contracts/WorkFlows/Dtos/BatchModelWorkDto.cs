/*
 * Inputs for generating works in bulk. A work can be made per object under a patrol model, per
 * device code with model item ids, or from a list of ids under a flow point. Each list starts out
 * empty, so it is null only if it is set to null explicitly.
 */
using System;
using System.Collections.Generic;
using Jalrinix.SopWork.PatrolModels;

namespace Jalrinix.SopWork.WorkFlows.Dtos;

/// <summary>
/// 按对象批量生成作业
/// </summary>
public class BatchModelWorkDto
{
    public Guid? WorkFlowPointId { get; set; }

    /// <summary>
    /// 巡检模型Id（为空时按设备生成）
    /// </summary>
    public Guid? ModelId { get; set; }
    public PatrolModelType ModelType { get; set; }
    public List<BatchModelWorkObjectDto> Objects { get; set; } = new();

    /// <summary>
    /// 工单设备（按设备编码）
    /// </summary>
    public List<BatchModelWorkOrderObjectDto> BatchModelWorkObjects { get; set; } = new();
}

public class BatchModelWorkObjectDto
{
    /// <summary>
    /// The instance id is nullable, while the code and name are plain strings.
    /// </summary>
    public Guid? ObjectInstanceId { get; set; }
    public string ObjectInstanceCode { get; set; }
    public string ObjectInstanceName { get; set; }
}

public class BatchModelWorkOrderObjectDto
{
    /// <summary>
    /// 设备编码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 巡检模型项Id
    /// </summary>
    public List<Guid> Ids { get; set; } = new();
    public int? WorkItemType { get; set; }
}

/// <summary>
/// 按巡检模型批量生成作业
/// </summary>
public class WorkBatchDto
{
    public Guid? WorkFlowPointId { get; set; }

    /// <summary>
    /// 巡检模型Id
    /// </summary>
    public List<Guid> ItemIds { get; set; } = new();
}
