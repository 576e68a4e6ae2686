using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Globalization;
using System.Text.Json;

namespace SYRORIX.JobScheduler.Client.UI.Components.WrappedComponents;
/// <summary>
/// Wraps a decimal spin button with a floor of 0 and reports each change through ValueChanged.
/// </summary>
public class DoubleSpinButton : ComponentBase
{
    [Parameter]
    public EventCallback<double> ValueChanged { get; set; }
    object _initValue;
    [Parameter]
    public object InitValue { 
        get => _initValue; 
        set
        {
            if(_initValue == value)
            {
                return; 
            }
            _initValue = value;
            // Null converts to 0 and a string that is not a number throws. Values read from JSON
            // arrive as JsonElement and are read from their text, which JSON writes invariantly.
            Value = value is JsonElement element ? Convert.ToDouble(element.ToString(), CultureInfo.InvariantCulture) : Convert.ToDouble(value);
        }
    }

    double _value;
    public double Value
    {
        get => _value;
        set
        {
            if(_value == value)
            {
                return;
            }
            _value = value;
            // Only a real change is reported, so setting the same number does not notify the
            // parent.
            ValueChanged.InvokeAsync(value);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TorviLix.BlazorFluentUI.Components.SpinButton.SpinButton>(0);
        __builder.AddAttribute(1, "MinValue", 0.0);
        // Wires the spin button to Value through its DecimalValue parameter, so user edits go
        // through the setter and raise ValueChanged.
        __builder.AddAttribute(2, "DecimalValue", Value);
        __builder.AddAttribute(3, "DecimalValueChanged", EventCallback.Factory.Create<double>(this, value => Value = value));
        __builder.CloseComponent();
    }
}
