using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.WorkResults.Models;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 任务结果领域服务
/// </summary>
public interface IWorkTaskResultManager
{
    /// <summary>
    /// 新结果创建前，归档同一工作任务的旧结果
    /// </summary>
    Task SetIsArchiveAsync(CreateUpdateWorkTaskResultDto input);

    /// <summary>
    /// 删除任务结果及其附件、统计
    /// </summary>
    Task DeleteAsync(Guid id);

    /// <summary>
    /// 列表统计：工作数、停机设备数
    /// </summary>
    Task<List<WorkTaskResultStatModel>> GetStatsForListAsync(IEnumerable<Guid> workTaskResultIds);
}
