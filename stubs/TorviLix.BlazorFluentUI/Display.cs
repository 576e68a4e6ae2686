// Stand-in for the maker's component library (TorviLix.BlazorFluentUI): label, spinner and modal
// rendered as plain HTML.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorviLix.BlazorFluentUI.Components.Label
{
    public class Label : ComponentBase
    {
        [Parameter] public string? Text { get; set; }
        [Parameter] public bool Hidden { get; set; }
        [Parameter] public string? Style { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (Hidden) return;
            b.OpenElement(0, "label");
            b.AddAttribute(1, "style", Style);
            b.AddContent(2, Text);
            b.CloseElement();
        }
    }
}

namespace TorviLix.BlazorFluentUI.Components.Spinner
{
    public class Spinner : ComponentBase
    {
        [Parameter] public bool IsLoading { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (!IsLoading) return;
            b.AddMarkupContent(0, "<div class=\"ms-Spinner\" role=\"status\">Loading…</div>");
        }
    }
}

namespace TorviLix.BlazorFluentUI.Components.Modal
{
    /// <summary>
    /// A window over an overlay, shown only while ShowWindow. Clicking the overlay closes it when
    /// CanLightDismiss; the header holds a close button.
    /// </summary>
    public class Modal : ComponentBase
    {
        [Parameter] public bool CanLightDismiss { get; set; }
        [Parameter] public bool ShowHeader { get; set; } = true;
        [Parameter] public bool ShowWindow { get; set; }
        [Parameter] public EventCallback<bool> ShowWindowChanged { get; set; }
        [Parameter] public RenderFragment? Content { get; set; }

        private Task Close()
        {
            ShowWindow = false;
            return ShowWindowChanged.InvokeAsync(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            if (!ShowWindow) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-Modal");
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "ms-Modal-overlay");
            if (CanLightDismiss)
                b.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, Close));
            b.CloseElement();
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "ms-Modal-window");
            if (ShowHeader)
            {
                b.OpenElement(7, "button");
                b.AddAttribute(8, "class", "ms-Modal-close");
                b.AddAttribute(9, "onclick", EventCallback.Factory.Create(this, Close));
                b.AddContent(10, "×");
                b.CloseElement();
            }
            b.AddContent(11, Content);
            b.CloseElement();
            b.CloseElement();
        }
    }
}
