// Stand-in for Jalrinix.ProductStructureManagement: device tree, answered from the seed file
using Volo.Abp.DependencyInjection;

namespace Jalrinix.ProductStructureManagement.ProductStructures;

public interface IProductTreeAppService
{
    Task<IEnumerable<Guid>> GetDeviceIdsAsync(Guid id);
}

public class ProductTreeAppService : IProductTreeAppService, ITransientDependency
{
    private readonly JalrinixSeedStore _seed;

    public ProductTreeAppService(JalrinixSeedStore seed)
    {
        _seed = seed;
    }

    public Task<IEnumerable<Guid>> GetDeviceIdsAsync(Guid id)
    {
        var node = JalrinixSeedStore.Node.Find(_seed.Data.ProductTree, x => x.Id == id || x.DeviceId == id);
        IEnumerable<Guid> ids = node == null
            ? _seed.Data.Devices.Where(x => x.Id == id).Select(x => x.Id).ToList()
            : node.SelfAndDescendants().Where(x => x.DeviceId.HasValue).Select(x => x.DeviceId!.Value).Distinct().ToList();
        return Task.FromResult(ids);
    }
}
