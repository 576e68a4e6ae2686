// Stand-in for the maker's component library (TorviLix.BlazorFluentUI): buttons and icons rendered
// as plain HTML that raise OnClick.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using IconComponent = TorviLix.BlazorFluentUI.Components.Icon.Icon;
using TorviLix.BlazorFluentUI.Components.Icon;

namespace TorviLix.BlazorFluentUI.Components.Icon
{
    public enum IconTypes
    {
        CheckMark,
        ErrorBadge,
        Play,
        Pause,
        Sleep,
        PowerButton,
        Edit,
        Delete,
    }

    /// <summary>A span carrying the icon's name.</summary>
    public class Icon : ComponentBase
    {
        [Parameter] public IconTypes IconType { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "ms-Icon ms-Icon--" + IconType);
            b.AddContent(2, IconType.ToString());
            b.CloseElement();
        }
    }
}

namespace TorviLix.BlazorFluentUI.Components.Button
{
    public class DefaultButton : ComponentBase
    {
        [Parameter] public string? Text { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public bool IsPrimary { get; set; }
        [Parameter] public IconTypes? Icon { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public string? ClassName { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", $"ms-Button ms-Button--{(IsPrimary ? "primary" : "default")} {ClassName}".TrimEnd());
            b.AddAttribute(3, "style", Style);
            b.AddAttribute(4, "onclick", OnClick);
            if (Icon != null)
            {
                b.OpenComponent<IconComponent>(5);
                b.AddAttribute(6, "IconType", Icon.Value);
                b.CloseComponent();
            }
            b.AddContent(7, Text);
            b.CloseElement();
        }
    }

    public class IconButton : ComponentBase
    {
        [Parameter] public IconTypes Icon { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", "ms-Button ms-Button--icon");
            b.AddAttribute(3, "style", Style);
            b.AddAttribute(4, "onclick", OnClick);
            b.OpenComponent<IconComponent>(5);
            b.AddAttribute(6, "IconType", Icon);
            b.CloseComponent();
            b.CloseElement();
        }
    }
}
