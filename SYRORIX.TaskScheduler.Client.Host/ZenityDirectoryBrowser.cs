using System.Diagnostics;
using SYRORIX.JobScheduler.Client.UI.Models;

namespace SYRORIX.TaskScheduler.Client.Host;

/// <summary>
/// Opens a folder dialog on this machine's display with zenity; a cancelled dialog gives no folder.
/// </summary>
public class ZenityDirectoryBrowser : IDirectoryBrowser
{
    public string Open()
    {
        using var process = Process.Start(new ProcessStartInfo("zenity", "--file-selection --directory") { RedirectStandardOutput = true });
        var folder = process!.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return process.ExitCode == 0 ? folder : "";
    }
}
