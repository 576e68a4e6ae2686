/*
 * Wraps a toggle switch that starts from a loosely typed InitValue and reports changes as bool.
 * InitValue converts its object into Value, and the toggle writes back through Value, whose setter
 * raises ValueChanged only on a real change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Text.Json;

namespace SYRORIX.JobScheduler.Client.UI.Components.WrappedComponents;
public class ToggleComponent : ComponentBase
{
    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }
    object _initValue;
    [Parameter]
    public object InitValue { get => _initValue; 
        set 
        {
            // Compares object references, so a boxed bool passed again counts as new; the Value
            // setter then drops the repeat.
            if(_initValue == value)
            {
                return;
            }
            _initValue = value;
            if (value is JsonElement)
            {
                var element = (JsonElement)value;
                // JSON true/false print as "true"/"false"; the lower-casing also lets a JSON
                // string such as "True" be read, while any other text throws. JSON null is false.
                Value = Convert.ToBoolean(element.ValueKind == JsonValueKind.Null ? null : element.ToString().ToLower());
            }
            else
            {
                // Convert.ToBoolean gives false for null, keeps a bool, treats any nonzero number
                // as true and reads true or false text in any letter case; other text throws.
                Value = Convert.ToBoolean(value);
            }

        } 
    }

    bool _value;
    public bool Value
    {
        get => _value;
        set
        {
            if(_value == value)
            {
                return;
            }
            _value = value;
            ValueChanged.InvokeAsync(value);
        }
    }
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The toggle sits inside a plain div with no class.
        __builder.OpenElement(0, "div");
        __builder.OpenComponent<TorviLix.BlazorFluentUI.Components.Toggle.Toggle>(1);
        __builder.AddAttribute(2, "IsChecked", Value);
        __builder.AddAttribute(3, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => Value = value));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
