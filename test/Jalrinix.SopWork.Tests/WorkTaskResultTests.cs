/*
 * Tests the work-task-result endpoints over HTTP, seeding child rows through repositories where no
 * endpoint is used. Db opens a scope and unit of work for each seed or count and completes it
 * before returning, so later HTTP calls see those rows. The tests cover these areas: CRUD with
 * archiving, child sorting and cascade delete; list, audit-list and count filters; the
 * participate, cooperate and grab rules; work-result submission; the approval state machine and
 * its callbacks; submission that creates results from a task or record; and caching of some reads.
 * Status values and refusal messages are compared as the service returns them.
 */
using System.Linq.Expressions;
using System.Text.Json;
using Jalrinix.SopWork.EntityFrameworkCore;
using Jalrinix.SopWork.WorkResults;
using Jalrinix.SopWork.WorkTaskRecords;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Uow;

namespace Jalrinix.SopWork.Tests;

public class WorkTaskResultTests : IClassFixture<SopWorkHost>
{
    /// <summary>
    /// Me is the fixture user the client calls as; U2 is a second executor id used to tell
    /// assignments apart.
    /// </summary>
    private static readonly Guid Me = SopWorkHost.UserId, U2 = Guid.Parse("3a160000-0000-0000-0000-000000000002");
    /// <summary>
    /// Fixed result-status id; the get endpoint is expected to resolve it to a status name.
    /// </summary>
    private static readonly Guid Stopped = Guid.Parse("3a140000-0000-0000-0000-000000000003");
    private readonly SopWorkHost _host;
    private readonly HttpClient _client;

    public WorkTaskResultTests(SopWorkHost host)
    {
        _host = host;
        _client = host.User();
    }

    private Task<JsonElement> Call(string method, object body) => _client.CallAsync("work-task-result/" + method, body);
    /// <summary>
    /// Returns the refusal message of a call expected to fail.
    /// </summary>
    private Task<string> No(string method, object body) => _client.RefusedAsync("work-task-result/" + method, body);
    private async Task<Guid> New(object input) => (await Call("create", new { input })).Id();
    private async Task<Guid> NewTask(object input) => (await _client.CallAsync("work-task/create", new { input })).Id();
    /// <summary>
    /// Only n from 0 to 9 gives a valid Guid; a two-digit n makes the last group 13 characters long
    /// and Parse throws.
    /// </summary>
    private static Guid Org(int n) => Guid.Parse($"3a150000-0000-0000-0000-00000000000{n}");
    /// <summary>
    /// Builds the one-element executors array accepted by create and update.
    /// </summary>
    private static object Executor(Guid id) => new[] { new { executorId = id, executorName = "李四" } };

