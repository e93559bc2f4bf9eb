/*
 * Tag shapes: the output has only Id and Name, with no audit fields.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.SopWork.Tagging.Dtos;

/// <summary>
/// 标签
/// </summary>
public class TagDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class CreateUpdateTagDto
{
    public string Name { get; set; }
}
