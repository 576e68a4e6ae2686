/*
 * Renders one labeled row: Key sits in a first column whose pixel width is FirstColumnWidth, with
 * Value beside it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SYRORIX.JobScheduler.Client.UI.Components;
public class KeyValueRow : ComponentBase
{
    [Parameter]
    public string Key { get; set; }
    [Parameter]
    public object Value { get; set; }
    [Parameter]
    public int FirstColumnWidth { get; set; }
    [Parameter]
    public bool ShowBottomBorder { get; set; } = true;
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "keyValueContainer");
        // The bottom border is on unless ShowBottomBorder is false, which leaves the style empty.
        __builder.AddAttribute(2, "style", ShowBottomBorder ? "border-bottom: 1px solid var(--palette-Black);" : "");
        __builder.AddAttribute(3, "b-kg167a3q91");
        __builder.OpenElement(4, "div");
        // Left unset, the width is 0 and the style reads width: 0px.
        __builder.AddAttribute(5, "style", "width: " + FirstColumnWidth.ToString() + "px;");
        __builder.AddAttribute(6, "b-kg167a3q91");
        __builder.AddContent(7, Key);
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n    ");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "b-kg167a3q91");
        // Value may be any object, and its text form is what appears.
        __builder.AddContent(11, Value);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
