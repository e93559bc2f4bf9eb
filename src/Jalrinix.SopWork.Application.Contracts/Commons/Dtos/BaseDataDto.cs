/*
 * Transfer shapes for base data records that can hang under a parent. The full-audited output adds
 * the parent's code beside its id, the create/update input sets ParentId, Code and Name, and the
 * paged, sorted query makes every filter optional.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.Commons.Dtos;

/// <summary>
/// 基础数据
/// </summary>
public class BaseDataDto : FullAuditedEntityDto<Guid>
{
    public Guid? ParentId { get; set; }
    /// <summary>
    /// This field is only on the output; the create/update input takes ParentId alone.
    /// </summary>
    public string? ParentCode { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; }
}

public class CreateUpdateBaseDataDto
{
    public Guid? ParentId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; }
}

public class GetBaseDataDto : PagedAndSortedResultRequestDto
{
    public Guid? ParentId { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? KeyWords { get; set; }
}
