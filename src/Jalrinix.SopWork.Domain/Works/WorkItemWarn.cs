/*
 * Describes one warning rule attached to a work item: a name, a level, an expression, an optional
 * action with a phone number and content, and a sort order. Optional ids link the warning to the
 * item and work it belongs to and to the definitions it was copied from.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.Works;

/// <summary>
/// 巡检作业项预警
/// </summary>
public class WorkItemWarn : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid WorkItemId { get; set; }
    public Guid WorkId { get; set; }
    public Guid ItemId { get; set; }

    /// <summary>
    /// 来源模型项预警Id
    /// </summary>
    public Guid? ItemWarnId { get; set; }
    public Guid? WarnId { get; set; }
    public string? WarnName { get; set; }
    public int WarnLevel { get; set; }
    public string? Expression { get; set; }
    public bool HaveAction { get; set; }
    public string? ExecAction { get; set; }
    public string? Phone { get; set; }
    public string? Content { get; set; }
    public int? SortNum { get; set; }
    public string? Remark { get; set; }

    public WorkItemWarn()
    {
    }

    public WorkItemWarn(Guid id) : base(id)
    {
    }

    /// <summary>
    /// Assigns the warning details and WorkItemId, but leaves WorkId, ItemId, ItemWarnId and WarnId
    /// at their defaults until they are assigned afterwards.
    /// </summary>
    public WorkItemWarn(Guid id, Guid? tenantId, Guid workItemId, string warnName, int warnLevel, string expression,
        bool haveAction, string execAction, string phone, string content, int? sortNum, string remark) : base(id)
    {
        TenantId = tenantId;
        WorkItemId = workItemId;
        WarnName = warnName;
        WarnLevel = warnLevel;
        Expression = expression;
        HaveAction = haveAction;
        ExecAction = execAction;
        Phone = phone;
        Content = content;
        SortNum = sortNum;
        Remark = remark;
    }
}
