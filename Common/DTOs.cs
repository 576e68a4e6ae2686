/*
 * Carries data between the scheduler client and its service: rows of the trigger list, a trigger
 * being added or edited with one schedule section per trigger kind, the choices offered on that
 * form, job names, run history and the Overview page's figures. Most times travel as preformatted
 * strings; the daily sections hold times of day as TimeSpan instead. The types hold only data, and
 * their few methods are constructors and ToString overrides that give a list's text.
 */
using System.ComponentModel.DataAnnotations;
using SYRORIX.TaskScheduler.Plugins;

namespace SYRORIX.TaskScheduler.Common.MAUI;

/// <summary>
/// One row of the trigger list.
/// </summary>
public class TriggerDTO
{
    public TriggerType Type { get; set; }
    public string TriggerName { get; set; } = "";
    public string TriggerGroup { get; set; } = "";
    public bool IsPaused { get; set; }
    public string JobKey { get; set; } = "";
    public string JobGroup { get; set; } = "";
    public string JobName { get; set; } = "";
    /// <summary>
    /// Times arrive as text, so the client shows them as given; null where the trigger has no such
    /// time.
    /// </summary>
    public string? StartTime { get; set; }
    public string? EndTime { get; set; }
    public string? LastFireTime { get; set; }
    public string? NextFireTime { get; set; }
    public string? ClrType { get; set; }
    public string? Description { get; set; }
    public bool JobHeaderSeparator { get; set; }
}

/// <summary>
/// A trigger as the client adds or edits it. Only the schedule section of its TriggerType is read.
/// </summary>
public class AddTriggerDTO
{
    public TriggerType TriggerType { get; set; }
    [Required]
    public string Name { get; set; } = "";
    public string? OldName { get; set; }
    public string? Group { get; set; }
    public string? OldGroup { get; set; }
    public string? Description { get; set; }
    public string? Calendar { get; set; }
    public bool IsNew { get; set; }
    public bool IsCopy { get; set; }
    [Required]
    public string Job { get; set; } = "";
    public int? Priority { get; set; }
    public List<JobParameter> MapData { get; set; } = new();
    /// <summary>
    /// Holds a MisfireDTO.Value, a MisfireType number whose meaning depends on TriggerType; -2
    /// stands for Quartz's ignore-misfire policy.
    /// </summary>
    public int? MisfireInstruction { get; set; }
    public string? StartTimeUtc { get; set; }
    public string? EndTimeUtc { get; set; }
    /// <summary>
    /// All four sections start non-null so a new form can bind to any of them. They stay nullable
    /// because a received body may set them to null, and the schedule editors then replace a null
    /// section with a new one.
    /// </summary>
    public SimpleTriggerDTO? SimpleTrigger { get; set; } = new();
    public DailyTriggerDTO? DailyTrigger { get; set; } = new();
    public DailyCronTriggerDTO? DailyCronTrigger { get; set; } = new();
    public CronTriggerDTO? CronTrigger { get; set; } = new();
}

public class SimpleTriggerDTO
{
    /// <summary>
    /// A new simple trigger fires every 1 minute, with a repeat count of 0 and RepeatForever off.
    /// </summary>
    public int RepeatInterval { get; set; } = 1;
    public RepeatUnit Unit { get; set; } = RepeatUnit.Minute;
    public int RepeatCount { get; set; }
    public bool RepeatForever { get; set; }
}

public class DailyTriggerDTO
{
    public TimeZoneDTO? TimeZone { get; set; }
    public TimeSpan StartTime { get; set; }
    /// <summary>
    /// With StartTime at its midnight default, a new window runs from 00:00:00 to 23:59:59, the
    /// whole day.
    /// </summary>
    public TimeSpan EndTime { get; set; } = new(23, 59, 59);
    public int RepeatInterval { get; set; } = 1;
    public RepeatUnit Unit { get; set; } = RepeatUnit.Hour;
    public int RepeatCount { get; set; }
    /// <summary>
    /// Defaults to true, so the editor hides the repeat count until repeating forever is switched
    /// off.
    /// </summary>
    public bool RepeatForever { get; set; } = true;
    public DaysOfWeekDTO DaysOfWeek { get; set; } = new();
}

