/*
 * Runs the audit-list page and count queries for task results as hand-written SQL through Dapper,
 * on the connection and open transaction of the current SopWorkDbContext. BuildWhere builds one
 * FROM/WHERE clause and its parameters, and both queries use it, so the page and the count filter
 * the same rows. The page query selects only ids, sorted and paged in SQL. It then loads those
 * entities through the EF repository, optionally with details, and puts them back in id order. The
 * soft-delete and tenant conditions are written into the SQL by hand, because SQL run through
 * Dapper gets none of EF Core's query filters.
 */
using System.Text;
using System.Text.RegularExpressions;
using Dapper;
using Jalrinix.SopWork.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.SopWork.WorkResults;

/// <summary>
/// 任务结果审核列表查询（Dapper，与当前DbContext共用连接）
/// </summary>
public class WorkTaskResultDapperRepository : IWorkTaskResultDapperRepository, ITransientDependency
{
    /// <summary>
    /// Accepts one word with an optional asc or desc. For example, "name desc" gives group 1 "name"
    /// and group 3 "desc", while a list such as "Name, Status" does not match.
    /// </summary>
    private static readonly Regex SortingRegex = new(@"^\s*(\w+)(\s+(asc|desc))?\s*$", RegexOptions.IgnoreCase);

    private readonly IDbContextProvider<SopWorkDbContext> _dbContextProvider;
    private readonly IWorkTaskResultRepository _workTaskResultRepository;
    private readonly ICurrentTenant _currentTenant;

    public WorkTaskResultDapperRepository(IDbContextProvider<SopWorkDbContext> dbContextProvider,
        IWorkTaskResultRepository workTaskResultRepository, ICurrentTenant currentTenant)
    {
        _dbContextProvider = dbContextProvider;
        _workTaskResultRepository = workTaskResultRepository;
        _currentTenant = currentTenant;
    }

    public async Task<List<WorkTaskResult>> GetListForAuditListAsync(string? keyWords, string? businessType, Guid? workFlowId, List<Guid> orgIds,
        List<Guid> userIds, Guid? canExecutorId, DateTime? planBeginTime, DateTime? planEndTime, DateTime? beginTime, DateTime? endTime, bool? isAbnormal,
        bool? isMissing, bool? isDeferred, List<int>? statuses, List<Guid>? ids, bool includeDetails, string? sorting, int skipCount,
        int maxResultCount)
    {
        var (where, parameters) = BuildWhere(keyWords, businessType, workFlowId, orgIds, userIds, canExecutorId, planBeginTime, planEndTime, beginTime, endTime,
            isAbnormal, isMissing, isDeferred, statuses, ids);
        parameters.Add("take", maxResultCount);
        parameters.Add("skip", skipCount);
        // ORDER BY cannot take a parameter, so GetOrderBy reduces sorting to a real property name
        // or a fixed default before it goes into the text. With skipCount 20 and maxResultCount 10
        // the page is rows 21 to 30.
        var sql = $"SELECT r.Id {where} ORDER BY {GetOrderBy(sorting)} LIMIT @take OFFSET @skip";
        var resultIds = (await QueryAsync<string>(sql, parameters)).Select(Guid.Parse).ToList();

        var query = includeDetails ? await _workTaskResultRepository.WithDetailsAsync() : await _workTaskResultRepository.GetQueryableAsync();
        var results = await query.Where(x => resultIds.Contains(x.Id)).ToListAsync();
        // The query built from Contains returns rows in no set order, so they are re-sorted by
        // their position in resultIds: ids [B, A, C] loaded as [A, B, C] come back as [B, A, C].
        return results.OrderBy(x => resultIds.IndexOf(x.Id)).ToList();
    }

    public async Task<int> GetCountForAuditListAsync(string? keyWords, string? businessType, Guid? workFlowId, List<Guid> orgIds, List<Guid> userIds,
        Guid? canExecutorId, DateTime? planBeginTime, DateTime? planEndTime, DateTime? beginTime, DateTime? endTime, bool? isAbnormal, bool? isMissing,
        bool? isDeferred, List<int>? statuses, List<Guid>? ids)
    {
        var (where, parameters) = BuildWhere(keyWords, businessType, workFlowId, orgIds, userIds, canExecutorId, planBeginTime, planEndTime, beginTime, endTime,
            isAbnormal, isMissing, isDeferred, statuses, ids);
        // Uses the same filters as the list but no paging; COUNT(*) yields exactly one row, which
        // Single takes.
        return (await QueryAsync<int>($"SELECT COUNT(*) {where}", parameters)).Single();
    }

    /// <summary>
    /// The connection belongs to the DbContext and is not disposed here. Passing its current
    /// transaction, or null when none is open, keeps the query in the same unit of work, so it sees
    /// that unit's uncommitted writes.
    /// </summary>
    private async Task<IEnumerable<T>> QueryAsync<T>(string sql, DynamicParameters parameters)
    {
        var dbContext = await _dbContextProvider.GetDbContextAsync();
        return await dbContext.Database.GetDbConnection()
            .QueryAsync<T>(sql, parameters, dbContext.Database.CurrentTransaction?.GetDbTransaction());
    }

