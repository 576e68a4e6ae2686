namespace SYRORIX.JobScheduler.Client.UI.Models;

/// <summary>
/// The choices of the cron builder's tabs; the Days tab offers the month-day and weekday forms.
/// </summary>
public enum CronSelectType
{
    All,
    Every,
    Specific,
    Between,
    SpecificDayToStartOnMonth,
    SpecificDayOFWeek,
    LastDayOfMonth,
    LastWeekDayOfMonth,
    LastSpecificDayOfMonth,
    DaysBeforeEndOfMonth,
    NearestWeekDayToEndOfMonth,
    OccuranceDayOfMonth,
}
