/*
 * Transfer shapes for patrol items. The full-audited output adds ItemCode, Version and a nested
 * warning list to what the create/update input carries, so the code and version cannot be set
 * through that input. The query filter is paged and sorted, and every filter field in it is
 * optional.
 */
using System;
using System.Collections.Generic;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.PatrolItems.Dtos;

/// <summary>
/// 巡检项
/// </summary>
public class PatrolItemDto : FullAuditedEntityDto<Guid>
{
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public string ItemKey { get; set; }
    public string Description { get; set; }
    public bool IsRealtime { get; set; }
    /// <summary>
    /// DataType is the enum from the extend-property library, and DataTypeId is carried beside it
    /// as a separate string.
    /// </summary>
    public ExtendPropertyDataTypes DataType { get; set; }
    public string DataTypeId { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// Maximum and Minimum are both nullable decimals, so either bound may be absent. This type
    /// enforces no order between them.
    /// </summary>
    public decimal? Maximum { get; set; }
    public decimal? Minimum { get; set; }
    public Guid? DataListId { get; set; }
    public int? SortNum { get; set; }
    public string Version { get; set; }
    public string Remark { get; set; }
    public Guid? UnitId { get; set; }
    public string Unit { get; set; }
    public Guid? ProfessionalId { get; set; }
    public string ProfessionalName { get; set; }
    /// <summary>
    /// The list is nullable and has no initializer, so it stays null unless the producer fills it.
    /// </summary>
    public List<PatrolItemWarnDto>? Warns { get; set; }
}

public class CreateUpdatePatrolItemDto
{
    public string ItemName { get; set; }
    public string ItemKey { get; set; }
    public string Description { get; set; }
    public bool IsRealtime { get; set; }
    public ExtendPropertyDataTypes DataType { get; set; }
    public string DataTypeId { get; set; }
    public string Value { get; set; }
    public decimal? Maximum { get; set; }
    public decimal? Minimum { get; set; }
    public Guid? DataListId { get; set; }
    public int? SortNum { get; set; }
    public string Remark { get; set; }
    public Guid? UnitId { get; set; }
    public string Unit { get; set; }
    public Guid? ProfessionalId { get; set; }
    public string ProfessionalName { get; set; }
}

public class GetPatrolItemDto : PagedAndSortedResultRequestDto
{
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? ItemKey { get; set; }
    public Guid? ProfessionalId { get; set; }
    /// <summary>
    /// DataType is nullable here, unlike the output's DataType, so an unset filter can be told
    /// apart from the enum's default value.
    /// </summary>
    public ExtendPropertyDataTypes? DataType { get; set; }
    public string? KeyWords { get; set; }
}
