// Stand-in for ABP Framework: extension methods ABP declares in BCL namespaces
using System.Linq.Expressions;

namespace System
{
    public static class AbpStringExtensions
    {
        public static bool IsNullOrEmpty(this string? str) => string.IsNullOrEmpty(str);
        public static bool IsNullOrWhiteSpace(this string? str) => string.IsNullOrWhiteSpace(str);
    }
}

namespace System.Collections.Generic
{
    public static class AbpCollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T>? source) => source == null || source.Count <= 0;

        public static bool AddIfNotContains<T>(this ICollection<T> source, T item)
        {
            if (source.Contains(item)) return false;
            source.Add(item);
            return true;
        }

        public static IList<T> RemoveAll<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            var items = source.Where(predicate).ToList();
            foreach (var item in items) source.Remove(item);
            return items;
        }
    }

    public static class AbpEnumerableExtensions
    {
        public static string JoinAsString(this IEnumerable<string> source, string separator) => string.Join(separator, source);
        public static string JoinAsString<T>(this IEnumerable<T> source, string separator) => string.Join(separator, source);

        public static IEnumerable<T> WhereIf<T>(this IEnumerable<T> source, bool condition, Func<T, bool> predicate) =>
            condition ? source.Where(predicate) : source;
    }
}

namespace System.Linq
{
    public static class AbpQueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate) =>
            condition ? query.Where(predicate) : query;

        public static TQueryable WhereIf<T, TQueryable>(this TQueryable query, bool condition, Expression<Func<T, bool>> predicate) where TQueryable : IQueryable<T> =>
            condition ? (TQueryable)query.Where(predicate) : query;

        public static IQueryable<T> PageBy<T>(this IQueryable<T> query, int skipCount, int maxResultCount) => query.Skip(skipCount).Take(maxResultCount);
    }
}
