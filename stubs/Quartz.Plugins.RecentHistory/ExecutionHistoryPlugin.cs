// Stand-in for the Quartz.Plugins.RecentHistory package (not served): a scheduler plugin that is also
// a global job listener and records every run (start, finish, exception, veto) in the store named by
// the "storeType" plugin property, which it puts into the scheduler context.

using Quartz.Impl.Matchers;
using Quartz.Spi;

namespace Quartz.Plugins.RecentHistory;

public class ExecutionHistoryPlugin : ISchedulerPlugin, IJobListener
{
    private IScheduler? _scheduler;
    private IExecutionHistoryStore? _store;

    public string Name { get; set; } = "";
    /// <summary>Assembly-qualified type name of the IExecutionHistoryStore (set from "storeType").</summary>
    public string? StoreType { get; set; }

    public Task Initialize(string pluginName, IScheduler scheduler, CancellationToken cancellationToken = default)
    {
        Name = pluginName;
        _scheduler = scheduler;
        _store = scheduler.Context.GetExecutionHistoryStore();
        if (_store == null)
        {
            if (string.IsNullOrWhiteSpace(StoreType))
                throw new SchedulerConfigException($"{nameof(StoreType)} is not set for plugin '{pluginName}'.");
            var type = Type.GetType(StoreType, throwOnError: true)!;
            _store = (IExecutionHistoryStore)Activator.CreateInstance(type)!;
            scheduler.Context.SetExecutionHistoryStore(_store);
        }
        _store.SchedulerName = scheduler.SchedulerName;
        scheduler.ListenerManager.AddJobListener(this, GroupMatcher<JobKey>.AnyGroup());
        return Task.CompletedTask;
    }

    public Task Start(CancellationToken cancellationToken = default) => Task.CompletedTask;

    public Task Shutdown(CancellationToken cancellationToken = default) => Task.CompletedTask;

    public async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        if (_store == null) return;
        await _store.Save(new ExecutionHistoryEntry
        {
            FireInstanceId = context.FireInstanceId,
            SchedulerInstanceId = context.Scheduler.SchedulerInstanceId,
            SchedulerName = context.Scheduler.SchedulerName,
            Job = context.JobDetail.Key.ToString(),
            Trigger = context.Trigger.Key.ToString(),
            ScheduledFireTimeUtc = context.ScheduledFireTimeUtc?.UtcDateTime,
            ActualFireTimeUtc = context.FireTimeUtc.UtcDateTime,
            Recovering = context.Recovering,
        });
    }

    public async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
    {
        if (_store == null) return;
        var entry = await _store.Get(context.FireInstanceId);
        if (entry == null) return;
        entry.FinishedTimeUtc = DateTime.UtcNow;
        entry.ExceptionMessage = jobException?.GetBaseException().Message;
        await _store.Save(entry);
    }

    public async Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        if (_store == null) return;
        // A vetoed run never reaches JobToBeExecuted, so record it here.
        await JobToBeExecuted(context, cancellationToken);
        var entry = await _store.Get(context.FireInstanceId);
        if (entry == null) return;
        entry.Vetoed = true;
        await _store.Save(entry);
    }
}
