namespace Jalrinix.SopWork.Domain.Shared.WorkResultExtendProperties;

/// <summary>
/// 任务结果业务数据
/// </summary>
public class WorkTaskResultBusinessData
{
    /// <summary>
    /// 纠正措施
    /// </summary>
    public string? CorrectiveActions { get; set; }

    /// <summary>
    /// 异常处理
    /// </summary>
    public string? ExceptionTreatment { get; set; }

    /// <summary>
    /// 作业指导
    /// </summary>
    public string? WorkInstruction { get; set; }

    /// <summary>
    /// 维修工单信息
    /// </summary>
    public string? MaintenanceWorkListInfo { get; set; }

    /// <summary>
    /// 是否设备调配
    /// </summary>
    public bool? IsEquipmentDeployment { get; set; }

    /// <summary>
    /// 设备调配信息
    /// </summary>
    public string? EquipmentDeploymentInfo { get; set; }

    /// <summary>
    /// 实验需求
    /// </summary>
    public string? ExperimentDemand { get; set; }

    /// <summary>
    /// 试剂申请
    /// </summary>
    public string? ReagentApply { get; set; }

    /// <summary>
    /// 是否任务延期
    /// </summary>
    public bool? HasTaskPostpempent { get; set; }

    /// <summary>
    /// 延期说明
    /// </summary>
    public string? PostponedWorkRemarks { get; set; }

    /// <summary>
    /// 责任建议
    /// </summary>
    public string? ResponsibleRecommendations { get; set; }

    /// <summary>
    /// 使用的呼吸器
    /// </summary>
    public string? UsedRespotatories { get; set; }

    /// <summary>
    /// 改进建议
    /// </summary>
    public string? ImprovementSuggestion { get; set; }

    /// <summary>
    /// 检查清单
    /// </summary>
    public string? CheckList { get; set; }

    /// <summary>
    /// 流程变量
    /// </summary>
    public Dictionary<string, string> Variables { get; set; } = new();
}
