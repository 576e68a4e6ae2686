// Stand-in for the CAD system's data directory: a folder on disk whose sub-folders are the CAD
// jobs; a text file in a job folder lists that job's piecemarks. The folder is set by the
// environment variable SYRORIX_DATA_DIRECTORY.

namespace DesignData.SYRORIX.Database;

public static class DataDirectory
{
    public static string Default =>
        Environment.GetEnvironmentVariable("SYRORIX_DATA_DIRECTORY")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SYRORIX Task Scheduler", "DataDirectory");

    /// <summary>
    /// The folder opened last, or null.
    /// </summary>
    public static string? Current { get; private set; }

    public static bool Open(string path)
    {
        if (!Directory.Exists(path))
            return false;
        Current = path;
        return true;
    }
}
