// Stand-in for Jalrinix.EquipmentManagement: device look-up, answered from the seed file
using Jalrinix.EquipmentManagement.Devices.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.EquipmentManagement.Devices;

public interface IDeviceAppService
{
    Task<DeviceDto> GetAsync(Guid id);

    Task<DeviceDto?> GetAsync(string code);
}

public class DeviceAppService : IDeviceAppService, ITransientDependency
{
    private readonly JalrinixSeedStore _seed;

    public DeviceAppService(JalrinixSeedStore seed)
    {
        _seed = seed;
    }

    public Task<DeviceDto> GetAsync(Guid id)
    {
        var device = _seed.Data.Devices.FirstOrDefault(x => x.Id == id) ?? throw new EntityNotFoundException(typeof(DeviceDto), id);
        return Task.FromResult(JalrinixJson.Copy<DeviceDto>(device));
    }

    public Task<DeviceDto?> GetAsync(string code)
    {
        var device = _seed.Data.Devices.FirstOrDefault(x => x.Code == code);
        return Task.FromResult(device == null ? null : JalrinixJson.Copy<DeviceDto>(device));
    }
}
