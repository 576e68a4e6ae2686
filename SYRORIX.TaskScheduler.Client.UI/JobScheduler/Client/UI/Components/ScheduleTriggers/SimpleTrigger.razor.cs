using TorviLix.BlazorFluentUI.Components.DropDown;
using TorviLix.BlazorFluentUI.Components.SpinButton;
using TorviLix.BlazorFluentUI.Components.Toggle;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SYRORIX.TaskScheduler.Common.MAUI;

namespace SYRORIX.JobScheduler.Client.UI.Components.ScheduleTriggers
{
    /// <summary>
    /// Edits the "Fire Now" SimpleTriggerDTO: the repeat interval and its unit, and a repeat count
    /// or repeat forever. Each control writes its field into Value and reports Value through
    /// ValueChanged.
    /// </summary>
    public class SimpleTrigger : ComponentBase
    {
        /// <summary>
        /// The units the service turns into an interval (Utils.RepeatUnitToRepeatInterval).
        /// </summary>
        List<RepeatUnit> _units = new List<RepeatUnit>()
        {
            RepeatUnit.Milliseconds,
            RepeatUnit.Seconds,
            RepeatUnit.Minutes,
            RepeatUnit.Hours,
            RepeatUnit.Days
        };

        /// <summary>
        /// A trigger loaded as another kind has no SimpleTriggerDTO; a new one is edited then, and
        /// reaches the page through ValueChanged.
        /// </summary>
        [Parameter]
        public SimpleTriggerDTO Value { get; set; } = new();

        [Parameter]
        public EventCallback<SimpleTriggerDTO> ValueChanged { get; set; }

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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "simpleTriggerContainer");

            builder.OpenComponent<Header>(2);
            builder.AddAttribute(3, "Text", "Fire Now Trigger Properties");
            builder.CloseComponent();

            builder.OpenElement(4, "table");

            builder.OpenElement(5, "tr");
            builder.AddMarkupContent(6, "<td>Repeat Every:</td>");
            builder.OpenElement(7, "td");
            builder.OpenComponent<SpinButton>(8);
            builder.AddAttribute(9, "MinValue", 1d);
            builder.AddAttribute(10, "WholeValue", Value.RepeatInterval);
            builder.AddAttribute(11, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Set(Value.RepeatInterval, value, x => Value.RepeatInterval = x)));
            builder.CloseComponent();
            builder.OpenComponent<DropDown<RepeatUnit>>(12);
            builder.AddAttribute(13, "ItemsSource", _units);
            builder.AddAttribute(14, "SelectedItem", Value.Unit);
            builder.AddAttribute(15, "SelectedItemChanged", (Action<RepeatUnit>)(value => Set(Value.Unit, value, x => Value.Unit = x)));
            builder.AddAttribute(16, "Width", "150px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "tr");
            builder.AddMarkupContent(18, "<td>Repeat Forever:</td>");
            builder.OpenElement(19, "td");
            builder.OpenComponent<Toggle>(20);
            builder.AddAttribute(21, "IsChecked", Value.RepeatForever);
            builder.AddAttribute(22, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => Set(Value.RepeatForever, value, x => Value.RepeatForever = x)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "tr");
            // The count is hidden while repeating forever, as the service then ignores it.
            builder.AddAttribute(24, "style", "display: " + (Value.RepeatForever ? "none" : "table-row") + ";");
            builder.AddMarkupContent(25, "<td>Repeat Count:</td>");
            builder.OpenElement(26, "td");
            builder.OpenComponent<SpinButton>(27);
            builder.AddAttribute(28, "MinValue", 0d);
            builder.AddAttribute(29, "WholeValue", Value.RepeatCount);
            builder.AddAttribute(30, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Set(Value.RepeatCount, value, x => Value.RepeatCount = x)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
