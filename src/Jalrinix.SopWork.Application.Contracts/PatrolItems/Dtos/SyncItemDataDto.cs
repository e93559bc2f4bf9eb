/*
 * Inputs for syncing patrol item changes: an item id with an update kind, or one optional model
 * item id.
 */
using System;
using Jalrinix.SopWork.Enums;

namespace Jalrinix.SopWork.PatrolItems.Dtos;

/// <summary>
/// 同步巡检项数据
/// </summary>
public class SyncItemDataDto
{
    public Guid ItemId { get; set; }
    public DataUpdateType Type { get; set; }
}

/// <summary>
/// 同步单个模型项
/// </summary>
public class SyncItemDto
{
    public Guid? PatrolModelItemId { get; set; }
}
