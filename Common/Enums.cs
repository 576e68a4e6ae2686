namespace SYRORIX.TaskScheduler.Common.MAUI;

/// <summary>
/// Kinds of trigger. The names the parts use for one kind share one value.
/// </summary>
public enum TriggerType
{
    Unknown = 0,
    // A cron built from a time of day and weekdays: the page's "Daily Time".
    DailyCron = 1,
    Daily = DailyCron,
    TriggerDailyCron = DailyCron,
    // "Fire Now".
    Simple = 2,
    TriggerSimple = Simple,
    Cron = 3,
    TriggerCron = Cron,
    // Quartz's daily time interval trigger.
    DailyInterval = 4,
    DailyTime = DailyInterval,
    TriggerDaily = DailyInterval,
    CalendarInterval = 5,
    System = 6,
}

public enum RepeatUnit
{
    Millisecond = 0,
    Milliseconds = Millisecond,
    Second = 1,
    Seconds = Second,
    Minute = 2,
    Minutes = Minute,
    Hour = 3,
    Hours = Hour,
    Day = 4,
    Days = Day,
    Week = 5,
    Month = 6,
    Year = 7,
}

/// <summary>
/// Values equal Quartz's MisfireInstruction constants for the trigger kind each is offered with, so
/// a stored instruction is found again. -1 stands for "none given" in AddTrigger, so Quartz's own
/// -1 (ignore misfires) is given another value here, and GetTrigger reports it as that value.
/// </summary>
public enum MisfireType
{
    IgnoreMisfirePolicy = -2,
    // Simple trigger instructions
    FireNow = 1,
    NowWithExistingCount = 2,
    NowWithRemainingCount = 3,
    NextWithExistingCount = 5,
    // Cron and daily time interval instructions
    FireAndProceed = 1,
    DoNothing = 2,
}

public enum HistoryStateType
{
    Success = 0,
    Complete = Success,
    Fail = 1,
    Stopped = Fail,
    Stale = 2,
    Running = Stale,
    Vetoed = 3,
    Ready = Vetoed,
}
