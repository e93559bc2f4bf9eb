/*
 * Pause records for an executor, with a required begin time and a nullable end time, so a record
 * can exist before it has an end.
 */
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 执行暂停记录
/// </summary>
public class WorkExecutorPauseDto : EntityDto<Guid>
{
    public Guid WorkExecutorId { get; set; }

    public DateTime BeginTime { get; set; }

    public DateTime? EndTime { get; set; }
}

/// <summary>
/// 执行暂停记录
/// </summary>
public class CreateUpdateWorkExecutorPauseDto
{
    public Guid WorkExecutorId { get; set; }

    public DateTime BeginTime { get; set; }

    public DateTime? EndTime { get; set; }
}
