// Stand-in for DataPipeline: organization units and their descendants, answered from the seed file
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace DataPipeline.Application.Contracts.OrgaizationUnits;

public interface IHdOrganizationUnitLookupAppService
{
    Task<ListResultDto<HdOrganizationUnitDto>> GetListAllAsync(Guid id);
}

public class HdOrganizationUnitDto : EntityDto<Guid>
{
}

public class HdOrganizationUnitLookupAppService : IHdOrganizationUnitLookupAppService, ITransientDependency
{
    private readonly Jalrinix.JalrinixSeedStore _seed;

    public HdOrganizationUnitLookupAppService(Jalrinix.JalrinixSeedStore seed)
    {
        _seed = seed;
    }

    public Task<ListResultDto<HdOrganizationUnitDto>> GetListAllAsync(Guid id)
    {
        var node = Jalrinix.JalrinixSeedStore.Node.Find(_seed.Data.OrganizationUnits, x => x.Id == id);
        var items = node?.SelfAndDescendants().Skip(1).Select(x => new HdOrganizationUnitDto { Id = x.Id }).ToList() ?? [];
        return Task.FromResult(new ListResultDto<HdOrganizationUnitDto>(items));
    }
}