    /// <summary>
    /// The returned text starts at FROM, so each caller adds its own SELECT list and tail. Each
    /// filter goes through Add, which keeps the SQL condition and its named parameter together; a
    /// null filter or an empty list adds nothing, except for ids.
    /// </summary>
    private (string where, DynamicParameters parameters) BuildWhere(string? keyWords, string? businessType, Guid? workFlowId, List<Guid> orgIds,
        List<Guid> userIds, Guid? canExecutorId, DateTime? planBeginTime, DateTime? planEndTime, DateTime? beginTime, DateTime? endTime, bool? isAbnormal,
        bool? isMissing, bool? isDeferred, List<int>? statuses, List<Guid>? ids)
    {
        var sql = new StringBuilder($"FROM {nameof(WorkTaskResult)} r WHERE r.IsDeleted = 0");
        var parameters = new DynamicParameters();

        void Add(string condition, string name, object? value)
        {
            sql.Append(" AND ").Append(condition);
            parameters.Add(name, value);
        }

        // With no current tenant, only rows whose TenantId is null are kept. Guids are compared in
        // the upper-case text form that ToDb produces.
        if (_currentTenant.Id.HasValue) Add("r.TenantId = @tenantId", "tenantId", ToDb(_currentTenant.Id.Value));
        else sql.Append(" AND r.TenantId IS NULL");
        if (!string.IsNullOrWhiteSpace(keyWords))
            Add("(r.Name LIKE @keyWords OR r.WorkInstanceIdentity LIKE @keyWords OR r.AssignedPersonName LIKE @keyWords)", "keyWords", $"%{keyWords}%");
        if (!string.IsNullOrWhiteSpace(businessType)) Add("r.BusinessType = @businessType", "businessType", businessType);
        if (workFlowId.HasValue) Add("r.WorkFlowId = @workFlowId", "workFlowId", ToDb(workFlowId.Value));
        // Dapper expands a list parameter after IN into one parameter per item.
        if (orgIds is { Count: > 0 }) Add("r.ExecDepartmentId IN @orgIds", "orgIds", orgIds.Select(ToDb).ToList());
        if (userIds is { Count: > 0 })
            Add($"EXISTS (SELECT 1 FROM {nameof(WorkExecutor)} e WHERE e.WorkTaskResultId = r.Id AND e.ExecutorId IN @userIds)", "userIds",
                userIds.Select(ToDb).ToList());
        if (canExecutorId.HasValue)
            Add($"NOT EXISTS (SELECT 1 FROM {nameof(WorkExecutor)} e WHERE e.WorkTaskResultId = r.Id AND e.ExecutorId = @canExecutorId)", "canExecutorId",
                ToDb(canExecutorId.Value));
        if (planBeginTime.HasValue) Add("r.PlanBeginTime >= @planBeginTime", "planBeginTime", planBeginTime);
        if (planEndTime.HasValue) Add("r.PlanEndTime <= @planEndTime", "planEndTime", planEndTime);
        if (beginTime.HasValue) Add("r.ActualStartTime >= @beginTime", "beginTime", beginTime);
        // beginTime and endTime both bound ActualStartTime, and all four time bounds are
        // inclusive.
        if (endTime.HasValue) Add("r.ActualStartTime <= @endTime", "endTime", endTime);
        if (isAbnormal.HasValue) Add("r.IsAbnormal = @isAbnormal", "isAbnormal", isAbnormal);
        if (isMissing.HasValue) Add("r.IsMissing = @isMissing", "isMissing", isMissing);
        if (isDeferred.HasValue) Add("r.IsDeferred = @isDeferred", "isDeferred", isDeferred);
        if (statuses is { Count: > 0 }) Add("r.Status IN @statuses", "statuses", statuses);
        // An empty ids list still adds this condition, unlike the other lists. Dapper renders an
        // empty IN list as a condition that matches nothing, so the query returns no rows.
        if (ids != null) Add("r.Id IN @ids", "ids", ids.Select(ToDb).ToList());
        return (sql.ToString(), parameters);
    }

    /// <summary>
    /// Falls back to r.CreationTime DESC when sorting is empty or does not match. It also falls
    /// back when sorting names no public instance property of WorkTaskResult (matched ignoring
    /// case), or a property that is neither a value type nor string. For example, "status desc"
    /// gives "r.Status DESC" and "creationTime" gives "r.CreationTime ASC".
    /// </summary>
    private static string GetOrderBy(string? sorting)
    {
        var match = SortingRegex.Match(sorting ?? string.Empty);
        var property = match.Success ? typeof(WorkTaskResult).GetProperty(match.Groups[1].Value,
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) : null;
        if (property == null || !(property.PropertyType.IsValueType || property.PropertyType == typeof(string)))
        {
            return "r.CreationTime DESC";
        }

        return $"r.{property.Name} {(match.Groups[3].Value.Equals("desc", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC")}";
    }

    private static string ToDb(Guid id) => id.ToString().ToUpperInvariant();
}
