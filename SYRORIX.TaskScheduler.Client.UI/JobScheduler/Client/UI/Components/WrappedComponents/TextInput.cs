using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace SYRORIX.JobScheduler.Client.UI.Components.WrappedComponents;
/// <summary>
/// Wraps a text field and reports each change of its text through ValueChanged.
/// </summary>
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
            if(_initValue == value)
            {
                return;
            }
            _initValue = value;
            // Null becomes an empty string, not null.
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
            // Strings are compared by content, so retyping the same text does not notify the
            // parent.
            ValueChanged.InvokeAsync(value);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TorviLix.BlazorFluentUI.Components.TextField.TextField>(0);
        __builder.AddAttribute(1, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Value));
        __builder.AddAttribute(2, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Value = __value, Value))));
        __builder.CloseComponent();
    }
#pragma warning restore 1998
}
