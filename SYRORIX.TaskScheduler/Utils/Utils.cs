/*
 * Converts between a repeat unit with a count and a TimeSpan, in both directions.
 */
using SYRORIX.TaskScheduler.Common.MAUI;
using System;
using System.Threading.Tasks;

namespace SYRORIX.TaskScheduler.Utils
{
    public static class Utils
    {
        /// <summary>
        /// E.g. (Minutes, 5) gives 00:05:00.
        /// </summary>
        public static TimeSpan RepeatUnitToRepeatInterval(RepeatUnit unit, int repeatInterval)
        {
            return unit switch
            {
                RepeatUnit.Milliseconds => TimeSpan.FromMilliseconds(repeatInterval),
                RepeatUnit.Seconds => TimeSpan.FromSeconds(repeatInterval),
                RepeatUnit.Minutes => TimeSpan.FromMinutes(repeatInterval),
                RepeatUnit.Hours => TimeSpan.FromHours(repeatInterval),
                RepeatUnit.Days => TimeSpan.FromDays(repeatInterval),
            };
        }

        /// <summary>
        /// Returns only the largest non-zero component, so 1 h 30 min gives (Hours, 1). A zero span
        /// gives (Milliseconds, -1).
        /// </summary>
        public static (RepeatUnit RepeatUnit, int repeatInterval) RepeatIntervalToRepeatUnit(TimeSpan ts)
        {
            if (ts.Days > 0)
                return (RepeatUnit.Days, ts.Days);

            if (ts.Hours > 0)
                return (RepeatUnit.Hours, ts.Hours);

            if (ts.Minutes > 0)
                return (RepeatUnit.Minutes, ts.Minutes);

            if (ts.Seconds > 0)
                return (RepeatUnit.Seconds, ts.Seconds);

            if (ts.Milliseconds > 0)
                return (RepeatUnit.Milliseconds, ts.Milliseconds);

            return (RepeatUnit.Milliseconds, -1);
        }
    }
}
