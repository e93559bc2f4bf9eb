// Stand-in for Jalrinix.Basals: base data by category with children, answered from the seed file
using Jalrinix.Basals.BaseDatas.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.Basals.BaseDatas;

public interface IBaseDataAppService
{
    Task<BaseDataDto?> FindAsync(Guid id);

    Task<ListResultDto<BaseDataDto>> GetListByCategoryAsync(GetListByCategoryInput input);
}

public class BaseDataAppService : IBaseDataAppService, ITransientDependency
{
    private readonly JalrinixSeedStore _seed;

    public BaseDataAppService(JalrinixSeedStore seed)
    {
        _seed = seed;
    }

    public Task<BaseDataDto?> FindAsync(Guid id)
    {
        var baseData = Flatten(_seed.Data.BaseData).FirstOrDefault(x => x.Id == id);
        return Task.FromResult(baseData == null ? null : JalrinixJson.Copy(baseData));
    }

    public Task<ListResultDto<BaseDataDto>> GetListByCategoryAsync(GetListByCategoryInput input)
    {
        var items = _seed.Data.BaseData.Where(x => x.Category == input.Category).Select(JalrinixJson.Copy<BaseDataDto>).ToList();
        return Task.FromResult(new ListResultDto<BaseDataDto>(items));
    }

    private static IEnumerable<BaseDataDto> Flatten(IEnumerable<BaseDataDto> items) =>
        items.SelectMany(x => Flatten(x.Children ?? []).Prepend(x));
}
