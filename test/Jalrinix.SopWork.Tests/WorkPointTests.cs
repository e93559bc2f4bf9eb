/*
 * Drives the work-point endpoints end to end with the fixture's authenticated client. It creates a
 * point under a freshly created task result, then changes its name and sort number, reads it back
 * and finds it in the list. Finally it deletes the point and expects a later read to be refused
 * with 404.
 */
using System.Net;

namespace Jalrinix.SopWork.Tests;

public class WorkPointTests : IClassFixture<SopWorkHost>
{
    private readonly HttpClient _client;

    public WorkPointTests(SopWorkHost host)
    {
        _client = host.User();
    }

    [Fact]
    public async Task Crud()
    {
        var result = (await _client.CallAsync("work-task-result/create", new { input = new { name = "R29" } })).Id();
        var id = (await _client.CallAsync("work-point/create", new { input = new { workTaskResultId = result, name = "一号点", sortNum = 1 } })).Id();
        await _client.CallAsync("work-point/update", new { id, input = new { workTaskResultId = result, name = "二号点", sortNum = 2 } });
        var point = await _client.CallAsync("work-point/get", new { id });
        Assert.Equal(("二号点", 2, result), (point.GetProperty("name").GetString(), point.GetProperty("sortNum").GetInt32(), point.GetProperty("workTaskResultId").GetGuid()));
        // Single() needs the unfiltered list to hold exactly this point, so any other point
        // visible through this host would fail the test.
        Assert.Equal(id, (await _client.CallAsync("work-point/get-list", new { input = new { } })).GetProperty("items").EnumerateArray().Single().Id());
        await _client.CallAsync("work-point/delete", new { id });
        await _client.RefusedAsync("work-point/get", new { id }, HttpStatusCode.NotFound);
    }
}
