// Stand-in for the Quartz.Plugins.RecentHistory package (not served): one recorded run of a job.

namespace Quartz.Plugins.RecentHistory;

public class ExecutionHistoryEntry
{
    public string FireInstanceId { get; set; } = "";
    public string SchedulerInstanceId { get; set; } = "";
    public string SchedulerName { get; set; } = "";
    /// <summary>Job key as "group.name".</summary>
    public string Job { get; set; } = "";
    /// <summary>Trigger key as "group.name".</summary>
    public string Trigger { get; set; } = "";
    public DateTime? ScheduledFireTimeUtc { get; set; }
    public DateTime ActualFireTimeUtc { get; set; }
    public bool Recovering { get; set; }
    public bool Vetoed { get; set; }
    /// <summary>Null while the job is still running.</summary>
    public DateTime? FinishedTimeUtc { get; set; }
    public string? ExceptionMessage { get; set; }
}
