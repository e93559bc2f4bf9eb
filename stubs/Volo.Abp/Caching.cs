// Stand-in for ABP Framework: typed distributed cache over IDistributedCache with JSON
namespace Volo.Abp.Caching;

public interface IDistributedCache<TCacheItem, TCacheKey> where TCacheItem : class
{
    Task<TCacheItem?> GetOrAddAsync(TCacheKey key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions>? optionsFactory = null, CancellationToken token = default);
    Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions? options = null, CancellationToken token = default);
    Task RemoveAsync(TCacheKey key, CancellationToken token = default);
}

public interface IDistributedCache<TCacheItem> : IDistributedCache<TCacheItem, string> where TCacheItem : class { }

public class DistributedCache<TCacheItem, TCacheKey> : IDistributedCache<TCacheItem, TCacheKey> where TCacheItem : class
{
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks = new();
    protected IDistributedCache Cache { get; }

    public DistributedCache(IDistributedCache cache) => Cache = cache;

    /// <summary>
    /// ABP builds the cache name from the type name with a CacheItem suffix dropped, or from a
    /// CacheName attribute, and adds its key prefix and the current tenant. This stub uses the full
    /// type name and the raw key.
    /// </summary>
    protected virtual string NormalizeKey(TCacheKey key) => $"c:{typeof(TCacheItem).FullName},k:{key}";

    public virtual async Task<TCacheItem?> GetAsync(TCacheKey key, CancellationToken token = default)
    {
        var bytes = await Cache.GetAsync(NormalizeKey(key), token);
        return bytes == null ? null : JsonSerializer.Deserialize<TCacheItem>(bytes, AbpJsonDefaults.Options);
    }

    public virtual async Task<TCacheItem?> GetOrAddAsync(TCacheKey key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions>? optionsFactory = null, CancellationToken token = default)
    {
        var value = await GetAsync(key, token);
        if (value != null) return value;
        var semaphore = Locks.GetOrAdd(NormalizeKey(key), _ => new SemaphoreSlim(1, 1));
        await semaphore.WaitAsync(token);
        try
        {
            value = await GetAsync(key, token);
            if (value != null) return value;
            value = await factory();
            if (value != null) await SetAsync(key, value, optionsFactory?.Invoke(), token);
            return value;
        }
        finally
        {
            semaphore.Release();
        }
    }

    public virtual Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions? options = null, CancellationToken token = default) =>
        Cache.SetAsync(NormalizeKey(key), JsonSerializer.SerializeToUtf8Bytes(value, AbpJsonDefaults.Options),
            options ?? new DistributedCacheEntryOptions { SlidingExpiration = TimeSpan.FromMinutes(20) }, token);

    public virtual Task RemoveAsync(TCacheKey key, CancellationToken token = default) => Cache.RemoveAsync(NormalizeKey(key), token);
}

public class DistributedCache<TCacheItem> : DistributedCache<TCacheItem, string>, IDistributedCache<TCacheItem> where TCacheItem : class
{
    public DistributedCache(IDistributedCache cache) : base(cache) { }
}
