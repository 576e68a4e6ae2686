/*
 * Wraps a text field that starts from a loosely typed InitValue and reports edits as strings;
 * ValueChanged fires only when the text differs from what is held.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace SYRORIX.JobScheduler.Client.UI.Components.WrappedComponents;
public class TextInput : ComponentBase
{
    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }
    object _initValue;
    [Parameter]
    public object InitValue { 
        get => _initValue; 
        set
        {
            // Compares object references, so a boxed value passed again counts as new and is
            // converted again.
            if(_initValue == value)
            {
                return;
            }
            _initValue = value;
            // Convert.ToString gives an empty string for null and formats numbers in the current
            // culture, so 1.5 may show as 1,5.
            Value = Convert.ToString(value);
        }
    }

    string _value;
    public string Value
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
        __builder.OpenComponent<TorviLix.BlazorFluentUI.Components.TextField.TextField>(0);
        __builder.AddAttribute(1, "Value", Value);
        __builder.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Value = value));
        __builder.CloseComponent();
    }
}
