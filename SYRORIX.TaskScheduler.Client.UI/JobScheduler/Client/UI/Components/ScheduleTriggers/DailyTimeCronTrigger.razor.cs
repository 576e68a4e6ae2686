/*
 * Edits a daily Quartz-style cron trigger through a Blazor component built in code, with a
 * time-zone picker, a 12-hour clock and a day-of-week checkbox group, each bound to a property of
 * this class. Each property setter writes its part into the bound DailyCronTriggerDTO, recomputes
 * the DTO's cron expression and raises ValueChanged. When a new Value instance arrives, its
 * 24-hour time is split into hour, minute and AM/PM fields while the ready flag is off, so that
 * the DTO is updated without being reported back, and OnParametersSet turns reporting on again.
 * The cron string fires at second zero of the chosen minute and hour on the selected days, and
 * falls back to Monday when none are chosen.
 */
using TorviLix.BlazorFluentUI.Components;
using TorviLix.BlazorFluentUI.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SYRORIX.TaskScheduler.Common.MAUI;

namespace SYRORIX.JobScheduler.Client.UI.Components.ScheduleTriggers
{
    public class DailyTimeCronTrigger : ComponentBase
    {
        /// <summary>
        /// Starts as a new DTO so the property setters have an object to write into before any
        /// Value parameter arrives.
        /// </summary>
        private DailyCronTriggerDTO _value = new();
        private TimeZoneDTO _timeZone;
        private int _executionTimeHour;
        private int _executionTimeMinute;
        private bool _executionTimeIsAM;

        /// <summary>
        /// Gates ValueChanged: while false, setters still update the DTO and its cron expression
        /// but report nothing to the parent.
        /// </summary>
        private bool _isReady;

        /// <summary>
        /// Fixes the checkbox order, Monday first; the cron day list is sorted separately, Sunday
        /// first.
        /// </summary>
        List<DayOfWeek> _days = new List<DayOfWeek>()
        {
            DayOfWeek.Monday,
            DayOfWeek.Tuesday,
            DayOfWeek.Wednesday,
            DayOfWeek.Thursday,
            DayOfWeek.Friday,
            DayOfWeek.Saturday,
            DayOfWeek.Sunday
        };

        List<DayOfWeek> _selectedDaysOfWeek = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are constant literals so Blazor's diffing can match the same frames
            // across renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "dailyIntervalContainer");

            builder.OpenComponent<Header>(2);
            builder.AddAttribute(3, "Text", "Daily Time Trigger Properties");
            builder.CloseComponent();

