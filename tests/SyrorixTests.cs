/*
 * Checks the endpoints that read job folders and piecemark files from the service's data
 * directory. The fixture is laid out on disk before the host starts, and each response is read
 * together with its HTTP status.
 */
using System.Net;
using System.Text.Json;
using TorviLix.Utilities.Http;

namespace SYRORIX.TaskScheduler.Tests;

public class SyrorixTests
{
    /// <summary>
    /// A service whose default data directory (in its application data folder) holds the jobs
    /// Beam and Column, Beam with a piecemark file, before the service opens it at its start.
    /// </summary>
    static (ServiceFactory, HttpClient) Start()
    {
        var factory = new ServiceFactory();
        // The folders must exist before CreateClient, because that call starts the host that opens
        // the directory.
        var data = Path.Combine(factory.AppData, "SYRORIX Task Scheduler", "DataDirectory");
        Directory.CreateDirectory(Path.Combine(data, "Column"));
        Directory.CreateDirectory(Path.Combine(data, "Beam"));
        // The blank line and the trailing space check that the reader drops empty entries and
        // trims the rest, which gives B1 and B2.
        File.WriteAllLines(Path.Combine(data, "Beam", "piecemarks.txt"), new[] { "B1", "", "B2 " });
        return (factory, factory.CreateClient());
    }

    /// <summary>
    /// Returns the status beside the body, so a test can check a refused call and its error keys
    /// together.
    /// </summary>
    static async Task<(HttpStatusCode, ResponseContent<List<string>>)> Get(HttpClient client, string url)
    {
        var response = await client.GetAsync("api/Syrorix/" + url);
        return (response.StatusCode, JsonSerializer.Deserialize<ResponseContent<List<string>>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!);
    }

    [Fact]
    public async Task GetJobsListsTheJobFoldersOfTheDataDirectory()
    {
        var (factory, client) = Start();
        // Disposing the factory at the end stops the host that Start began.
        using var _ = factory;

        var (status, response) = await Get(client, "GetJobs");
        Assert.Equal(HttpStatusCode.OK, status);
        // The expected order is by name, not the order in which the folders were created.
        Assert.Equal(new[] { "Beam", "Column" }, response.Content);
    }

    [Fact]
    public async Task GetPiecemarksForJobReadsTheJobsFileAndRefusesAnUnknownJob()
    {
        var (factory, client) = Start();
        using var _ = factory;

        Assert.Equal(new[] { "B1", "B2" }, (await Get(client, "GetPiecemarksForJob?jobName=Beam")).Item2.Content);
        // A job folder with no piecemark file gives an empty list rather than an error.
        Assert.Empty((await Get(client, "GetPiecemarksForJob?jobName=Column")).Item2.Content);
        var (status, response) = await Get(client, "GetPiecemarksForJob?jobName=Girder");
        Assert.Equal(HttpStatusCode.BadRequest, status);
        // An unknown job name is refused with 400 and a JobNotFound entry in the error map.
        Assert.Contains("JobNotFound", response.Errors.Keys);
    }
}
