// Stand-in for ABP Framework: distributed cache, distributed lock, JSON, GUID generation, clock, async LINQ executer, specifications
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.Data;

namespace Volo.Abp.Caching
{
    public interface IDistributedCache<TCacheItem, TCacheKey> where TCacheItem : class
    {
        Task<TCacheItem?> GetAsync(TCacheKey key, CancellationToken token = default);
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
}

namespace Volo.Abp.DistributedLocking
{
    public interface IAbpDistributedLockHandle : IAsyncDisposable { }

    public interface IAbpDistributedLock
    {
        Task<IAbpDistributedLockHandle?> TryAcquireAsync(string name, TimeSpan timeout = default, CancellationToken cancellationToken = default);
    }

    public class LocalAbpDistributedLock : IAbpDistributedLock
    {
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();

        public async Task<IAbpDistributedLockHandle?> TryAcquireAsync(string name, TimeSpan timeout = default, CancellationToken cancellationToken = default)
        {
            var semaphore = _locks.GetOrAdd(name, _ => new SemaphoreSlim(1, 1));
            return await semaphore.WaitAsync(timeout, cancellationToken) ? new Handle(semaphore) : null;
        }

        private sealed class Handle : IAbpDistributedLockHandle
        {
            private SemaphoreSlim? _semaphore;
            public Handle(SemaphoreSlim semaphore) => _semaphore = semaphore;

            public ValueTask DisposeAsync()
            {
                Interlocked.Exchange(ref _semaphore, null)?.Release();
                return ValueTask.CompletedTask;
            }
        }
    }
}

namespace Volo.Abp.Json
{
    public interface IJsonSerializer
    {
        string Serialize(object? obj, bool camelCase = true, bool indented = false);
        T Deserialize<T>(string jsonString, bool camelCase = true);
        object Deserialize(Type type, string jsonString, bool camelCase = true);
    }

    public class AbpSystemTextJsonSerializer : IJsonSerializer
    {
        private static readonly ConcurrentDictionary<(bool, bool), JsonSerializerOptions> OptionsCache = new();

        private static JsonSerializerOptions GetOptions(bool camelCase, bool indented) => OptionsCache.GetOrAdd((camelCase, indented), k =>
            new JsonSerializerOptions(AbpJsonDefaults.Options) { PropertyNamingPolicy = k.Item1 ? JsonNamingPolicy.CamelCase : null, WriteIndented = k.Item2 });

        public string Serialize(object? obj, bool camelCase = true, bool indented = false) =>
            JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), GetOptions(camelCase, indented));

        public T Deserialize<T>(string jsonString, bool camelCase = true) => JsonSerializer.Deserialize<T>(jsonString, GetOptions(camelCase, false))!;

        public object Deserialize(Type type, string jsonString, bool camelCase = true) => JsonSerializer.Deserialize(jsonString, type, GetOptions(camelCase, false))!;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SequentialGuidGenerator : IGuidGenerator
    {
        public Guid Create()
        {
            var random = RandomNumberGenerator.GetBytes(10);
            var timestamp = BitConverter.GetBytes(DateTime.UtcNow.Ticks / 10000L);
            if (BitConverter.IsLittleEndian) Array.Reverse(timestamp);
            var bytes = new byte[16];
            Buffer.BlockCopy(timestamp, 2, bytes, 0, 6);
            Buffer.BlockCopy(random, 0, bytes, 6, 10);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes, 0, 4);
                Array.Reverse(bytes, 4, 2);
            }
            return new Guid(bytes);
        }
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
        Task<int> CountAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
        Task<bool> AnyAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
        Task<bool> AnyAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
        Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
        Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
    }

    public class AsyncQueryableExecuter : IAsyncQueryableExecuter
    {
        private static bool IsEf<T>(IQueryable<T> q) => q.Provider is IAsyncQueryProvider;

        public Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.CountAsync(cancellationToken) : Task.FromResult(queryable.Count());
        public Task<int> CountAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
            CountAsync(queryable.Where(predicate), cancellationToken);
        public Task<bool> AnyAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.AnyAsync(cancellationToken) : Task.FromResult(queryable.Any());
        public Task<bool> AnyAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
            AnyAsync(queryable.Where(predicate), cancellationToken);
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.ToListAsync(cancellationToken) : Task.FromResult(queryable.ToList());
        public Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            IsEf(queryable) ? queryable.FirstOrDefaultAsync(cancellationToken)! : Task.FromResult(queryable.FirstOrDefault());
        public Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
            FirstOrDefaultAsync(queryable.Where(predicate), cancellationToken);
    }

    internal static class DynamicSorting
    {
        public static IQueryable<T> OrderBy<T>(IQueryable<T> query, string? sorting)
        {
            if (string.IsNullOrWhiteSpace(sorting)) return query;
            var first = true;
            foreach (var part in sorting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var tokens = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var descending = tokens.Length > 1 && tokens[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                var parameter = Expression.Parameter(typeof(T), "x");
                Expression body = parameter;
                foreach (var name in tokens[0].Split('.'))
                {
                    var property = body.Type.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase)
                        ?? throw new UserFriendlyException($"Invalid sorting: no property '{name}' on {body.Type.Name}");
                    body = Expression.Property(body, property);
                }
                var method = (first ? (descending ? "OrderByDescending" : "OrderBy") : (descending ? "ThenByDescending" : "ThenBy"));
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), body.Type },
                    query.Expression, Expression.Quote(Expression.Lambda(body, parameter))));
                first = false;
            }
            return query;
        }
    }
}

namespace Volo.Abp.Specifications
{
    public abstract class Specification<T>
    {
        public virtual bool IsSatisfiedBy(T obj) => ToExpression().Compile()(obj);
        public abstract Expression<Func<T, bool>> ToExpression();
        public static implicit operator Expression<Func<T, bool>>(Specification<T> specification) => specification.ToExpression();
    }
}
