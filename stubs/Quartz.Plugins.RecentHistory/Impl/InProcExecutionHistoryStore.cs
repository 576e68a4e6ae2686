// Stand-in for the Quartz.Plugins.RecentHistory package (not served): keeps the history in memory
// (lost on restart), thread-safe, trimmed to the newest MaxEntries runs.

using System.Collections.Concurrent;

namespace Quartz.Plugins.RecentHistory.Impl;

public class InProcExecutionHistoryStore : IExecutionHistoryStore
{
    private readonly ConcurrentDictionary<string, ExecutionHistoryEntry> _entries = new();

    public string SchedulerName { get; set; } = "";
    public int MaxEntries { get; set; } = 1000;

    public Task Save(ExecutionHistoryEntry entry)
    {
        _entries[entry.FireInstanceId] = entry;
        if (_entries.Count > MaxEntries)
        {
            foreach (var old in _entries.Values.OrderByDescending(e => e.ActualFireTimeUtc).Skip(MaxEntries).ToList())
                _entries.TryRemove(old.FireInstanceId, out _);
        }
        return Task.CompletedTask;
    }

    public Task<ExecutionHistoryEntry?> Get(string fireInstanceId)
        => Task.FromResult(_entries.TryGetValue(fireInstanceId, out var e) ? e : null);

    public Task<IEnumerable<ExecutionHistoryEntry>> FilterLast(int limit)
        => Task.FromResult<IEnumerable<ExecutionHistoryEntry>>(
            _entries.Values.OrderByDescending(e => e.ActualFireTimeUtc).Take(limit).ToList());
}
