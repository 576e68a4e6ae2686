// Stand-in for the Quartz.Plugins.RecentHistory package (not served): the store the plugin records
// runs in, and the SchedulerContext extensions that hand it to callers.

namespace Quartz.Plugins.RecentHistory;

public interface IExecutionHistoryStore
{
    string SchedulerName { get; set; }
    Task Save(ExecutionHistoryEntry entry);
    Task<ExecutionHistoryEntry?> Get(string fireInstanceId);
    /// <summary>The <paramref name="limit"/> most recent entries by ActualFireTimeUtc, newest first.</summary>
    Task<IEnumerable<ExecutionHistoryEntry>> FilterLast(int limit);
}

public static class SchedulerContextExtensions
{
    private const string ContextKey = "Quartz.Plugins.RecentHistory.IExecutionHistoryStore";

    public static void SetExecutionHistoryStore(this SchedulerContext context, IExecutionHistoryStore store)
        => context.Put(ContextKey, store);

    public static IExecutionHistoryStore? GetExecutionHistoryStore(this SchedulerContext context)
        => context.TryGetValue(ContextKey, out var value) ? value as IExecutionHistoryStore : null;
}
