// Stand-in for Jalrinix.DeviceModelManagement: device model versions and their classification, answered from the seed file
using Volo.Abp.DependencyInjection;

namespace Jalrinix.DeviceModelManagement.DeviceModels;

public class DeviceModelVersionDto
{
    public Guid Id { get; set; }
    public string Classification { get; set; }
}

public interface IDeviceModelVersionAppService
{
    Task<DeviceModelVersionDto?> GetAsync(Guid id);
}

public class DeviceModelVersionAppService : IDeviceModelVersionAppService, ITransientDependency
{
    private readonly JalrinixSeedStore _seed;

    public DeviceModelVersionAppService(JalrinixSeedStore seed)
    {
        _seed = seed;
    }

    public Task<DeviceModelVersionDto?> GetAsync(Guid id) =>
        Task.FromResult(_seed.Data.DeviceModelVersions.FirstOrDefault(x => x.Id == id));
}
