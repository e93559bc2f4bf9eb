/*
 * Checks the work-result-item endpoints and each filter of their list query. One task result is
 * created over HTTP, and two work results under it are inserted straight into the repository.
 * Three items are spread across those two work results, and each filter is then checked against
 * the exact set of items it should return. Deleting an item must also drop it from later filtered
 * results.
 */
using Jalrinix.SopWork.WorkResults;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.Tests;

public class WorkResultItemTests : IClassFixture<SopWorkHost>
{
    private readonly SopWorkHost _host;
    private readonly HttpClient _client;

    public WorkResultItemTests(SopWorkHost host)
    {
        _host = host;
        _client = host.User();
    }

    [Fact]
    public async Task Crud_and_list_filters()
    {
        var id = (await _client.CallAsync("work-task-result/create", new { input = new { name = "R27" } })).Id();
        // The work results go in through the repository rather than an endpoint; autoSave flushes
        // them so the HTTP calls that follow can reference their ids.
        var (w1, w2) = (new WorkResult { WorkTaskResultId = id }, new WorkResult { WorkTaskResultId = id });
        using (var scope = _host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IRepository<WorkResult>>().InsertManyAsync([w1, w2], autoSave: true);
        async Task<Guid> Create(object input) => (await _client.CallAsync("work-result-item/create", new { input })).Id();
        // Item a alone has isRealtime, dataType and level set, and b alone has a description; each
        // later filter relies on these differences.
        var a = await Create(new { workResultId = w1.Id, itemName = "压力", itemKey = "P", isRealtime = true, dataType = 1, level = 2, result = "0.7", execTime = "2024-01-05" });
        var b = await Create(new { workResultId = w1.Id, itemName = "温度", itemKey = "T", description = "出口温度", execTime = "2024-02-05" });
        var c = await Create(new { workResultId = w2.Id, itemName = "压力", itemKey = "P" });
        // The update resends every field of b and adds only result, so the following get shows
        // whether the new result was stored.
        await _client.CallAsync("work-result-item/update", new { id = b, input = new { workResultId = w1.Id, itemName = "温度", itemKey = "T", description = "出口温度", execTime = "2024-02-05", result = "30" } });
        Assert.Equal("30", (await _client.CallAsync("work-result-item/get", new { id = b })).GetProperty("result").GetString());
        // Both sides are sorted before comparing, so only the set of returned ids matters, not the
        // endpoint's order; no ids means an empty list is expected.
        async Task Is(object input, params Guid[] ids)
        {
            var items = (await _client.CallAsync("work-result-item/get-list", new { input })).GetProperty("items").EnumerateArray();
            Assert.Equal(ids.Order(), items.Select(x => x.Id()).Order());
        }

        await Is(new { workTaskResultId = id }, a, b, c);
        await Is(new { workResultId = w1.Id }, a, b);
        await Is(new { isRealtime = true, dataType = 1, level = 2 }, a);
        // Item c was created without result or execTime, and it is the only item this filter
        // returns.
        await Is(new { isNotNull = false }, c);
        await Is(new { itemName = "压力", itemKey = "P" }, a, c);
        await Is(new { keyWords = "出口" }, b);
        // Only b's execTime falls in February; a's is in January and c has none.
        await Is(new { beginTime = "2024-02-01", endTime = "2024-03-01" }, b);
        await _client.CallAsync("work-result-item/delete", new { id = c });
        await Is(new { isNotNull = true }, a, b);
        // After c is deleted, w2 has no items left, so the list must come back empty.
        await Is(new { workResultId = w2.Id });
    }
}
