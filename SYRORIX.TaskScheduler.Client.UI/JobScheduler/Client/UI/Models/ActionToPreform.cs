namespace SYRORIX.JobScheduler.Client.UI.Models;

/// <summary>
/// The scheduler actions the Overview page's buttons ask the server for.
/// </summary>
public enum ActionToPreform
{
    _Start,
    Standby,
    ShutDown,
    PauseAll,
    ResumeAll,
}
