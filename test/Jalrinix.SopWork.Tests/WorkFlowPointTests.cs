/*
 * Tests work flow points through the API: numbering on creation, list filters and sorting, update,
 * delete together with the works that reference the point, and batch reordering. Each test builds
 * its own flow with three points through Setup. The delete test inserts works straight through the
 * repository so it can check that they disappear with their point.
 */
using Jalrinix.SopWork.Works;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.Tests;

public class WorkFlowPointTests : IClassFixture<SopWorkHost>
{
    private readonly SopWorkHost _host;
    private readonly HttpClient _client;

    public WorkFlowPointTests(SopWorkHost host)
    {
        _host = host;
        _client = host.User();
    }

    private async Task<(Guid Flow, Guid[] Points)> Setup()
    {
        var f = (await _client.CallAsync("work-flow/create/CreateUpdateWorkFlowDto", new { input = new { workFlowCode = "F18" } })).Id();
        var points = new List<Guid>();
        foreach (var code in new[] { "A", "B", "C" })
        {
            var point = await _client.CallAsync("work-flow-point/create", new { input = new { workFlowId = f, pointCode = code, pointName = code + "名" } });
            // Each new point gets a sortNum equal to the number of points already on the flow, so
            // A, B and C receive 0, 1 and 2.
            Assert.Equal(points.Count, point.GetProperty("sortNum").GetInt32());
            points.Add(point.Id());
        }
        return (f, points.ToArray());
    }

    [Fact]
    public async Task Points_number_next_sort_filter_update_and_delete_with_their_works()
    {
        var (f, p) = await Setup();
        Assert.Equal(p, await _client.Sorted("work-flow-point", new { workFlowId = f, sorting = "sortNum" }));
        Assert.Equal([p[1]], await _client.Sorted("work-flow-point", new { workFlowId = f, pointCode = "B" }, false));
        Assert.Equal([p[2]], await _client.Sorted("work-flow-point", new { workFlowId = f, pointName = "C名" }, false));
        Assert.Equal([p[0]], await _client.Sorted("work-flow-point", new { workFlowId = f, keyWords = "A" }, false));
        await _client.CallAsync("work-flow-point/update", new { id = p[1], input = new { workFlowId = f, pointCode = "B", pointName = "乙", sortNum = 1 } });
        Assert.Equal("乙", (await _client.CallAsync("work-flow-point/get", new { id = p[1] })).GetProperty("pointName").GetString());
        using (var scope = _host.Services.CreateScope())
        {
            // One work per point is inserted and saved at once, so deleting p[0] can be seen to
            // remove that point's work as well.
            await scope.ServiceProvider.GetRequiredService<IRepository<Work, Guid>>().InsertManyAsync(
                p.Select(x => new Work { WorkFlowId = f, WorkFlowPointId = x }), true);
        }
        await _client.CallAsync("work-flow-point/delete", new { id = p[0] });
        var flow = await _client.CallAsync("work-flow/get", new { id = f });
        // After A is deleted, the flow returns B and C as its points.
        Assert.Equal(p[1..], flow.GetProperty("points").EnumerateArray().Select(x => x.Id()));
        Assert.Equal(p[1..], flow.GetProperty("works").EnumerateArray().Select(x => x.GetProperty("workFlowPointId").GetGuid()).Order());
    }

    [Fact]
    public async Task Update_batch_sort_moves_the_source_before_or_after_the_target_and_renumbers()
    {
        var (f, p) = await Setup();
        async Task Move(int target, int source, int position, params int[] order)
        {
            await _client.CallAsync("work-flow-point/update-batch-sort", new { id = f, dto = new { targetId = p[target], sourceId = p[source], position } });
            Assert.Equal(order.Select(i => p[i]), await _client.Sorted("work-flow-point", new { workFlowId = f, sorting = "sortNum" }));
        }
        // Moving C (p[2]) before A (position -1) turns A,B,C into C,A,B. Moving C after B
        // (position 1) then turns C,A,B back into A,B,C, so the assertion checks the renumbered
        // sortNum order each time.
        await Move(0, 2, -1, 2, 0, 1);
        await Move(1, 2, 1, 0, 1, 2);
    }
}
