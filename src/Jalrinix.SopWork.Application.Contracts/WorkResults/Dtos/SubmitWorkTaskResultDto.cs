using Jalrinix.SopWork.Domain.Shared.WorkResultExtendProperties;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 提交任务结果
/// </summary>
public class SubmitWorkTaskResultDto
{
    /// <summary>
    /// 任务结果Id
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// 工单记录Id
    /// </summary>
    public Guid TaskRecordId { get; set; }

    /// <summary>
    /// 结果不存在时是否可创建
    /// </summary>
    public bool? CanBeCreate { get; set; }

    /// <summary>
    /// 业务数据
    /// </summary>
    public WorkTaskResultBusinessData? BusinessData { get; set; }

    /// <summary>
    /// 工作结果
    /// </summary>
    public List<SubmitWorkResultDto>? SubmitWorkResults { get; set; }
}
