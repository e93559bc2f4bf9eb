// Stand-in for ABP Framework: async queryable executer and dynamic sorting
namespace Volo.Abp.Linq;

public interface IAsyncQueryableExecuter
{
    Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
    Task<int> CountAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
    Task<bool> AnyAsync<T>(IQueryable<T> queryable, Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
    Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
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
            // Only the word "desc" makes a part descending, so "descending" or any other second
            // word sorts ascending, unlike the string OrderBy of System.Linq.Dynamic.Core, which
            // also accepts "descending".
            var descending = tokens.Length > 1 && tokens[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
            var parameter = Expression.Parameter(typeof(T), "x");
            Expression body = parameter;
            foreach (var name in tokens[0].Split('.'))
            {
                // An unknown property name ends in UserFriendlyException here, where
                // System.Linq.Dynamic.Core reports it with a ParseException.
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
