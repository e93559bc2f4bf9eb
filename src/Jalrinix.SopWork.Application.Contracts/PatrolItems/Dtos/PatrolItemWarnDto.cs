/*
 * Warning rules that belong to a patrol item. The output is full-audited, the create/update input
 * carries the same five fields including the owning PatrolItemId, and the query filters by item,
 * level, name or keywords.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.PatrolItems.Dtos;

/// <summary>
/// 巡检项预警
/// </summary>
public class PatrolItemWarnDto : FullAuditedEntityDto<Guid>
{
    public Guid PatrolItemId { get; set; }
    public int? SortNum { get; set; }
    public int WarnLevel { get; set; }
    public string WarnName { get; set; }
    /// <summary>
    /// The expression is kept as a plain string, and this type does not parse it.
    /// </summary>
    public string Expression { get; set; }
}

public class CreateUpdatePatrolItemWarnDto
{
    public Guid PatrolItemId { get; set; }
    public int? SortNum { get; set; }
    public int WarnLevel { get; set; }
    public string WarnName { get; set; }
    public string Expression { get; set; }
}

public class GetPatrolItemWarnDto : PagedAndSortedResultRequestDto
{
    public Guid? PatrolItemId { get; set; }
    public int? WarnLevel { get; set; }
    public string? WarnName { get; set; }
    public string? KeyWords { get; set; }
}
