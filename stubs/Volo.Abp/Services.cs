// Stand-in for ABP Framework: in-process distributed lock, JSON serializer, GUID generator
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
    }

    public class AbpSystemTextJsonSerializer : IJsonSerializer
    {
        private static readonly ConcurrentDictionary<(bool, bool), JsonSerializerOptions> OptionsCache = new();

        private static JsonSerializerOptions GetOptions(bool camelCase, bool indented) => OptionsCache.GetOrAdd((camelCase, indented), k =>
            new JsonSerializerOptions(AbpJsonDefaults.Options) { PropertyNamingPolicy = k.Item1 ? JsonNamingPolicy.CamelCase : null, WriteIndented = k.Item2 });

        public string Serialize(object? obj, bool camelCase = true, bool indented = false) =>
            JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), GetOptions(camelCase, indented));

        public T Deserialize<T>(string jsonString, bool camelCase = true) => JsonSerializer.Deserialize<T>(jsonString, GetOptions(camelCase, false))!;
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
        /// <summary>
        /// The timestamp always goes in the first six bytes, as in ABP's SequentialAsString layout,
        /// whereas ABP picks the layout from its generator options and defaults to SequentialAtEnd.
        /// </summary>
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
