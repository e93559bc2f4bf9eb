/*
 * Tenant-scoped, soft-deletable base data record forming a tree through ParentId. Code, name and
 * parent code are all optional.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.Commons;

/// <summary>
/// 基础数据
/// </summary>
public class BaseData : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; protected set; }
    public Guid? ParentId { get; set; }
    public string? ParentCode { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
}
