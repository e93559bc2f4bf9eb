/*
 * Event payload for a task result that carries its Id and WorkResultStatus on ABP's EntityEto
 * base.
 */
using Volo.Abp.Domain.Entities.Events.Distributed;

namespace Jalrinix.SopWork.WorkResults.Etos;

/// <summary>
/// 任务结果事件数据
/// </summary>
public class WorkTaskResultEto : EntityEto
{
    public Guid Id { get; set; }

    public WorkResultStatus Status { get; set; }
}
