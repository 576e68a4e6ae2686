/*
 * Renders a card whose background is Color under a linear gradient from GradientColor1 to
 * GradientColor2. A top row holds the Icon and TopLineText, and a bottom row holds BottomLineText;
 * every parameter is used as given, with no defaults.
 */
using Microsoft.AspNetCore.Components;
using TorviLix.BlazorFluentUI.Components.Icon;
using Microsoft.AspNetCore.Components.Rendering;

namespace SYRORIX.JobScheduler.Client.UI.Components;
public class ColoredContainer : ComponentBase
{
    [Parameter]
    public string TopLineText { get; set; }
    [Parameter]
    public string BottomLineText { get; set; }
    [Parameter]
    public IconTypes Icon { get; set; }
    [Parameter]
    public string Color { get; set; }
    [Parameter]
    public string GradientColor1 { get; set; }
    [Parameter]
    public string GradientColor2 { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "coloredContianer");
        // The style text is built by concatenation, so a null color becomes empty text; with
        // either gradient color missing the gradient is not valid CSS and only background-color
        // applies.
        __builder.AddAttribute(2, "style", "background-color: " + Color + ";  background-image: linear-gradient(" + GradientColor1 + ", " + GradientColor2 + ");");
        __builder.AddAttribute(3, "b-04hc89q5o7");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "topLineContainer");
        __builder.AddAttribute(6, "b-04hc89q5o7");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "b-04hc89q5o7");
        // The icon shown is picked by the Icon parameter, passed on as IconType.
        __builder.OpenComponent<Icon>(9);
        __builder.AddAttribute(10, "IconType", Icon);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\r\n        ");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "b-04hc89q5o7");
        __builder.AddContent(14, TopLineText);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(15, "\r\n    ");
        __builder.OpenElement(16, "div");
        __builder.AddAttribute(17, "class", "bottomContainer");
        __builder.AddAttribute(18, "b-04hc89q5o7");
        __builder.AddContent(19, BottomLineText);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
