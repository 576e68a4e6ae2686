/*
 * Renders a page whose only output is a static "Jobs" heading, with no data loading or
 * interaction.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SYRORIX.TaskScheduler.Common.MAUI;

namespace SYRORIX.JobScheduler.Client.UI.Pages
{
    public class Jobs : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Jobs</h3>");
        }
    }
}
