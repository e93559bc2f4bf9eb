/*
 * Named tag entity, neither tenant-scoped nor audited.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.SopWork.Tagging;

/// <summary>
/// 标签
/// </summary>
public class Tag : Entity<Guid>
{
    public string? Name { get; set; }
}
