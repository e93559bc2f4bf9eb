// Stand-in for ABP Framework: application DTO bases and paging/sorting requests
namespace Volo.Abp.Application.Dtos;

public interface IEntityDto { }

public interface IEntityDto<TKey> : IEntityDto
{
    TKey Id { get; set; }
}

public abstract class EntityDto : IEntityDto
{
}

public abstract class EntityDto<TKey> : EntityDto, IEntityDto<TKey>
{
    public TKey Id { get; set; } = default!;
}

public abstract class CreationAuditedEntityDto<TKey> : EntityDto<TKey>
{
    public DateTime CreationTime { get; set; }
    public Guid? CreatorId { get; set; }
}

public abstract class AuditedEntityDto<TKey> : CreationAuditedEntityDto<TKey>
{
    public DateTime? LastModificationTime { get; set; }
    public Guid? LastModifierId { get; set; }
}

public abstract class FullAuditedEntityDto<TKey> : AuditedEntityDto<TKey>
{
    public bool IsDeleted { get; set; }
    public Guid? DeleterId { get; set; }
    public DateTime? DeletionTime { get; set; }
}

public class ListResultDto<T>
{
    private IReadOnlyList<T>? _items;
    public IReadOnlyList<T> Items { get => _items ??= new List<T>(); set => _items = value; }
    public ListResultDto() { }
    public ListResultDto(IReadOnlyList<T> items) => Items = items;
}

public class PagedResultDto<T> : ListResultDto<T>
{
    public long TotalCount { get; set; }
    public PagedResultDto() { }
    public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items) => TotalCount = totalCount;
}

public interface ILimitedResultRequest { int MaxResultCount { get; set; } }
public interface IPagedResultRequest : ILimitedResultRequest { int SkipCount { get; set; } }
public interface ISortedResultRequest { string? Sorting { get; set; } }
public interface IPagedAndSortedResultRequest : IPagedResultRequest, ISortedResultRequest { }

/// <summary>
/// ABP's version also has MaxMaxResultCount, 1000 by default, and rejects a MaxResultCount outside
/// its allowed range when the request is validated. This stub has no limits or range checks.
/// </summary>
public class LimitedResultRequestDto : ILimitedResultRequest
{
    public static int DefaultMaxResultCount { get; set; } = 10;
    public virtual int MaxResultCount { get; set; } = DefaultMaxResultCount;
}

public class PagedResultRequestDto : LimitedResultRequestDto, IPagedResultRequest
{
    public virtual int SkipCount { get; set; }
}

public class PagedAndSortedResultRequestDto : PagedResultRequestDto, IPagedAndSortedResultRequest
{
    public virtual string? Sorting { get; set; }
}
