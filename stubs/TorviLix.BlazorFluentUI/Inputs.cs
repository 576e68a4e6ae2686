// Stand-in for the maker's component library (TorviLix.BlazorFluentUI): toggle, spin button and
// text field rendered as plain HTML inputs that raise their Changed callbacks on each change.

using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorviLix.BlazorFluentUI.Components.Toggle
{
    /// <summary>A checkbox; LabelIsInline puts the label beside it instead of above.</summary>
    public class Toggle : ComponentBase
    {
        [Parameter] public bool IsChecked { get; set; }
        [Parameter] public EventCallback<bool> IsCheckedChanged { get; set; }
        [Parameter] public string? Label { get; set; }
        [Parameter] public bool LabelIsInline { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-Toggle");
            b.AddAttribute(2, "style", LabelIsInline ? "display: flex; gap: 8px;" : null);
            if (Label != null)
            {
                b.OpenElement(3, "label");
                b.AddContent(4, Label);
                b.CloseElement();
            }
            b.OpenElement(5, "input");
            b.AddAttribute(6, "type", "checkbox");
            b.AddAttribute(7, "checked", IsChecked);
            b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                IsChecked = Convert.ToBoolean(e.Value);
                return IsCheckedChanged.InvokeAsync(IsChecked);
            }));
            b.CloseElement();
            b.CloseElement();
        }
    }
}

namespace TorviLix.BlazorFluentUI.Components.SpinButton
{
    /// <summary>
    /// A number input. It edits DecimalValue when DecimalValueChanged is bound, else WholeValue;
    /// entries below MinValue are raised to it and text that is not a number is ignored. An entry
    /// is only reported: the value shown is the one the parent passes back, as it may change it.
    /// </summary>
    public class SpinButton : ComponentBase
    {
        [Parameter] public double MinValue { get; set; } = double.MinValue;
        [Parameter] public int WholeValue { get; set; }
        [Parameter] public EventCallback<int> WholeValueChanged { get; set; }
        [Parameter] public double DecimalValue { get; set; }
        [Parameter] public EventCallback<double> DecimalValueChanged { get; set; }
        [Parameter] public string? TextFieldWidth { get; set; }

        private bool IsDecimal => DecimalValueChanged.HasDelegate;

        private async Task Changed(ChangeEventArgs e)
        {
            if (!double.TryParse(Convert.ToString(e.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return;
            value = Math.Max(value, MinValue);
            if (IsDecimal)
                await DecimalValueChanged.InvokeAsync(value);
            else
                await WholeValueChanged.InvokeAsync((int)Math.Round(value));
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "type", "number");
            b.AddAttribute(2, "class", "ms-SpinButton");
            b.AddAttribute(3, "step", IsDecimal ? "any" : "1");
            if (MinValue > double.MinValue)
                b.AddAttribute(4, "min", MinValue.ToString(CultureInfo.InvariantCulture));
            b.AddAttribute(5, "style", TextFieldWidth != null ? "width: " + TextFieldWidth + ";" : null);
            b.AddAttribute(6, "value", IsDecimal ? DecimalValue.ToString(CultureInfo.InvariantCulture) : WholeValue.ToString(CultureInfo.InvariantCulture));
            b.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Changed));
            b.CloseElement();
        }
    }
}

namespace TorviLix.BlazorFluentUI.Components.TextField
{
    /// <summary>An input, or a textarea when IsMultiLine; Width is in pixels.</summary>
    public class TextField : ComponentBase
    {
        [Parameter] public string? Label { get; set; }
        [Parameter] public bool IsMultiLine { get; set; }
        [Parameter] public string? Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public int? Width { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-TextField");
            if (Label != null)
            {
                b.OpenElement(2, "label");
                b.AddContent(3, Label);
                b.CloseElement();
            }
            b.OpenElement(4, IsMultiLine ? "textarea" : "input");
            b.AddAttribute(5, "style", Width != null ? $"width: {Width}px;" : null);
            b.AddAttribute(6, "value", Value);
            b.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                Value = e.Value?.ToString() ?? "";
                return ValueChanged.InvokeAsync(Value);
            }));
            b.CloseElement();
            b.CloseElement();
        }
    }
}
