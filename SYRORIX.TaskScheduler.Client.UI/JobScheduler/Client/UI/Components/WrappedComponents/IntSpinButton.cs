/*
 * Wraps a whole-number spin button that starts from a loosely typed InitValue and reports edits as
 * int. InitValue converts into Value, the spin button writes back through Value, and ValueChanged
 * fires only when the number actually changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Text.Json;

namespace SYRORIX.JobScheduler.Client.UI.Components.WrappedComponents;
public class IntSpinButton : ComponentBase
{
    [Parameter]
    public EventCallback<int> ValueChanged { get; set; }
    object _initValue;
    [Parameter]
    public object InitValue { 
        get => _initValue; 
        set
        {
            // Compares object references, so a boxed number passed again counts as new and is
            // converted again; the Value setter then drops the repeat.
            if(_initValue == value)
            {
                return;
            }
            _initValue = value;
            // Null converts to 0; a double is rounded rather than truncated, and an out-of-range
            // value throws. Values read from JSON arrive as JsonElement and are read from their
            // text.
            Value = value is JsonElement element ? Convert.ToInt32(element.ToString()) : Convert.ToInt32(value);
        }
    }

    int _value;
    public int Value
    {
        get => _value;
        set
        {
            if (_value == value)
            {
                return;
            }
            _value = value;
            ValueChanged.InvokeAsync(value);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TorviLix.BlazorFluentUI.Components.SpinButton.SpinButton>(0);
        // Keeps the spin button at 0 or above.
        __builder.AddAttribute(1, "MinValue", 0.0);
        __builder.AddAttribute(2, "WholeValue", Value);
        __builder.AddAttribute(3, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Value = value));
        __builder.CloseComponent();
    }
}
