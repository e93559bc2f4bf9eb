namespace Jalrinix.SopWork.WorkResults.Models;

/// <summary>
/// 任务结果列表统计
/// </summary>
public class WorkTaskResultStatModel
{
    public Guid WorkTaskResultId { get; set; }

    /// <summary>
    /// 工作数
    /// </summary>
    public int WorksCount { get; set; }

    /// <summary>
    /// 停机设备数
    /// </summary>
    public int StopDeviceCount { get; set; }
}
