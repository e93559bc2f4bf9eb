// Stand-in for Jalrinix.Basals: base data DTOs
namespace Jalrinix.Basals.BaseDatas.Dtos;

public class BaseDataDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Value { get; set; }
    public IEnumerable<BaseDataDto> Children { get; set; } = new List<BaseDataDto>();
}

public class GetListByCategoryInput
{
    public string Category { get; set; }
}
