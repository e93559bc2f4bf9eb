/*
 * Checks executor create, update, get, list and delete on work task results over HTTP, including
 * both refusals on create.
 */
namespace Jalrinix.SopWork.Tests;

public class WorkExecutorTests : IClassFixture<SopWorkHost>
{
    private readonly HttpClient _client;

    public WorkExecutorTests(SopWorkHost host)
    {
        _client = host.User();
    }

    [Fact]
    public async Task Crud_refused_for_single_person_tasks_and_executors_already_in()
    {
        async Task<Guid> Result(int taskType) => (await _client.CallAsync("work-task-result/create", new { input = new { taskType } })).Id();
        // group gets task type 2 and single gets type 1. user is one fresh executor id used in
        // every input, so a second create on group repeats the same pair.
        var (group, single, user) = (await Result(2), await Result(1), Guid.NewGuid());
        object Input(Guid r, string name = "李四") => new { workTaskResultId = r, executorId = user, executorName = name };
        var id = (await _client.CallAsync("work-executor/create", new { input = Input(group) })).Id();
        // The repeated result and executor pair is refused, and any executor on the single-person
        // task type is refused.
        Assert.Equal("已经参与协同!", await _client.RefusedAsync("work-executor/create", new { input = Input(group) }));
        Assert.Equal("任务为单人抢单!", await _client.RefusedAsync("work-executor/create", new { input = Input(single) }));

        await _client.CallAsync("work-executor/update", new { id, input = Input(group, "王五") });
        Assert.Equal("王五", (await _client.CallAsync("work-executor/get", new { id })).GetProperty("executorName").GetString());
        // All three filters must match; keyWords 王 finds the executor only because the update
        // renamed it from 李四 to 王五.
        var list = await _client.CallAsync("work-executor/get-list", new { input = new { workTaskResultId = group, executorId = user, keyWords = "王" } });
        Assert.Equal(id, list.GetProperty("items").EnumerateArray().Single().Id());
        await _client.CallAsync("work-executor/delete", new { id });
        Assert.Equal(0, (await _client.CallAsync("work-executor/get-list", new { input = new { workTaskResultId = group } })).GetProperty("totalCount").GetInt32());
    }
}
