namespace Jalrinix.SopWork.PatrolModels;

/// <summary>
/// 巡检模型类型
/// </summary>
public enum PatrolModelType
{
    /// <summary>
    /// 通用
    /// </summary>
    General = 0,

    /// <summary>
    /// 设备
    /// </summary>
    Device = 1,
    设备 = Device,
    Equip = Device,
    DevicePartPatrol = Device
}
