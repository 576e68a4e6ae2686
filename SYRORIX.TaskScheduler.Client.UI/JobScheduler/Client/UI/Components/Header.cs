/*
 * Renders Text as the plain content of a div with the headerContainer class; a null Text leaves
 * the div empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SYRORIX.JobScheduler.Client.UI.Components;
public class Header : ComponentBase
{
    [Parameter]
    public string Text { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "headerContainer");
        __builder.AddAttribute(2, "b-tu3p7yf94b");
        __builder.AddContent(3, Text);
        __builder.CloseElement();
    }
}
