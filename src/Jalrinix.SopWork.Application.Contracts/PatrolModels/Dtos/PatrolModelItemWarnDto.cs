/*
 * Warning shapes owned by a model item. They hold the patrol item warning fields plus an optional
 * WarnId and action fields (HaveAction, ExecAction, Phone, Content, Remark), and the output and
 * the input carry the same eleven fields.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.PatrolModels.Dtos;

/// <summary>
/// 巡检模型项预警
/// </summary>
public class PatrolModelItemWarnDto : FullAuditedEntityDto<Guid>
{
    public Guid PatrolModelItemId { get; set; }
    /// <summary>
    /// WarnId is nullable, so a model-item warning can exist without a WarnId link.
    /// </summary>
    public Guid? WarnId { get; set; }
    public int? SortNum { get; set; }
    public int WarnLevel { get; set; }
    public string WarnName { get; set; }
    public string Expression { get; set; }
    /// <summary>
    /// HaveAction is only a flag; ExecAction, Phone and Content are separate strings that this type
    /// does not check against it.
    /// </summary>
    public bool HaveAction { get; set; }
    public string ExecAction { get; set; }
    public string Phone { get; set; }
    public string Content { get; set; }
    public string Remark { get; set; }
}

public class CreateUpdatePatrolModelItemWarnDto
{
    public Guid PatrolModelItemId { get; set; }
    public Guid? WarnId { get; set; }
    public int? SortNum { get; set; }
    public int WarnLevel { get; set; }
    public string WarnName { get; set; }
    public string Expression { get; set; }
    public bool HaveAction { get; set; }
    public string ExecAction { get; set; }
    public string Phone { get; set; }
    public string Content { get; set; }
    public string Remark { get; set; }
}

public class GetPatrolModelItemWarnDto : PagedAndSortedResultRequestDto
{
    public Guid? PatrolModelItemId { get; set; }
    public int? WarnLevel { get; set; }
    public string? WarnName { get; set; }
    public string? KeyWords { get; set; }
}