            builder.OpenComponent<TimeZone>(4);
            builder.AddAttribute(5, "SelectedTimeZone", TimeZone);
            // Each child callback assigns through this class's property setter, so a change in the
            // picker flows into Value and raises ValueChanged.
            builder.AddAttribute(6, "SelectedTimeZoneChanged", EventCallback.Factory.Create<TimeZoneDTO>(this, value => TimeZone = value));
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "clocksContainer");
            builder.OpenComponent<Clock>(9);
            builder.AddAttribute(10, "Label", "Execution Time of Day");
            builder.AddAttribute(11, "Hour", ExecutionTimeHour);
            builder.AddAttribute(12, "HourChanged", EventCallback.Factory.Create<int>(this, value => ExecutionTimeHour = value));
            builder.AddAttribute(13, "Minute", ExecutionTimeMinute);
            builder.AddAttribute(14, "MinuteChanged", EventCallback.Factory.Create<int>(this, value => ExecutionTimeMinute = value));
            builder.AddAttribute(15, "IsAM", ExecutionTimeIsAM);
            builder.AddAttribute(16, "IsAMChanged", EventCallback.Factory.Create<bool>(this, value => ExecutionTimeIsAM = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.OpenComponent<CheckboxGroup<DayOfWeek>>(18);
            builder.AddAttribute(19, "Items", _days);
            builder.AddAttribute(20, "Direction", GroupDirection.Horizontal);
            builder.AddAttribute(21, "Label", "Days of Week");
            builder.AddAttribute(22, "SelectedItems", SelectedDaysOfWeek);
            builder.AddAttribute(23, "SelectedItemsChanged", EventCallback.Factory.Create<List<DayOfWeek>>(this, value => SelectedDaysOfWeek = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(24, @"<style>
    .topContainer, .clocksContainer {
        display: flex;
        flex-direction: row;
    }

    .clocksContainer{
        gap: 20px;
    }

    #dailyIntervalContainer{
        display: flex; 
        flex-direction: column; 
        gap: 10px;
    }
</style>");
        }

        [Parameter]
        public DailyCronTriggerDTO Value
        {
            get => _value;
            set
            {
                // Returns early for a value equal to the current one, so passing the same DTO back
                // in does not split its time again or rerun the setters.
                if (_value == value)
                {
                    return;
                }

                // The field setters below write into the incoming DTO, rebuilding its time from the
                // parts, and report nothing until it is copied in.
                _isReady = false;
                // Read before any setter runs, because each setter overwrites value.ExecutionTime
                // from the partly updated fields, and reading it afterwards could give a mixed
                // time.
                var executionTime = value.ExecutionTime;
                _value = value;
                TimeZone = value.TimeZone;

                // Maps 24-hour to 12-hour: 12 gives 12 PM, 0 gives 12 AM, 15 gives 3 PM through
                // the modulo, and 9 gives 9 AM.
                if (executionTime.Hours == 12)
                {
                    ExecutionTimeHour = 12;
                    ExecutionTimeIsAM = false;
                }
                else if (executionTime.Hours == 0)
                {
                    ExecutionTimeHour = 12;
                    ExecutionTimeIsAM = true;
                }
                else
                {
                    ExecutionTimeHour = executionTime.Hours % 12;
                    ExecutionTimeIsAM = executionTime.Hours < 12;
                }

                ExecutionTimeMinute = executionTime.Minutes;
                // This setter has no equality check, so it always runs and stores the DTO's own
                // list back into it.
                SelectedDaysOfWeek = value.DaysOfWeek.Days;
                // With _isReady still false this only refreshes CronExpression, which also covers
                // the case where no setter saw a change.
                InvokeValueChanged();
                this.StateHasChanged();
                _isReady = true;
            }
        }

        [Parameter]
        public EventCallback<DailyCronTriggerDTO> ValueChanged { get; set; }

        public TimeZoneDTO TimeZone
        {
            get => _timeZone;
            set
            {
                if (_timeZone == value)
                {
                    return;
                }
                _timeZone = value;
                // Mutates the instance received as the Value parameter, so the parent's object
                // changes directly.
                Value.TimeZone = value;
                InvokeValueChanged();
            }
        }

        public int ExecutionTimeHour
        {
            get => _executionTimeHour;
            set
            {
                if (_executionTimeHour == value)
                {
                    return;
                }
                _executionTimeHour = value;
                // Rebuilds the whole time from all three fields; for example hour 3, minute 5 and
                // PM give 15:05.
                Value.ExecutionTime = CreateTimeSpan(value, ExecutionTimeMinute, ExecutionTimeIsAM);
                InvokeValueChanged();
            }
        }

        public int ExecutionTimeMinute
        {
            get => _executionTimeMinute;
            set
            {
                if (_executionTimeMinute == value)
                {
                    return;
                }
                _executionTimeMinute = value;
                Value.ExecutionTime = CreateTimeSpan(ExecutionTimeHour, value, ExecutionTimeIsAM);
                InvokeValueChanged();
            }
        }

        public bool ExecutionTimeIsAM
        {
            get => _executionTimeIsAM;
            set
            {
                if (_executionTimeIsAM == value)
                {
                    return;
                }
                _executionTimeIsAM = value;
                Value.ExecutionTime = CreateTimeSpan(ExecutionTimeHour, ExecutionTimeMinute, value);
                InvokeValueChanged();
            }
        }

        /// <summary>
        /// Sets the ready flag after every parameter pass, so edits made after it are reported
        /// whether or not Value brought a new instance.
        /// </summary>
        protected override void OnParametersSet()
        {
            this._isReady = true;
        }

        public List<DayOfWeek> SelectedDaysOfWeek
        {
            get => _selectedDaysOfWeek;
            set
            {
                // Keeps the same list instance in the DTO, and because there is no unchanged check
                // every selection event is reported.
                _selectedDaysOfWeek = value;
                this.Value.DaysOfWeek.Days = value;
                InvokeValueChanged();
            }
        }

        private TimeSpan CreateTimeSpan(int hours, int minutes, bool isAM)
        {
            // 12 AM becomes hour 0; 12 PM stays 12; any other PM hour gains 12, so 3 PM becomes 15
            // and 7 AM stays 7.
            if (hours == 12 && isAM)
            {
                hours = 0;
            }

            if (hours != 12 && !isAM)
            {
                hours += 12;
            }

            return new TimeSpan(hours, minutes, 0);
        }

        /// <summary>
        /// The cron expression is refreshed on every call, ready or not, and only the callback
        /// waits on _isReady. Being async void, the calling setters continue without waiting for
        /// the parent's handler.
        /// </summary>
        private async void InvokeValueChanged()
        {
            Value.CronExpression = CreateCronString();
            if (_isReady)
            {
                await ValueChanged.InvokeAsync(Value);
            }
        }

        private string CreateCronString()
        {
            // Fields are seconds, minutes, hours, day-of-month '?', month '*', day list and year
            // '*'; hour 15 and minute 5 with Friday, Sunday and Monday selected give "0 5 15 ? *
            // SUN,MON,FRI *".
            var daysOfWeekString = string.Empty;
            //Handle exceptional case where no days selected
            if (SelectedDaysOfWeek.Count == 0)
            {
                // An empty selection would otherwise leave the day field blank in the expression.
                daysOfWeekString = "MON";
            }
            else
            {
                // Sorting by orderOfDay rather than selection order makes the day list stable,
                // however the boxes were ticked.
                var cronDaysOfWeek = SelectedDaysOfWeek.Select(x => GetDayOfWeekMetaData(x)).OrderBy(x => x.orderOfDay).ToList();
                daysOfWeekString = string.Join(',', cronDaysOfWeek.Select(x => x.daySectionValue));
            }

            //Create the cronExpression according to https://www.quartz-scheduler.net/documentation/quartz-3.x/how-to/cronexpressions.html
            //Example: https://www.freeformatter.com/cron-expression-generator-quartz.html#cronexpression
            //Which was successfully: 0 0 0/1 ? * MON,FRI *
            return $"0 {Value.ExecutionTime.Minutes} {Value.ExecutionTime.Hours} ? * {daysOfWeekString} *";
        }

        //Additional method for grabbing the quartz cron specific value for each day of the week
        private (string daySectionValue, int orderOfDay) GetDayOfWeekMetaData(DayOfWeek dayOfWeek)
        {
            // orderOfDay puts Sunday at 1 and Saturday at 7, which is why sorted lists start with
            // SUN.
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return (daySectionValue: "MON", orderOfDay: 2);
                case DayOfWeek.Tuesday:
                    return (daySectionValue: "TUE", orderOfDay: 3);
                case DayOfWeek.Wednesday:
                    return (daySectionValue: "WED", orderOfDay: 4);
                case DayOfWeek.Thursday:
                    return (daySectionValue: "THU", orderOfDay: 5);
                case DayOfWeek.Friday:
                    return (daySectionValue: "FRI", orderOfDay: 6);
                case DayOfWeek.Saturday:
                    return (daySectionValue: "SAT", orderOfDay: 7);
                case DayOfWeek.Sunday:
                    return (daySectionValue: "SUN", orderOfDay: 1);
                //Better not to ever hit this one, but just in case let's return something that can help us pick out the mistake
                default:
                    // This entry sorts before every real day, and its empty name adds an empty
                    // item to the joined day list.
                    return (daySectionValue: "", orderOfDay: -1);
            }
        }
    }
}
