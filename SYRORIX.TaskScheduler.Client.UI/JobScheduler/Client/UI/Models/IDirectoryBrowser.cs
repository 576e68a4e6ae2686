namespace SYRORIX.JobScheduler.Client.UI.Models;

/// <summary>
/// Opens a folder picker and returns the chosen path.
/// </summary>
public interface IDirectoryBrowser
{
    string Open();
}
