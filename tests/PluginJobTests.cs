/*
 * Exercises the scheduler service's HTTP API through HttpUtil against one Kestrel-hosted service
 * shared by the class fixture. Each test's constructor also stores a durable second job, OtherJob,
 * so listings cover a job without a display name. The Trigger helper builds one DTO carrying every
 * trigger kind's settings and all seven option values; ClientPageTests reuses it. Tests post
 * triggers, read them back through the API and the live Quartz scheduler, and poll history or
 * output files for job runs. The last test sends a UDP Ping straight to the discovery port.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using SYRORIX.TaskScheduler.Common.MAUI;
using SYRORIX.TaskScheduler.Plugins;
using TorviLix.Utilities.Http;

namespace SYRORIX.TaskScheduler.Tests;

/// <summary>
/// The API through HttpUtil against one licensed service that loaded the example plugin from its
/// Plugins folder; OtherJob is a second stored job without a JobName. The service runs on Kestrel
/// and is called at 127.0.0.1, so a server error comes back as a 500 as in a real run (the test
/// server would throw it into the test instead).
/// </summary>
public class PluginJobTests : IClassFixture<PluginJobTests.Service>
{
    /// <summary>
    /// Runs on Kestrel so the API can be reached over a real socket at 127.0.0.1.
    /// </summary>
    public class Service : ServiceFactory
    {
        public Service() => UseKestrel();
    }

    /// <summary>
    /// Does nothing, and has no JobName, so listings fall back to its key name.
    /// </summary>
    public class OtherJob : IJob
    {
        public Task Execute(IJobExecutionContext context) => Task.CompletedTask;
    }

    /// <summary>
    /// Unlike the client tests, these paths carry the "api/" prefix themselves.
    /// </summary>
    const string AddTrigger = "api/Scheduler/AddTrigger";
    readonly Service _service;
    readonly HttpUtil _http;
    /// <summary>
    /// Static, so one folder is shared by every test in the class. Output files are named after
    /// their triggers, so names must differ per test.
    /// </summary>
    static readonly string _folder = Directory.CreateTempSubdirectory("syrorix-values").FullName;

    public PluginJobTests(Service service)
    {
        _service = service;
        // Only the port of CreateClient's address is reused; requests go over the network to
        // 127.0.0.1.
        _http = new HttpUtil(new HttpClient { BaseAddress = new($"http://127.0.0.1:{service.CreateClient().BaseAddress!.Port}/") });
        var scheduler = service.Services.GetRequiredService<ISchedulerFactory>().GetScheduler().Result;
        // Replace is true, so re-adding the job for each test does not fail. StoreDurably is
        // needed because Quartz does not keep a job that has no triggers unless it is durable.
        scheduler.AddJob(JobBuilder.Create<OtherJob>().WithIdentity(nameof(OtherJob)).StoreDurably().Build(), true).Wait();
    }

    /// <summary>
    /// Every trigger kind's section is filled, so any TriggerType picks up its own settings.
    /// Misfire defaults to null, and Members selects only B1 with AllMembers false.
    /// </summary>
    internal static AddTriggerDTO Trigger(string name, TriggerType type, string folder, int? misfire = null, string job = "WriteValuesJob") => new()
    {
        Name = name,
        IsNew = true,
        Job = job,
        TriggerType = type,
        MisfireInstruction = misfire,
        MapData =
        {
            new() { Name = "Text", Value = "hi" }, new() { Name = "Number", Value = 3 }, new() { Name = "Ratio", Value = 2.5 },
            new() { Name = "Flag", Value = true }, new() { Name = "Folder", Value = folder }, new() { Name = "CadJob", Value = "Beam" },
            new() { Name = "Members", Value = new JobMembersData { AllMembers = false, PieceMarks = { "B1" } } },
        },
        SimpleTrigger = new() { RepeatInterval = 5, Unit = RepeatUnit.Minute, RepeatCount = 2 },
        DailyTrigger = new() { StartTime = new(8, 0, 0), EndTime = new(17, 0, 0), RepeatInterval = 30, Unit = RepeatUnit.Minute, DaysOfWeek = new() { Days = { DayOfWeek.Monday, DayOfWeek.Friday } } },
        DailyCronTrigger = new() { CronExpression = "0 30 14 ? * MON,WED *" },
        CronTrigger = new() { CronExpression = "0 0 3 * * ?" },
    };

    Task<ResponseContent<AddTriggerDTO>> GetTrigger(string name) => _http.GetRequest<AddTriggerDTO>("api/Trigger/GetTrigger", new QueryStringParam("triggerName", name));

    [Fact]
    public async Task JobsAreListedUnderTheirJobNameAndTheirParametersWithDefaults()
    {
        // Jobs are listed by key, each with a display name.
        var jobs = (await _http.GetRequest<List<QuartzJobDTO>>("api/Scheduler/GetJobs")).Content;
        Assert.Equal("Write Values", jobs.Single(x => x.Name == "WriteValuesJob").DisplayName);
        Assert.Equal(nameof(OtherJob), jobs.Single(x => x.Name == nameof(OtherJob)).DisplayName);

        var parameters = (await _http.GetRequest<List<JobParameter>>("api/Scheduler/GetJobParameters", new QueryStringParam("jobName", "WriteValuesJob"))).Content;
        // Parameters come back in declaration order with defaults as text; only Folder is
        // required.
        Assert.Equal(new (JobParameterType, string, string, bool)[]
        {
            (JobParameterType.String, "Text", "Hello", false), (JobParameterType.Integer, "Number", "0", false), (JobParameterType.Double, "Ratio", "0", false),
            (JobParameterType.Boolean, "Flag", "False", false), (JobParameterType.Directory, "Folder", "", true), (JobParameterType.Job, "CadJob", "", false),
            (JobParameterType.JobMembers, "Members", "{\"AllMembers\":true,\"NoDummyMaterialsExceptConcrete\":false,\"NoDummyMaterialsExceptJoists\":false,\"PieceMarks\":[]}", false),
        }, parameters.Select(x => (x.Type, x.Name, $"{x.Value}", x.IsRequired)));

        var unknown = await _http.GetRequest<List<JobParameter>>("api/Scheduler/GetJobParameters", new QueryStringParam("jobName", "NoSuchJob"));
        // An unknown job yields 400 with no content.
        Assert.Equal((HttpStatusCode.BadRequest, null), (unknown.Status, unknown.Content));
    }

    /// <summary>
    /// Each row is a trigger kind, a misfire choice and the Quartz value expected to be stored, or
    /// null when the kind must refuse it. For example, Simple with FireNow stores 1.
    /// </summary>
    [Theory]
    [InlineData(TriggerType.Simple, MisfireType.IgnoreMisfirePolicy, -1)]
    [InlineData(TriggerType.Simple, MisfireType.FireNow, 1)]
    [InlineData(TriggerType.Simple, MisfireType.NowWithExistingCount, 2)]
    [InlineData(TriggerType.Simple, MisfireType.NowWithRemainingCount, 3)]
    [InlineData(TriggerType.Simple, MisfireType.NextWithExistingCount, 5)]
    [InlineData(TriggerType.Simple, (MisfireType)4, null)]
    [InlineData(TriggerType.DailyTime, MisfireType.FireAndProceed, 1)]
    [InlineData(TriggerType.DailyTime, MisfireType.DoNothing, 2)]
    [InlineData(TriggerType.DailyTime, MisfireType.IgnoreMisfirePolicy, null)]
    [InlineData(TriggerType.Daily, MisfireType.FireAndProceed, 1)]
    [InlineData(TriggerType.Daily, MisfireType.DoNothing, 2)]
    [InlineData(TriggerType.Daily, MisfireType.IgnoreMisfirePolicy, -1)]
    [InlineData(TriggerType.Daily, MisfireType.NowWithRemainingCount, null)]
    [InlineData(TriggerType.Cron, MisfireType.FireAndProceed, 1)]
    [InlineData(TriggerType.Cron, MisfireType.DoNothing, 2)]
    [InlineData(TriggerType.Cron, MisfireType.IgnoreMisfirePolicy, null)]
    public async Task AddTriggerStoresEachKindWithItsMisfireChoicesAndRefusesOthers(TriggerType type, MisfireType misfire, int? stored)
    {
        // The name includes both kind and value, so every row adds its own trigger.
        var name = $"misfire-{type}-{(int)misfire}";
        var reply = await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, Trigger(name, type, _folder, (int)misfire));

        // A refused value throws in the controller: HttpUtil's POST reports the 500 without errors.
        Assert.Equal(stored == null ? (HttpStatusCode.InternalServerError, false) : (HttpStatusCode.OK, true), (reply.Status, reply.Content));
        var scheduler = await _service.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
        // A refused trigger is absent, so the lookup gives null, which matches a null expectation.
        Assert.Equal(stored, (await scheduler.GetTrigger(new TriggerKey(name)))?.MisfireInstruction);
    }

    [Fact]
    public async Task TriggersReadBackWithTheirFields()
    {
        // All three are added with FireNow, stored as 1.
        foreach (var type in new[] { TriggerType.Simple, TriggerType.DailyCron, TriggerType.DailyInterval })
            Assert.True((await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, Trigger($"read-{type}", type, _folder, (int)MisfireType.FireNow))).Content);

        var simple = (await GetTrigger("read-Simple")).Content;
        Assert.Equal((TriggerType.Simple, "Write Values", 1, 5, RepeatUnit.Minute, 2, false),
            (simple.TriggerType, simple.Job, simple.MisfireInstruction, simple.SimpleTrigger!.RepeatInterval, simple.SimpleTrigger.Unit, simple.SimpleTrigger.RepeatCount, simple.SimpleTrigger.RepeatForever));
        var folder = simple.MapData.Single(x => x.Name == "Folder");
        // All seven options come back, and Folder is typed as Directory.
        Assert.Equal((7, JobParameterType.Directory, _folder), (simple.MapData.Count, folder.Type, $"{folder.Value}"));

        var cron = (await GetTrigger("read-DailyCron")).Content;
        // The execution time is derived from the cron fields minutes 30 and hours 14.
        Assert.Equal((TriggerType.DailyCron, "0 30 14 ? * MON,WED *", new TimeSpan(14, 30, 0)), (cron.TriggerType, cron.DailyCronTrigger!.CronExpression, cron.DailyCronTrigger.ExecutionTime));
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Wednesday }, cron.DailyCronTrigger.DaysOfWeek.Days);

        var daily = (await GetTrigger("read-DailyInterval")).Content.DailyTrigger!;
        // A DailyInterval trigger reads back as repeating forever, in the machine's local zone.
        Assert.Equal((new TimeSpan(8, 0, 0), new TimeSpan(17, 0, 0), 30, RepeatUnit.Minute, true, TimeZoneInfo.Local.Id),
            (daily.StartTime, daily.EndTime, daily.RepeatInterval, daily.Unit, daily.RepeatForever, daily.TimeZone!.Id));
        // Sorted because the days may come back in another order.
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, daily.DaysOfWeek.Days.Order());

        var missing = await GetTrigger("no-such-trigger");
        Assert.Equal((HttpStatusCode.BadRequest, null), (missing.Status, missing.Content));
    }

    [Fact]
    public async Task CronTriggersHaveNoDetailViewSoHttpUtilGetReportsTheServerError()
    {
        await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, Trigger("plain-cron", TriggerType.Cron, _folder));

        var reply = await GetTrigger("plain-cron");
        // A Cron trigger has no detail view; the server fails and HttpUtil reports the 500 under
        // its status text.
        Assert.Equal((HttpStatusCode.InternalServerError, null), (reply.Status, reply.Content));
        Assert.Equal("Internal Server Error", reply.Errors.Keys.Single());
    }

    [Fact]
    public async Task TriggerListFlagsTheFirstTriggerOfEachJob()
    {
        // Two triggers on one job and one on OtherJob; earlier tests' triggers are also in the
        // shared scheduler.
        foreach (var (name, job) in new[] { ("list-a", "WriteValuesJob"), ("list-b", "WriteValuesJob"), ("list-c", nameof(OtherJob)) })
            await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, Trigger(name, TriggerType.DailyCron, _folder, job: job));

        var list = (await _http.GetRequest<List<TriggerDTO>>("api/Trigger/GetTriggers")).Content;
        // Distinct and Where both keep list order, so this demands exactly one flagged trigger per
        // job, in the order the jobs first appear.
        Assert.Equal(list.Select(x => x.JobKey).Distinct(), list.Where(x => x.JobHeaderSeparator).Select(x => x.JobKey));
        // JobKey is "group.name", and JobName falls back to the key name when a job has no display
        // name.
        Assert.Equal(new[] { ("DEFAULT.WriteValuesJob", "Write Values"), ("DEFAULT.OtherJob", "OtherJob") },
            list.Where(x => x.TriggerName is "list-b" or "list-c").Select(x => (x.JobKey, x.JobName)).OrderDescending());
    }

    [Fact]
    public async Task CheckNameDeleteTriggerAndEditingADeletedTriggerIsRefused()
    {
        await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, Trigger("to-delete", TriggerType.DailyCron, _folder));
        var name = new QueryStringParam("name", "to-delete");
        var triggerName = new QueryStringParam("triggerName", "to-delete");

        // CheckName answers true only when the name is free.
        Assert.False((await _http.GetRequest<bool>("api/Trigger/CheckName", name)).Content);
        var deleted = await _http.DeleteRequest<bool>("api/Trigger/DeleteTrigger", triggerName);
        Assert.Equal((HttpStatusCode.OK, true), (deleted.Status, deleted.Content));
        Assert.True((await _http.GetRequest<bool>("api/Trigger/CheckName", name)).Content);
        var again = await _http.DeleteRequest<bool>("api/Trigger/DeleteTrigger", triggerName);
        // A second delete finds nothing and answers 400 with false.
        Assert.Equal((HttpStatusCode.BadRequest, false), (again.Status, again.Content));

        var edit = Trigger("to-delete", TriggerType.DailyCron, _folder);
        (edit.IsNew, edit.OldName, edit.OldGroup) = (false, "to-delete", "DEFAULT");
        var edited = await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, edit);
        Assert.Equal((HttpStatusCode.BadRequest, false), (edited.Status, edited.Content));
    }

    [Fact]
    public async Task SimpleTriggerRunsTheExampleJobWithItsValuesAndHistoryShowsSuccessAndFailure()
    {
        var ok = Trigger("runs", TriggerType.Simple, _folder);
        // A repeat count of 0 makes the trigger fire exactly once.
        ok.SimpleTrigger!.RepeatCount = 0;
        Assert.True((await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, ok)).Content);
        // Points at a folder that does not exist, so this run is expected to fail.
        Assert.True((await _http.PostRequest<bool, AddTriggerDTO>(AddTrigger, Trigger("throws", TriggerType.Simple, Path.Combine(_folder, "missing")))).Content);
        // A job of another group, deleted once its only trigger has fired.
        var scheduler = await _service.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
        await scheduler.ScheduleJob(JobBuilder.Create<OtherJob>().WithIdentity("once", "other").Build(), TriggerBuilder.Create().WithIdentity("once", "other").StartNow().Build());

        List<HistoryItemDTO> runs = new();
        // Polls up to 100 times, 100 ms apart (the delay sits in the loop's step), until three
        // non-stale entries for these triggers appear.
        for (var i = 0; i < 100 && runs.Count(x => x.State != HistoryStateType.Stale) < 3; i++, await Task.Delay(100))
            runs = (await _http.GetRequest<List<HistoryItemDTO>>("api/History/GetHistory")).Content.Where(x => x.TriggerName is "runs" or "throws" or "once").ToList();

        // Tuples sort field by field, so the order does not depend on run timing. The other-group
        // job shows its key name.
        Assert.Equal(new[] { ("DEFAULT", "Write Values", "runs", HistoryStateType.Success), ("DEFAULT", "Write Values", "throws", HistoryStateType.Fail), ("other", "once", "once", HistoryStateType.Success) },
            runs.Select(x => (x.JobGroup, x.JobName, x.TriggerName, x.State)).Order());
        Assert.Equal(new[] { "CadJob=Beam", "Flag=True", $"Folder={_folder}", "Members={\"AllMembers\":false,\"NoDummyMaterialsExceptConcrete\":false,\"NoDummyMaterialsExceptJoists\":false,\"PieceMarks\":[\"B1\"]}",
            "Number=3", "Ratio=2.5", "Text=hi", "__interal__.JobType=2" }, File.ReadAllLines(Path.Combine(_folder, "runs.txt")));
    }

    [Fact]
    public async Task DiscoveryPortAnswersPingWithPong()
    {
        // Port 0 binds any free loopback port for the reply.
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var discovery = new IPEndPoint(IPAddress.Loopback, _service.DiscoveryPort);
        await udp.SendAsync(Encoding.ASCII.GetBytes("Ping"), discovery);

        // The token cancels the receive after 5 seconds if no reply comes.
        var reply = await udp.ReceiveAsync(new CancellationTokenSource(5000).Token);
        // The reply must come from the discovery endpoint itself.
        Assert.Equal(("Pong", discovery), (Encoding.ASCII.GetString(reply.Buffer), reply.RemoteEndPoint));
    }
}