public class DailyCronTriggerDTO
{
    public string? CronExpression { get; set; }
    public TimeZoneDTO? TimeZone { get; set; }
    public TimeSpan ExecutionTime { get; set; }
    public DaysOfWeekDTO DaysOfWeek { get; set; } = new();
}

public class CronTriggerDTO
{
    public string? CronExpression { get; set; }
    public TimeZoneDTO? TimeZone { get; set; }
}

public class DaysOfWeekDTO
{
    public List<DayOfWeek> Days { get; set; } = new();
}

public class TimeZoneDTO
{
    /// <summary>
    /// Lets serializers create an empty instance and fill its properties.
    /// </summary>
    public TimeZoneDTO()
    {
    }

    public TimeZoneDTO(string id, string displayName, string abbreviation)
    {
        Id = id;
        DisplayName = displayName;
        Abbreviation = abbreviation;
    }

    public string Id { get; set; } = "";
    public string? DisplayName { get; set; }
    public string? Abbreviation { get; set; }

    /// <summary>
    /// Text a list shows: DisplayName, or Id when no display name is set.
    /// </summary>
    public override string ToString() => DisplayName ?? Id;
}

public class MisfireDTO
{
    public int Value { get; set; }
    public string DisplayText { get; set; } = "";

    public override string ToString() => DisplayText;
}

/// <summary>
/// The choices the trigger page offers.
/// </summary>
public class AddTriggerUiDropDownsDTO
{
    public List<string> Calendars { get; set; } = new();
    /// <summary>
    /// Keyed by trigger kind because one number names different instructions per kind: 2 is
    /// NowWithExistingCount for a simple trigger but DoNothing for a cron trigger.
    /// </summary>
    public Dictionary<TriggerType, List<MisfireDTO>> MisfireInstructions { get; set; } = new();
    public List<TimeZoneDTO> TimeZones { get; set; } = new();
}

public class QuartzJobDTO
{
    public QuartzJobDTO()
    {
    }

    public QuartzJobDTO(string name, string displayName)
    {
        Name = name;
        DisplayName = displayName;
    }

    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";

    public override string ToString() => DisplayName;
}

public class HistoryItemDTO
{
    public string JobGroup { get; set; } = "";
    public string JobName { get; set; } = "";
    public string TriggerGroup { get; set; } = "";
    public string TriggerName { get; set; } = "";
    public string ScheduledFireTimeUtc { get; set; } = "";
    public string ActualFireTimeUtc { get; set; } = "";
    public string FinishedTimeUtc { get; set; } = "";
    public string Duration { get; set; } = "";
    /// <summary>
    /// The HistoryStateType names share values, so Success and Complete are one state, as are Fail
    /// and Stopped.
    /// </summary>
    public HistoryStateType State { get; set; }
}

/// <summary>
/// The scheduler's counts and state for the Overview page.
/// </summary>
public class SchedulerDataDTO
{
    public int ExecutedJobs { get; set; }
    /// <summary>
    /// Text, unlike the other counts: the controller sends the number of failed history entries as
    /// a string, for example "3"; a new instance shows "0".
    /// </summary>
    public string FailedJobs { get; set; } = "0";
    public int ExecutingJobs { get; set; }
    public string MachineName { get; set; } = "";
    public string Application { get; set; } = "";
    public SchedulerMetaDataDTO MetaData { get; set; } = new();
}

public class SchedulerMetaDataDTO
{
    public bool InStandbyMode { get; set; }
    /// <summary>
    /// Empty when the scheduler reports no start time; otherwise a local time already formatted for
    /// display.
    /// </summary>
    public string RunningSince { get; set; } = "";
    public bool Shutdown { get; set; }
    public bool Started { get; set; }
    public string SchedulerName { get; set; } = "";
    public string SchedulerInstanceId { get; set; } = "";
    public bool SchedulerRemote { get; set; }
    public string SchedulerType { get; set; } = "";
    public string Version { get; set; } = "";
    public bool JobStoreClustered { get; set; }
    public bool JobStoreSupportsPersistence { get; set; }
    public string JobStoreType { get; set; } = "";
    public int ThreadPoolSize { get; set; }
    public string ThreadPoolType { get; set; } = "";
}