    /// <summary>
    /// The unit of work commits in CompleteAsync before the scope is disposed; if action throws,
    /// that call is skipped and the unit of work is disposed without completing.
    /// </summary>
    private async Task<T> Db<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = _host.Services.CreateScope();
        using var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin();
        var result = await action(scope.ServiceProvider);
        await uow.CompleteAsync();
        return result;
    }

    private Task Add<T>(params T[] rows) where T : class, IEntity =>
        Db(async p => { await p.GetRequiredService<IRepository<T>>().InsertManyAsync(rows); return 0; });

    private Task<int> Count<T>(Expression<Func<T, bool>> predicate) where T : class, IEntity =>
        Db(p => p.GetRequiredService<IRepository<T>>().CountAsync(predicate));

    [Fact]
    public async Task Crud_get_fills_task_sorting_states_statistics_and_delete_goes_through_manager()
    {
        var task = await NewTask(new { assignedPersonName = "T20" });
        // old and id share a task, and creating id is expected to archive old, which the next
        // assertion checks.
        var old = await New(new { workTaskId = task });
        var id = await New(new { name = "R20", workTaskId = task, executors = Executor(U2) });
        Assert.True((await Call("get", new { id = old })).GetProperty("isArchive").GetBoolean());
        // Only one of the task's two results is counted, so archived results are left out.
        Assert.Equal(1, (await Call("get-list-count", new { input = new { workTaskId = task } })).GetInt32());
        // Works, items and points are inserted with descending SortNum so the get response can
        // show it sorts each list ascending: works[1] is SortNum 2, and items[0] and points[0] are
        // the SortNum 1 rows.
        await Add(new WorkResult { WorkTaskResultId = id, SortNum = 2, ResultStatusId = Stopped, ResultValue = "Stopped",
            Items = { new WorkResultItem { SortNum = 2 }, new WorkResultItem { SortNum = 1, ItemName = "a" } } }, new WorkResult { WorkTaskResultId = id, SortNum = 1 });
        await Add(new WorkPoint { WorkTaskResultId = id, SortNum = 2 }, new WorkPoint { WorkTaskResultId = id, SortNum = 1, Name = "p1" });
        await Add(new WorkTaskResultStatistics { WorkTaskResultId = id, WorksCount = 2 });
        await Add(new WorkTaskResultAttachment(Guid.NewGuid(), id, Guid.NewGuid(), null, null, null, "f", null));

        await Call("update", new { id, input = new { name = "R20b", workTaskId = task, executors = Executor(U2) } });
        var r = await Call("get", new { id });
        Assert.Equal("R20b", r.GetProperty("name").GetString());
        Assert.Equal("T20", r.GetProperty("workTask").GetProperty("assignedPersonName").GetString());
        Assert.Equal("p1", r.GetProperty("points")[0].GetProperty("name").GetString());
        var work = r.GetProperty("works")[1];
        Assert.Equal(2, work.GetProperty("sortNum").GetInt32());
        Assert.Equal("停机", work.GetProperty("resultStatusName").GetString());
        Assert.Equal("a", work.GetProperty("items")[0].GetProperty("itemName").GetString());
        Assert.Equal(2, r.GetProperty("workTaskResultStatistics").GetProperty("worksCount").GetInt32());
        Assert.Equal(U2, r.GetProperty("executors")[0].GetProperty("executorId").GetGuid());
        var listed = (await Call("get-list", new { input = new { keyWords = "R20b" } })).GetProperty("items")[0];
        // worksCount counts both works, and stopDeviceCount is 1 because only one work carries the
        // Stopped status.
        Assert.Equal((2, 1), (listed.GetProperty("worksCount").GetInt32(), listed.GetProperty("stopDeviceCount").GetInt32()));

        await Call("delete", new { id });
        await _client.RefusedAsync("work-task-result/get", new { id }, System.Net.HttpStatusCode.NotFound);
        // Summing both counts checks in one assertion that delete removed the attachment and the
        // statistics row along with the result.
        Assert.Equal(0, await Count<WorkTaskResultAttachment>(x => x.WorkTaskResultId == id) + await Count<WorkTaskResultStatistics>(x => x.WorkTaskResultId == id));
    }

    [Fact]
    public async Task Lists_and_count_filter_by_org_tree_executor_receive_status_time_and_flags()
    {
        // A fresh business type, added to every filter below, keeps rows from other tests out of
        // these results.
        var bt = Guid.NewGuid().ToString("N");
        var a = await New(new { businessType = bt, execDepartmentId = Org(4), status = 1, isAbnormal = true, actualStartTime = "2024-01-10", executors = Executor(Me) });
        var b = await New(new { businessType = bt, execDepartmentId = Org(6), status = 2, isDeferred = true, actualStartTime = "2024-02-10", executors = Executor(U2) });
        var c = await New(new { businessType = bt, execDepartmentId = Org(5), status = 4, isMissing = true, actualStartTime = "2024-03-10" });
        async Task Is(object filter, params Guid[] ids)
        {
            var input = JsonSerializer.SerializeToNode(filter)!.AsObject();
            input["businessType"] = bt;
            // ??= keeps a caller's sorting and otherwise sorts by ascending start time, so the
            // exact-order comparison below is deterministic.
            input["sorting"] ??= "actualStartTime";
            // The plain list and the audit list must both return the same ids in the same order
            // with a matching totalCount, and get-list-count must agree.
            foreach (var method in new[] { "get-list", "get-list-for-audit" })
            {
                var page = await Call(method, new { input });
                Assert.Equal(ids, page.GetProperty("items").EnumerateArray().Select(x => x.Id()));
                Assert.Equal(ids.Length, page.GetProperty("totalCount").GetInt32());
            }
            Assert.Equal(ids.Length, (await Call("get-list-count", new { input })).GetInt32());
        }

        await Is(new { sorting = "actualStartTime desc" }, c, b, a);
        // With includeChildOrgs, Org(2) is expected to match departments Org(4) and Org(5) but not
        // Org(6).
        await Is(new { execDepartmentId = Org(2), includeChildOrgs = true }, a, c);
        // A list of department ids matches only the listed departments themselves: no row uses
        // Org(2), so only b's Org(6) matches.
        await Is(new { execDepartmentIds = new[] { Org(2), Org(6) } }, b);
        await Is(new { execUserId = U2 }, b);
        // isReceive true returns a, whose executor is the caller Me; false returns b with executor
        // U2; c has no executors and appears in neither.
        await Is(new { isReceive = true }, a);
        await Is(new { status = 4 }, c);
        // b starts on Feb 10 and c on Mar 10, both inside the range; a starts in January.
        await Is(new { beginTime = "2024-02-01", endTime = "2024-03-31" }, b, c);
        // Both flags false exclude a, which is abnormal, and c, which is missing.
        await Is(new { isAbnormal = false, isMissing = false }, b);
        await Is(new { isReceive = false }, b);
    }

    [Fact]
    public async Task Participate_cooperate_and_grab_are_refused_by_state_and_task_type()
    {
        // The task type and status pairs pick each refusal branch: started has status 4, single
        // already has executor U2, and group has works with different executors.
        var grab = await New(new { taskType = 0, status = 3 });
        var single = await New(new { taskType = 1, status = 3, executors = Executor(U2) });
        var started = await New(new { taskType = 0, status = 4 });
        var free = await New(new { taskType = 1, status = 3 });
        var group = await New(new { taskType = 2, status = 3 });
        // w1 has an empty executor id, w2 belongs to U2 and w3 has none set; the grab on group
        // later fills w1 and w3 with Me but leaves w2 alone.
        var (w1, w2, w3) = (new WorkResult { WorkTaskResultId = group, ExecutorId = Guid.Empty }, new WorkResult { WorkTaskResultId = group, ExecutorId = U2 }, new WorkResult { WorkTaskResultId = group });
        await Add(w1, w2, w3, new WorkResult { WorkTaskResultId = free });
        object In(Guid r, Guid u) => new { input = new { workTaskResultId = r, executorId = u, executorName = "张三", teamWorkerId = Me, teamWorkerName = "T" } };

        Assert.Equal("该任务当前无法参与！", await No("participate", In(started, Me)));
        Assert.Equal("该任务为单人抢单任务，无法参与！", await No("participate", In(single, Me)));
        await Call("participate", In(grab, Me));
        // Participating twice must still leave a single executor, so a repeat call adds no
        // duplicate.
        await Call("participate", In(grab, Me));
        Assert.Single((await Call("get-executor", new { workTaskResultId = grab })).EnumerateArray());

        Assert.Equal("该任务已经开始，无法协同！", await No("cooperate", In(started, U2)));
        // Cooperating is refused when the given executor is not one of the task's executors; U2 is
        // single's executor, so the next call succeeds.
        Assert.Equal("执行人不存在，无法协助", await No("cooperate", In(single, Me)));
        await Call("cooperate", In(single, U2));
        // The repeated cooperate must still yield exactly one team worker.
        await Call("cooperate", In(single, U2));
        Assert.Equal("T", (await Call("get", new { id = single })).GetProperty("teamWorkers").EnumerateArray().Single().GetProperty("teamWorkerName").GetString());

        Assert.Equal("该任务已经开始，无法领取！", await No("grab", In(started, Me)));
        // single already has an executor, so grab is refused with a message that names that
        // executor.
        Assert.Equal("巡检任务已被[李四]抢单!", await No("grab", In(single, Me)));
        await Call("grab", In(free, Me));
        var r = await Call("get", new { id = free });
        // A successful grab moves the result to status 4 and assigns its work to the grabber.
        Assert.Equal(4, r.GetProperty("status").GetInt32());
        Assert.Equal(Me, r.GetProperty("works")[0].GetProperty("executorId").GetGuid());
        await Call("grab", In(group, Me));
        r = await Call("get", new { id = group });
        Assert.Equal(Me, r.GetProperty("executors").EnumerateArray().Single().GetProperty("executorId").GetGuid());
        Assert.Equal([Me, U2, Me], new[] { w1.Id, w2.Id, w3.Id }.Select(w => r.GetProperty("works").EnumerateArray().Single(x => x.Id() == w).GetProperty("executorId").GetGuid()));
        // After the first grab, group is treated as started, so a second grabber is refused.
        Assert.Equal("该任务已经开始，无法领取！", await No("grab", In(group, U2)));
    }

    [Fact]
    public async Task Submit_work_result_sets_items_attachments_state_and_start_time()
    {
        var id = await New(new { name = "R23" });
        // Submission looks items up by ItemId, so only this item is given one; the second item
        // stays untouched.
        var item = new WorkResultItem { ItemId = Guid.NewGuid() };
        var work = new WorkResult { WorkTaskResultId = id, Items = { item, new WorkResultItem() } };
        await Add(work);
        object Sub(Guid w, Guid i) => new { submitWorkResult = new { id = w, executorId = Me, resultStatusId = Stopped, isCompleted = true, fileTokens = "f1,f2",
            items = new[] { new { itemId = i, execTime = "2024-05-01T08:00:00", result = "ok", noteFiles = "n1" } } } };

        await Call("submit-work-result", Sub(work.Id, item.ItemId));
        await Call("submit-work-result", Sub(work.Id, item.ItemId));
        // Three rows after two identical submissions show a repeat submit adds no rows; the two
        // comma-separated file tokens and the item's note file make three.
        Assert.Equal(3, await Count<WorkTaskResultAttachment>(x => x.WorkResultId == work.Id && x.WorkTaskResultId == id));
        Assert.Equal(1, await Count<WorkTaskResultAttachment>(x => x.WorkResultItemId == item.Id && x.FileToken == "n1"));
        var w = (await Call("get", new { id })).GetProperty("works")[0];
        // The work's start time is taken from the submitted item's execTime.
        Assert.Equal("2024-05-01T08:00:00", w.GetProperty("startTime").GetString());
        Assert.Equal("停机", w.GetProperty("resultStatusName").GetString());
        Assert.Equal("ok", w.GetProperty("items").EnumerateArray().Single(x => x.Id() == item.Id).GetProperty("result").GetString());
        Assert.Equal("提交对象不存在！", await No("submit-work-result", Sub(Guid.NewGuid(), item.ItemId)));
        // The message for an unknown item id has a varying prefix, so only its fixed ending is
        // compared.
        Assert.EndsWith("]不存在！", await No("submit-work-result", Sub(work.Id, Guid.NewGuid())));
    }

    [Fact]
    public async Task Draft_approval_starts_only_with_a_flow_and_callbacks_complete_or_reject()
    {
        // Both drafts have a workflow key; a third result without one, made below, is refused by
        // both submit paths.
        var id = await New(new { status = 0, workflowKey = "k" });
        var other = await New(new { status = 0, workflowKey = "k" });
        object Back(Guid r, string end) => new { input = new { businessId = r.ToString(), endEventName = end } };
        int Status(JsonElement r) => r.GetProperty("status").GetInt32();

        await Call("submit-work-result-flowable", new { id });
        // Submitting through the flow moves the draft to status 6.
        Assert.Equal(6, Status(await Call("get", new { id })));
        await Call("workflow-callback", Back(id, "驳回"));
        // This workflow callback end event returns the result to status 0, so it can be submitted
        // again.
        Assert.Equal(0, Status(await Call("get", new { id })));
        await Call("create-work-result", new { id });
        await Call("approval-callback", Back(id, "通过"));
        var done = await Call("get", new { id });
        Assert.Equal(7, Status(done));
        // After the second round is approved the status is 7 and two process tasks are listed, one
        // per round.
        Assert.Equal(2, done.GetProperty("processTaskDtos").GetArrayLength());
        Assert.Equal("当前状态无法提交!", await No("submit-work-result-flowable", new { id }));
        Assert.Equal("当前状态无法提交!", await No("create-work-result", new { id }));

        await Call("create-work-result", new { id = other });
        await Call("approval-callback", Back(other, "拒绝"));
        // This approval callback end event sets status 4, and the workflow callback that follows
        // leaves it unchanged.
        Assert.Equal(4, Status(await Call("get", new { id = other })));
        await Call("workflow-callback", Back(other, "通过"));
        Assert.Equal(4, Status(await Call("get", new { id = other })));
        var none = await New(new { status = 0 });
        Assert.Equal("提交流程未配置!", await No("create-work-result", new { id = none }));
        Assert.Equal("提交流程未配置!", await No("submit-work-result-flowable", new { id = none }));
    }

    [Fact]
    public async Task Submit_with_business_data_creates_the_result_and_starts_its_approval()
    {
        var (task, record, auditor) = (await NewTask(new { assignedPersonName = "T25", actualStartTime = "2024-06-01T08:00:00" }), new WorkTaskRecord { AssignedPersonName = "R25" }, Guid.NewGuid());
        await Add(record);
        // With canBeCreate true the source id must be an existing work task; with false it must be
        // an existing task record, which is why record is seeded through the repository.
        object Sub(Guid source, bool create) => new { submitWorkTaskResult = new { id = Guid.NewGuid(), taskRecordId = source, canBeCreate = create,
            businessData = new { hasTaskPostpempent = true, variables = new { flow_nextNodeCandidateUserIds = auditor.ToString() } },
            submitWorkResults = new[] { new { id = Guid.NewGuid(), resultProperty = "P" } } } };

        await Call("submit", Sub(task, true));
        await Call("submit", Sub(record.Id, false));
        // The auditor matches the candidate-user variable sent in businessData, and sorting by
        // assigned person name puts R25 before T25.
        var input = new { flowableBusinessType = "TaskResult", auditor, includeDetails = true, sorting = "assignedPersonName" };
        var found = (await Call("get-list-for-audit", new { input })).GetProperty("items").EnumerateArray().ToList();
        Assert.Equal(["R25", "T25"], found.Select(x => x.GetProperty("assignedPersonName").GetString()));
        // The task-based result copies the task's actual start time.
        Assert.Equal("2024-06-01T08:00:00", found[1].GetProperty("actualStartTime").GetString());
        // Both results are expected at status 6, marked deferred from hasTaskPostpempent, and
        // carrying the submitted work property.
        Assert.All(found, x => Assert.Equal((6, true, "P"), (x.GetProperty("status").GetInt32(), x.GetProperty("isDeferred").GetBoolean(),
            x.GetProperty("works")[0].GetProperty("workResultProperty").GetString())));
        var (id, work) = (found[0].Id(), found[0].GetProperty("works")[0].Id());
        var file = JsonSerializer.Serialize(new { businessId = "b", fileUploadId = Guid.NewGuid(), fileName = "a.jpg" });
        // Resubmitting with existing ids updates the work in place and stores the file as a
        // work-result attachment keyed by the work id.
        await Call("submit", new { submitWorkTaskResult = new { id, submitWorkResults = new[] { new { id = work, resultProperty = "Q", valueFile = file, isImageAlert = true } } } });
        Assert.Equal("Q", (await Call("get", new { id })).GetProperty("works")[0].GetProperty("workResultProperty").GetString());
        Assert.Equal(1, await Count<WorkResultAttachment>(x => x.AttachmentId == work && x.IsImageAlert == true));

        // An unknown source id is refused with a different message depending on canBeCreate.
        Assert.Equal("工单记录不存在，无法创建!", await No("submit", Sub(Guid.NewGuid(), true)));
        Assert.Equal("工单记录不存在!", await No("submit", Sub(Guid.NewGuid(), false)));
    }

    [Fact]
    public async Task Attachment_executor_and_cached_reads()
    {
        var id = await New(new { executors = Executor(U2) });
        Assert.Equal(U2, (await Call("get-executor", new { workTaskResultId = id }))[0].GetProperty("executorId").GetGuid());
        var file = new WorkTaskResultAttachment(Guid.NewGuid(), id, Guid.NewGuid(), null, null, null, "f26", null);
        await Add(file);
        await Call("delete-attachment", new { attachmentId = file.Id });
        Assert.Equal(0, await Count<WorkTaskResultAttachment>(x => x.Id == file.Id));

        var statistics = new WorkTaskResultStatistics { WorkTaskResultId = id, ItemsCount = 5 };
        var task = await NewTask(new { assignedPersonName = "T26" });
        await Add(statistics);
        Assert.Equal(5, (await Call("get-work-task-result-statistics", new { workTaskResultId = id })).GetProperty("itemsCount").GetInt32());
        Assert.Equal("T26", (await Call("get-work-task", new { id = task })).GetProperty("assignedPersonName").GetString());
        // The raw SQL changes both rows outside the application, so the unchanged values returned
        // next can only come from values cached by the first reads.
        await Db(async p => await (await p.GetRequiredService<IDbContextProvider<SopWorkDbContext>>().GetDbContextAsync()).Database.ExecuteSqlRawAsync(
            "UPDATE WorkTask SET AssignedPersonName = 'X' WHERE AssignedPersonName = 'T26'; UPDATE WorkTaskResultStatistics SET ItemsCount = 9 WHERE ItemsCount = 5"));
        Assert.Equal(5, (await Call("get-work-task-result-statistics", new { workTaskResultId = id })).GetProperty("itemsCount").GetInt32());
        Assert.Equal("T26", (await Call("get-work-task", new { id = task })).GetProperty("assignedPersonName").GetString());
    }

    [Fact]
    public async Task Changed_work_task_refreshes_its_cached_dto()
    {
        var id = await NewTask(new { assignedPersonName = "A32" });
        Assert.Equal("A32", (await Call("get-work-task", new { id })).GetProperty("assignedPersonName").GetString());
        // An update through the work-task endpoint must refresh the cached DTO, unlike the raw SQL
        // change in the previous test.
        await _client.CallAsync("work-task/update", new { id, input = new { assignedPersonName = "B32" } });
        Assert.Equal("B32", (await Call("get-work-task", new { id })).GetProperty("assignedPersonName").GetString());
        await _client.CallAsync("work-task/delete", new { id });
        // After the task is deleted, the read returns a JSON null rather than being refused.
        Assert.Equal(JsonValueKind.Null, (await Call("get-work-task", new { id })).ValueKind);
    }
}
