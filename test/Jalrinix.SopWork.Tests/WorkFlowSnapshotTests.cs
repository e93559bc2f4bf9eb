/*
 * Tests workflow snapshots over HTTP: create, filtered listing, lookup by version and by latest
 * version, update and delete. Three snapshots are made, two for flow f and one for flow g, and
 * each filter is checked against the exact ids and totalCount it should return.
 */
using System.Net;
using System.Text.Json;

namespace Jalrinix.SopWork.Tests;

public class WorkFlowSnapshotTests : IClassFixture<SopWorkHost>
{
    private readonly HttpClient _client;

    public WorkFlowSnapshotTests(SopWorkHost host) => _client = host.User();

    [Fact]
    public async Task Snapshots_crud_filter_and_read_by_version_and_latest()
    {
        Guid f = Guid.NewGuid(), g = Guid.NewGuid(), parent = Guid.NewGuid(), dept = Guid.NewGuid();
        // Every snapshot shares one department, flow name and snapshot body, so a filter on those
        // fields alone matches all three.
        async Task<Guid> Create(Guid workFlowId, string version, string businessType, Guid? parentId = null) => (await _client.CallAsync("work-flow-snapshot/create",
            new { input = new { workFlowId, version, businessType, parentId, departmentId = dept, flowName = "流程19", snapshot = "{}" } })).Id();
        var s1 = await Create(f, "v.1", "T19");
        var s2 = await Create(f, "v.2", "T19", parent);
        var s3 = await Create(g, "v.1", "U19");
        // Asserts both the exact order of the returned ids and that totalCount equals the number
        // expected.
        async Task<JsonElement[]> List(object input, params Guid[] ids)
        {
            var result = await _client.CallAsync("work-flow-snapshot/get-list", new { input });
            var items = result.GetProperty("items").EnumerateArray().ToArray();
            Assert.Equal(ids, items.Select(x => x.Id()));
            Assert.Equal(ids.Length, result.GetProperty("totalCount").GetInt32());
            return items;
        }
        // Snapshots of one flow come back newest first (s2, then s1), and the snapshot body is
        // null unless includeSnapshot is set.
        Assert.Equal(JsonValueKind.Null, (await List(new { workFlowId = f }, s2, s1))[0].GetProperty("snapshot").ValueKind);
        Assert.Equal("{}", (await List(new { businessType = "U19", includeSnapshot = true }, s3))[0].GetProperty("snapshot").GetString());
        await List(new { keyWords = "流程19" }, s3, s2, s1);
        await List(new { keyWords = "v.2", departmentId = dept }, s2);
        await List(new { parentId = parent }, s2);
        // isLatest keeps one snapshot per flow: s3 for g, and s2 as the later of f's two.
        await List(new { departmentId = dept, isLatest = true }, s3, s2);
        Assert.Equal(s1, (await _client.CallAsync("work-flow-snapshot/get-by-version", new { workFlowId = f, version = "v.1" })).Id());
        await _client.RefusedAsync("work-flow-snapshot/get-by-version", new { workFlowId = f, version = "v.9" }, HttpStatusCode.NotFound);
        Assert.Equal(s2, (await _client.CallAsync("work-flow-snapshot/get-latest-version", new { workFlowId = f })).Id());
        // parent has no snapshots as a workflow id, so the latest-version lookup finds nothing and
        // answers 404.
        await _client.RefusedAsync("work-flow-snapshot/get-latest-version", new { workFlowId = parent }, HttpStatusCode.NotFound);
        await _client.CallAsync("work-flow-snapshot/update", new { id = s2, input = new { workFlowId = f, version = "v.3" } });
        Assert.Equal("v.3", (await _client.CallAsync("work-flow-snapshot/get", new { id = s2 })).GetProperty("version").GetString());
        await _client.CallAsync("work-flow-snapshot/delete", new { id = s1 });
        await _client.RefusedAsync("work-flow-snapshot/get", new { id = s1 }, HttpStatusCode.NotFound);
    }
}
