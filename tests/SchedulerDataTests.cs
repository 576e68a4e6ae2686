/*
 * Drives the SchedulerData endpoints over HTTP and checks them against the Quartz scheduler
 * resolved from the same host's services. Two small jobs give known outcomes: one blocks until the
 * test releases it, and the other always throws. Get reads the response wrapper. WaitForData polls
 * it until a condition holds, because the counts change on scheduler threads and not on the
 * test's. Run schedules a job to fire once, straight away.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl.AdoJobStore;
using SYRORIX.TaskScheduler.Common.MAUI;
using TorviLix.Utilities.Http;

namespace SYRORIX.TaskScheduler.Tests;

public class SchedulerDataTests
{
    /// <summary>
    /// Case-insensitive matching lets the camel-case JSON names fill the PascalCase DTO properties.
    /// </summary>
    static readonly System.Text.Json.JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    public class BlockingJob : IJob
    {
        /// <summary>
        /// This is static so that the job instance Quartz creates reaches the same source the test
        /// completes; each test must assign a fresh one before it runs the job.
        /// </summary>
        public static TaskCompletionSource Release = new();
        /// <summary>
        /// WaitAsync faults the job after 30 seconds if the test never releases it, so a failing
        /// test cannot hold a scheduler thread indefinitely.
        /// </summary>
        public Task Execute(IJobExecutionContext context) => Release.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    public class ThrowingJob : IJob
    {
        public Task Execute(IJobExecutionContext context) => throw new InvalidOperationException("broken");
    }

    static async Task<ResponseContent<T>> Get<T>(HttpClient client, string url)
    {
        var response = await client.GetAsync("api/" + url);
        return JsonSerializer.Deserialize<ResponseContent<T>>(await response.Content.ReadAsStringAsync(), Json)!;
    }

    /// <summary>
    /// Polls every 100 ms for at most 20 seconds, then asserts with the last data serialized into
    /// the message, so a timed-out wait shows what the counts actually were.
    /// </summary>
    static async Task<SchedulerDataDTO> WaitForData(HttpClient client, Func<SchedulerDataDTO, bool> until)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        var data = (await Get<SchedulerDataDTO>(client, "SchedulerData/GetData")).Content;
        while (!until(data) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
            data = (await Get<SchedulerDataDTO>(client, "SchedulerData/GetData")).Content;
        }
        Assert.True(until(data), JsonSerializer.Serialize(data));
        return data;
    }

    static async Task<IScheduler> Scheduler(ServiceFactory factory) =>
        await factory.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();

    /// <summary>
    /// Each job is keyed by its type name, and its trigger has no schedule, so it fires once,
    /// immediately.
    /// </summary>
    static Task Run<T>(IScheduler scheduler) where T : IJob =>
        scheduler.ScheduleJob(JobBuilder.Create<T>().WithIdentity(typeof(T).Name).Build(), TriggerBuilder.Create().StartNow().Build());

    [Fact]
    public async Task GetDataCountsRunningExecutedAndFailedJobs()
    {
        using var factory = new ServiceFactory();
        var client = factory.CreateClient();
        var scheduler = await Scheduler(factory);
        // Reset, because an earlier test may already have completed the static source.
        BlockingJob.Release = new();

        var data = (await Get<SchedulerDataDTO>(client, "SchedulerData/GetData")).Content;
        // FailedJobs is compared as text because the DTO carries it as a string, unlike the other
        // two counts.
        Assert.Equal((0, "0", 0), (data.ExecutedJobs, data.FailedJobs, data.ExecutingJobs));
        Assert.Equal(Environment.MachineName, data.MachineName);
        Assert.True(data.MetaData.Started);
        Assert.Equal(typeof(JobStoreTX).FullName, data.MetaData.JobStoreType);
        Assert.Equal(scheduler.SchedulerInstanceId, data.MetaData.SchedulerInstanceId);

        await Run<BlockingJob>(scheduler);
        // Quartz counts a job as executed when it starts.
        await WaitForData(client, x => x.ExecutingJobs == 1 && x.ExecutedJobs == 1);
        BlockingJob.Release.SetResult();
        // After the release, the executed count stays at 1 while the executing count drops to 0,
        // so completion does not count the job a second time.
        data = await WaitForData(client, x => x.ExecutedJobs == 1 && x.ExecutingJobs == 0);
        Assert.Equal("0", data.FailedJobs);

        await Run<ThrowingJob>(scheduler);
        // A job that throws still counts as executed, bringing the total to 2, and it also records
        // the first failure.
        await WaitForData(client, x => x.ExecutedJobs == 2 && x.FailedJobs == "1");
    }

    [Fact]
    public async Task StandbyThenStartFlipsInStandbyMode()
    {
        using var factory = new ServiceFactory();
        var client = factory.CreateClient();
        // The hosted service may still be starting the scheduler, which would end a standby. Quartz
        // marks it started before it leaves standby, so wait for the latter.
        var scheduler = await Scheduler(factory);
        // At most 200 waits of 50 ms, which is about 10 seconds.
        for (var i = 0; i < 200 && scheduler.InStandbyMode; i++)
            await Task.Delay(50);

        Assert.True((await Get<bool>(client, "SchedulerData/Standby")).Content);
        Assert.True((await Get<SchedulerDataDTO>(client, "SchedulerData/GetData")).Content.MetaData.InStandbyMode);
        // Start must report success and also take the scheduler out of standby, which the next
        // GetData shows.
        Assert.True((await Get<bool>(client, "SchedulerData/Start")).Content);
        Assert.False((await Get<SchedulerDataDTO>(client, "SchedulerData/GetData")).Content.MetaData.InStandbyMode);
    }

    [Fact]
    public async Task PauseAllPausesEveryTriggerAndResumeAllResumesThem()
    {
        using var factory = new ServiceFactory();
        var client = factory.CreateClient();
        var scheduler = await Scheduler(factory);
        // StoreDurably lets the job be stored with no trigger, and the triggers start an hour out
        // so the throwing job never fires during the test.
        var job = JobBuilder.Create<ThrowingJob>().WithIdentity("Later").StoreDurably().Build();
        await scheduler.AddJob(job, true);
        // Keys in two different groups show that PauseAll and ResumeAll reach beyond a single
        // group.
        var keys = new[] { new TriggerKey("a", "one"), new TriggerKey("b", "two") };
        foreach (var key in keys)
            await scheduler.ScheduleJob(TriggerBuilder.Create().WithIdentity(key).ForJob(job).StartAt(DateTimeOffset.UtcNow.AddHours(1)).Build());

        Assert.True((await Get<bool>(client, "SchedulerData/PauseAll")).Content);
        foreach (var key in keys)
            Assert.Equal(TriggerState.Paused, await scheduler.GetTriggerState(key));

        Assert.True((await Get<bool>(client, "SchedulerData/ResumeAll")).Content);
        foreach (var key in keys)
            Assert.Equal(TriggerState.Normal, await scheduler.GetTriggerState(key));
    }

    [Fact]
    public async Task ShutdownShutsTheSchedulerDown()
    {
        using var factory = new ServiceFactory();
        var client = factory.CreateClient();
        var scheduler = await Scheduler(factory);

        Assert.True((await Get<bool>(client, "SchedulerData/Shutdown")).Content);
        // The flag is read on the instance from the host's services, so the endpoint must have
        // shut down that same scheduler.
        Assert.True(scheduler.IsShutdown);
    }
}
