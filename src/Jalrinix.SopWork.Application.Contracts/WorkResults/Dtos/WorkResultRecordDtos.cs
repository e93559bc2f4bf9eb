/*
 * Smaller shapes for work results: a work result input, item result records with a result string
 * and an execution time, attachments referenced by a file token, work order links, and types for
 * analysis and field display.
 */
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 工作结果
/// </summary>
public class CreateUpdateWorkResultDto
{
    public Guid WorkTaskResultId { get; set; }

    public string? WorkName { get; set; }

    public int? SortNum { get; set; }
}

/// <summary>
/// 巡检项结果记录
/// </summary>
public class WorkResultItemRecordDto : EntityDto<Guid>
{
    public Guid WorkResultItemId { get; set; }

    public string? Result { get; set; }

    public DateTime? ExecTime { get; set; }
}

/// <summary>
/// 巡检项结果记录
/// </summary>
public class CreateUpdateWorkResultItemRecordDto
{
    public Guid WorkResultItemId { get; set; }

    /// <summary>
    /// Result is a nullable string whatever the item's data type is.
    /// </summary>
    public string? Result { get; set; }

    public DateTime? ExecTime { get; set; }
}

/// <summary>
/// 任务结果附件
/// </summary>
public class WorkTaskResultAttachmentDto : EntityDto<Guid>
{
    public Guid WorkResultId { get; set; }

    /// <summary>
    /// WorkResultItemId is nullable, so an attachment can belong to a work result without naming an
    /// item.
    /// </summary>
    public Guid? WorkResultItemId { get; set; }

    public string? UserName { get; set; }

    public string? FileToken { get; set; }
}

/// <summary>
/// 工作结果工单记录
/// </summary>
public class WorkResultWorkOrderRecordDto : EntityDto<Guid>
{
    /// <summary>
    /// Each record links one work result to an optional work order code.
    /// </summary>
    public Guid WorkResultId { get; set; }

    public string? WorkOrderCode { get; set; }
}

/// <summary>
/// 工作结果分析
/// </summary>
public class WorkResultAnalysisDto
{
    /// <summary>
    /// 计划开始时间
    /// </summary>
    public DateTime? PlanBeginTime { get; set; }
}

/// <summary>
/// 巡检项结果分析
/// </summary>
public class WorkItemResultAnalysisDto
{
}

/// <summary>
/// 字段显示
/// </summary>
public class FieldDisplayDto
{
}
