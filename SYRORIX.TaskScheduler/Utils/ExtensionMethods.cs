/*
 * Converts between TimeSpan and Quartz TimeOfDay using only hours, minutes and seconds.
 */
using System;
using Quartz;

namespace SYRORIX.TaskScheduler.Utils;

public static class ExtensionMethods
{
    public static TimeOfDay ToTimeOfDay(this TimeSpan timeSpan)
    {
        // Days and milliseconds are dropped.
        return new TimeOfDay(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    public static TimeSpan ToTimeSpan(this TimeOfDay timeOfDay)
    {
        // E.g. 01:02:03 gives 3 + 120 + 3600 = 3723 seconds.
        return TimeSpan.FromSeconds(timeOfDay.Second + (timeOfDay.Minute * 60) + (timeOfDay.Hour * 3600));
    }

}
