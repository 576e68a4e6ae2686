/*
 * Exposes one parameter, State, a HistoryStateType for the component to render.
 */
using Microsoft.AspNetCore.Components;
using SYRORIX.TaskScheduler.Common.MAUI;

namespace SYRORIX.JobScheduler.Client.UI.Components;

public partial class StateIcon
{
    [Parameter]
    public HistoryStateType State { get; set; }
}
