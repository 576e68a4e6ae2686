/*
 * Shows a Select Folder button next to the current path. Clicking calls the injected
 * IDirectoryBrowser's Open and stores the returned text in Value. Value raises ValueChanged only
 * when the text differs, and a parent seeds the path through InitValue.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SYRORIX.JobScheduler.Client.UI.Models;

namespace SYRORIX.JobScheduler.Client.UI.Components;
public class DirectoryBrowser : ComponentBase
{
    [Inject]
    public IDirectoryBrowser Browser { get; set; }
    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }
    object _initValue;
    [Parameter]
    public object InitValue { 
        get => _initValue; 
        set
        {
            // Compares object references, so an equal value passed again as a different object
            // still counts as new; the Value setter then drops the repeat.
            if(_initValue == value)
            {
                return;
            }
            _initValue = value;
            // Convert.ToString turns null into an empty string, so a null start value still raises
            // ValueChanged with empty text the first time.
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


    private void OpenDirectoryBrowser()
    {
        // Open runs synchronously, and its result replaces Value directly.
        Value = Browser.Open();
    }
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "directoryBrowserContainer");
        __builder.AddAttribute(2, "b-i5lb6ou53n");
        __builder.OpenComponent<TorviLix.BlazorFluentUI.Components.Button.DefaultButton>(3);
        __builder.AddAttribute(4, "Text", "Select Folder");
        __builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDirectoryBrowser));
        __builder.CloseComponent();
        __builder.AddMarkupContent(6, "\r\n    ");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "b-i5lb6ou53n");
        __builder.AddContent(9, Value);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
