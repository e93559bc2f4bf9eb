/*
 * Tests tenant-scoped settings, the sample endpoints and the daily statistic job against the
 * in-memory host. The settings and sample checks go only through the HTTP helpers. The statistic
 * test writes task results straight into the repository inside one DI scope, triggers the job over
 * HTTP, and then reads the statistics and the updated result back in a new scope.
 */
using System.Net;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.SopWork.WorkResults;
using Microsoft.Extensions.DependencyInjection;

namespace Jalrinix.SopWork.Tests;

public class SettingsAndSampleTests : IClassFixture<SopWorkHost>
{
    private readonly SopWorkHost _host;

    public SettingsAndSampleTests(SopWorkHost host) => _host = host;

    /// <summary>
    /// Every call returns a signed-in client with a new random tenant id, so two clients made here
    /// read and write separate settings.
    /// </summary>
    private HttpClient Tenant()
    {
        var client = _host.User();
        client.DefaultRequestHeaders.Add("X-Tenant-Id", Guid.NewGuid().ToString());
        return client;
    }

    [Fact]
    public async Task Settings_fall_back_to_defaults_and_are_kept_per_tenant()
    {
        // {0} takes get or set, which gives routes such as
        // sop-work-settings/get-event-push-setting. Defaults are compared as raw JSON text, so the
        // order and casing of properties matter as well as their values.
        const string push = "sop-work-settings/{0}-event-push-setting", task = "sop-work-settings/{0}-work-task-result-setting";
        const string pushDefault = """{"pushEventImportanceLevels":"","autoPushEvent":false,"pushEventAfterAudited":false,"assignOrganizationUnit":false}""";
        const string taskDefault = """{"isNeedExecutorAllOver":false,"reDoAfterReject":false}""";
        var a = Tenant(); var b = Tenant();
        Assert.Equal(pushDefault, (await a.CallAsync(string.Format(push, "get"))).GetRawText());
        Assert.Equal(taskDefault, (await a.CallAsync(string.Format(task, "get"))).GetRawText());
        // Fields left out of a set input keep their defaults, so pushEventAfterAudited and
        // isNeedExecutorAllOver still read false afterwards.
        await a.CallAsync(string.Format(push, "set"), new { input = new { pushEventImportanceLevels = "1,2", autoPushEvent = true, assignOrganizationUnit = true } });
        await a.CallAsync(string.Format(task, "set"), new { input = new { reDoAfterReject = true } });
        Assert.Equal("""{"pushEventImportanceLevels":"1,2","autoPushEvent":true,"pushEventAfterAudited":false,"assignOrganizationUnit":true}""",
            (await a.CallAsync(string.Format(push, "get"))).GetRawText());
        Assert.Equal("""{"isNeedExecutorAllOver":false,"reDoAfterReject":true}""", (await a.CallAsync(string.Format(task, "get"))).GetRawText());
        // Tenant b never set anything, so it must still read the defaults after tenant a's
        // changes.
        Assert.Equal(pushDefault, (await b.CallAsync(string.Format(push, "get"))).GetRawText());
        Assert.Equal(taskDefault, (await b.CallAsync(string.Format(task, "get"))).GetRawText());
    }

    [Fact]
    public async Task Sample_values_need_a_signed_in_user()
    {
        Assert.Equal(42, (await _host.User().CallAsync("sample/get")).GetProperty("value").GetInt32());
        Assert.Equal(42, (await _host.User().CallAsync("sample/get-authorized")).GetProperty("value").GetInt32());
        // CreateClient adds no user headers, so this call is anonymous; the 401 body must also
        // carry error.message for RefusedAsync to read.
        await _host.CreateClient().RefusedAsync("sample/get-authorized", null, HttpStatusCode.Unauthorized);
    }

    [Fact]
    public async Task Statistic_runs_the_three_jobs_over_the_results_started_that_day()
    {
        var day = new DateTime(2025, 3, 5);
        // Only the first item holds a number above its Maximum (5 against 3), the second has an
        // execution time and a level, the third is within range and the last is empty; the
        // expected totals are 4 items, 3 executed and 2 abnormal.
        var items = new List<WorkResultItem>
        {
            new() { Result = "5", DataType = ExtendPropertyDataTypes.Number, Maximum = 3 },
            new() { ExecTime = day, Level = 1 },
            new() { Result = "1", DataType = ExtendPropertyDataTypes.Number, Maximum = 3 },
            new()
        };
        // This result started at 9:00 on the day and has one completed and one open work, which
        // gives 2 works and 1 completed. The second result starts the next day and must be left
        // out.
        var result = new WorkTaskResult { ActualStartTime = day.AddHours(9), IsCompleted = true, Works = { new() { IsCompleted = true, Items = items }, new() } };
        using (var scope = _host.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IWorkTaskResultRepository>()
                .InsertManyAsync([result, new WorkTaskResult { ActualStartTime = day.AddDays(1), Works = { new() } }], true);
        }
        // begin is 15:00, later than the first result's start, yet that result is counted and
        // StatisticTime is the bare day, so the job covers the whole calendar day of begin.
        await _host.User().CallAsync("sample/statistic", new { begin = day.AddHours(15) });
        using (var scope = _host.Services.CreateScope())
        {
            var s = Assert.Single(await scope.ServiceProvider.GetRequiredService<IWorkTaskResultStatisticsRepository>().GetListAsync());
            Assert.Equal((result.Id, day, 2, 1, 4, 3, 2), (s.WorkTaskResultId, s.StatisticTime, s.WorksCount, s.CompletedWorksCount, s.ItemsCount, s.ExecutedItemsCount, s.AbnormalItemsCount));
            var saved = await scope.ServiceProvider.GetRequiredService<IWorkTaskResultRepository>().GetAsync(result.Id);
            Assert.True(saved.IsAbnormal && saved.IsMissing);
            var work = saved.Works.Single(x => x.IsCompleted);
            Assert.Equal((4, 3, 2), (work.ObjectResultCount, work.ObjectCompletedCount, work.ObjectAbnormalCount));
        }
    }
}
