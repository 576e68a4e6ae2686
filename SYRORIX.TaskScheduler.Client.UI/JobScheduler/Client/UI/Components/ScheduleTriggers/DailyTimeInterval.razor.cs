using TorviLix.BlazorFluentUI.Components;
using TorviLix.BlazorFluentUI.Components.Common;
using TorviLix.BlazorFluentUI.Components.DropDown;
using TorviLix.BlazorFluentUI.Components.SpinButton;
using TorviLix.BlazorFluentUI.Components.Toggle;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SYRORIX.TaskScheduler.Common.MAUI;

namespace SYRORIX.JobScheduler.Client.UI.Components.ScheduleTriggers
{
    /// <summary>
    /// Edits a DailyTriggerDTO (Quartz's daily time interval trigger): the time zone, the start and
    /// end time of day, the interval and its unit, a repeat count or repeat forever, and the days
    /// of the week. Each control writes its field into Value and reports Value through
    /// ValueChanged.
    /// </summary>
    public class DailyTimeInterval : ComponentBase
    {
        /// <summary>
        /// The units the service accepts for a daily time window.
        /// </summary>
        List<RepeatUnit> _units = new List<RepeatUnit>()
        {
            RepeatUnit.Second,
            RepeatUnit.Minute,
            RepeatUnit.Hour
        };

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

        /// <summary>
        /// A trigger loaded as another kind has no DailyTriggerDTO; a new one is edited then, and
        /// reaches the page through ValueChanged.
        /// </summary>
        [Parameter]
        public DailyTriggerDTO Value { get; set; } = new();

        [Parameter]
        public EventCallback<DailyTriggerDTO> ValueChanged { get; set; }

        protected override void OnParametersSet()
        {
            Value ??= new();
        }

        /// <summary>
        /// Writes one field and reports the DTO, unless the control only echoed the value it
        /// holds.
        /// </summary>
        private void Set<T>(T current, T value, Action<T> write)
        {
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return;
            }
            write(value);
            ValueChanged.InvokeAsync(Value);
        }

        /// <summary>
        /// The 12-hour clock face of a 24-hour time of day: 0 is 12 AM, 12 is 12 PM, 15 is 3 PM.
        /// </summary>
        private static int Hour12(TimeSpan time) => time.Hours % 12 == 0 ? 12 : time.Hours % 12;

        /// <summary>
        /// The time with its hour set from a 12-hour clock: 12 AM is 0, 3 PM is 15.
        /// </summary>
        private static TimeSpan WithHour(TimeSpan time, int hour12, bool isAM) => new TimeSpan(hour12 % 12 + (isAM ? 0 : 12), time.Minutes, time.Seconds);

        /// <summary>
        /// One clock for one time of day. The part the clock changes replaces that part of the time
        /// held, so the clock echoing its parameters changes nothing.
        /// </summary>
        private void AddClock(RenderTreeBuilder builder, int sequence, string label, Func<TimeSpan> get, Action<TimeSpan> write)
        {
            var time = get();
            builder.OpenRegion(sequence);
            builder.OpenComponent<Clock>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Hour", Hour12(time));
            builder.AddAttribute(3, "HourChanged", EventCallback.Factory.Create<int>(this, value => Set(get(), WithHour(get(), value, get().Hours < 12), write)));
            builder.AddAttribute(4, "Minute", time.Minutes);
            builder.AddAttribute(5, "MinuteChanged", EventCallback.Factory.Create<int>(this, value => Set(get(), new TimeSpan(get().Hours, value, get().Seconds), write)));
            builder.AddAttribute(6, "IsAM", time.Hours < 12);
            builder.AddAttribute(7, "IsAMChanged", EventCallback.Factory.Create<bool>(this, value => Set(get(), WithHour(get(), Hour12(get()), value), write)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "dailyTimeIntervalContainer");

            builder.OpenComponent<Header>(2);
            builder.AddAttribute(3, "Text", "Daily Time Interval Trigger Properties");
            builder.CloseComponent();

            builder.OpenComponent<TimeZone>(4);
            builder.AddAttribute(5, "SelectedTimeZone", Value.TimeZone);
            builder.AddAttribute(6, "SelectedTimeZoneChanged", EventCallback.Factory.Create<TimeZoneDTO>(this, value => Set(Value.TimeZone, value, x => Value.TimeZone = x)));
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "clocksContainer");
            AddClock(builder, 9, "Start Time of Day", () => Value.StartTime, x => Value.StartTime = x);
            AddClock(builder, 10, "End Time of Day", () => Value.EndTime, x => Value.EndTime = x);
            builder.CloseElement();

            builder.OpenElement(11, "table");

            builder.OpenElement(12, "tr");
            builder.AddMarkupContent(13, "<td>Repeat Every:</td>");
            builder.OpenElement(14, "td");
            builder.OpenComponent<SpinButton>(15);
            builder.AddAttribute(16, "MinValue", 1d);
            builder.AddAttribute(17, "WholeValue", Value.RepeatInterval);
            builder.AddAttribute(18, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Set(Value.RepeatInterval, value, x => Value.RepeatInterval = x)));
            builder.CloseComponent();
            builder.OpenComponent<DropDown<RepeatUnit>>(19);
            builder.AddAttribute(20, "ItemsSource", _units);
            builder.AddAttribute(21, "SelectedItem", Value.Unit);
            builder.AddAttribute(22, "SelectedItemChanged", (Action<RepeatUnit>)(value => Set(Value.Unit, value, x => Value.Unit = x)));
            builder.AddAttribute(23, "Width", "150px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "tr");
            builder.AddMarkupContent(25, "<td>Repeat Forever:</td>");
            builder.OpenElement(26, "td");
            builder.OpenComponent<Toggle>(27);
            builder.AddAttribute(28, "IsChecked", Value.RepeatForever);
            builder.AddAttribute(29, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => Set(Value.RepeatForever, value, x => Value.RepeatForever = x)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "tr");
            // The count is hidden while repeating forever, as the service then leaves it unset.
            builder.AddAttribute(31, "style", "display: " + (Value.RepeatForever ? "none" : "table-row") + ";");
            builder.AddMarkupContent(32, "<td>Repeat Count:</td>");
            builder.OpenElement(33, "td");
            builder.OpenComponent<SpinButton>(34);
            builder.AddAttribute(35, "MinValue", 0d);
            builder.AddAttribute(36, "WholeValue", Value.RepeatCount);
            builder.AddAttribute(37, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Set(Value.RepeatCount, value, x => Value.RepeatCount = x)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenComponent<CheckboxGroup<DayOfWeek>>(38);
            builder.AddAttribute(39, "Items", _days);
            builder.AddAttribute(40, "Direction", GroupDirection.Horizontal);
            builder.AddAttribute(41, "Label", "Days of Week");
            builder.AddAttribute(42, "SelectedItems", Value.DaysOfWeek.Days);
            builder.AddAttribute(43, "SelectedItemsChanged", EventCallback.Factory.Create<List<DayOfWeek>>(this, value => Set(Value.DaysOfWeek.Days, value, x => Value.DaysOfWeek.Days = x)));
            builder.CloseComponent();

            builder.CloseElement();

            builder.AddMarkupContent(44, @"<style>
    .clocksContainer {
        display: flex;
        flex-direction: row;
        gap: 20px;
    }

    #dailyTimeIntervalContainer {
        display: flex;
        flex-direction: column;
        gap: 10px;
    }
</style>");
        }
    }
}
