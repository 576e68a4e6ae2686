// Stand-in for the CAD system's data directory: a folder on disk whose sub-folders are the CAD
// jobs; the text file piecemarks.txt in a job folder lists that job's piecemarks, one per line. The
// folder is set by the environment variable SYRORIX_DATA_DIRECTORY.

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

public static class Job
{
    private const string PiecemarkFile = "piecemarks.txt";

    /// <summary>
    /// The job folders of the open data directory, by name.
    /// </summary>
    public static List<string> GetJobs()
    {
        return Directory.GetDirectories(DataDirectory.Current!).Select(x => Path.GetFileName(x)).Order().ToList();
    }

    /// <summary>
    /// The non-blank lines of the job's piecemark file; none when the job has no such file.
    /// </summary>
    public static List<string> GetPiecemarks(string job)
    {
        var file = Path.Combine(DataDirectory.Current!, job, PiecemarkFile);
        if (!File.Exists(file))
            return new List<string>();
        return File.ReadAllLines(file).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
    }
}
