namespace Jalrinix.SopWork.WorkResults.Dtos;

/// <summary>
/// 提交实施数据
/// </summary>
public class SubmitWorkResultDto
{
    /// <summary>
    /// 工作结果Id
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// 解锁Key
    /// </summary>
    public string? UnlockKey { get; set; }

    /// <summary>
    /// 解锁时间
    /// </summary>
    public DateTime? UnlockTime { get; set; }

    /// <summary>
    /// 执行人Id
    /// </summary>
    public Guid ExecutorId { get; set; }

    /// <summary>
    /// 执行人
    /// </summary>
    public string? ExecutorName { get; set; }

    /// <summary>
    /// 设备状态Id
    /// </summary>
    public Guid? ResultStatusId { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    public DateTime? StartTime { get; set; }

    /// <summary>
    /// 完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 是否完成
    /// </summary>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string? Remark { get; set; }

    /// <summary>
    /// 附件Token，逗号分隔
    /// </summary>
    public string? FileTokens { get; set; }

    /// <summary>
    /// 结果属性
    /// </summary>
    public string? ResultProperty { get; set; }

    /// <summary>
    /// 结果文件（CommonHdFileInfoDto的JSON）
    /// </summary>
    public string? ValueFile { get; set; }

    /// <summary>
    /// 是否图片告警
    /// </summary>
    public bool? IsImageAlert { get; set; }

    /// <summary>
    /// 业务数据
    /// </summary>
    public string? BusinessData { get; set; }

    /// <summary>
    /// 巡检项实施数据
    /// </summary>
    public List<SubmitWorkResultItemDto> Items { get; set; } = new();
}

/// <summary>
/// 巡检项实施数据
/// </summary>
public class SubmitWorkResultItemDto
{
    /// <summary>
    /// 巡检项Id
    /// </summary>
    public Guid ItemId { get; set; }

    /// <summary>
    /// 执行时间
    /// </summary>
    public DateTime? ExecTime { get; set; }

    /// <summary>
    /// 执行结果
    /// </summary>
    public string? Result { get; set; }

    /// <summary>
    /// 执行结果显示
    /// </summary>
    public string? ResultDisplay { get; set; }

    /// <summary>
    /// 等级
    /// </summary>
    public int? Level { get; set; }

    /// <summary>
    /// 附加内容
    /// </summary>
    public string? NoteContent { get; set; }

    /// <summary>
    /// 附加文件Token，逗号分隔
    /// </summary>
    public string? NoteFiles { get; set; }

    /// <summary>
    /// 提醒
    /// </summary>
    public string? NoteReminders { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string? Remark { get; set; }
}
