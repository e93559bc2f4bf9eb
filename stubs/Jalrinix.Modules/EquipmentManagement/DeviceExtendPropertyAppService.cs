// Stand-in for Jalrinix.EquipmentManagement: extend properties of devices, answered from the seed file
using Jalrinix.EquipmentManagement.ExtendProperties.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.EquipmentManagement.ExtendProperties;

public interface IDeviceExtendPropertyAppService
{
    Task<ListResultDto<DeviceExtendPropertyDto>> GetDevicePropertiesAsync(GetDevicePropertiesRequestDto input);

    Task<ListResultDto<DeviceExtendPropertyDto>> GetListAsync(GetDeviceExtendPropertyListDto input);
}

public class DeviceExtendPropertyAppService : IDeviceExtendPropertyAppService, ITransientDependency
{
    private readonly JalrinixSeedStore _seed;

    public DeviceExtendPropertyAppService(JalrinixSeedStore seed)
    {
        _seed = seed;
    }

    public Task<ListResultDto<DeviceExtendPropertyDto>> GetDevicePropertiesAsync(GetDevicePropertiesRequestDto input)
    {
        return List(_seed.Data.Devices
            .Where(x => input.DeviceId != Guid.Empty ? x.Id == input.DeviceId : x.Code == input.DeviceCode)
            .SelectMany(x => x.Properties));
    }

    public Task<ListResultDto<DeviceExtendPropertyDto>> GetListAsync(GetDeviceExtendPropertyListDto input)
    {
        var filter = input.Filter?.Trim();
        return List(_seed.Data.Devices.SelectMany(d => d.Properties.Where(p => string.IsNullOrEmpty(filter)
            || d.Id.ToString().Equals(filter, StringComparison.OrdinalIgnoreCase) || d.Code == filter
            || p.FieldName?.Contains(filter) == true || p.DisplayName?.Contains(filter) == true)));
    }

    private static Task<ListResultDto<DeviceExtendPropertyDto>> List(IEnumerable<DeviceExtendPropertyDto> properties) =>
        Task.FromResult(new ListResultDto<DeviceExtendPropertyDto>(properties.OrderBy(x => x.Sort).Select(JalrinixJson.Copy).ToList()));
}
