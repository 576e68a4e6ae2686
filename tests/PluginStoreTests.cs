/*
 * Checks three things: a plugin job's trigger added over HTTP survives a host restart that reuses
 * the same application data folder; the migrator serializer reads Quartz's binary job data and
 * round-trips its own JSON; and HttpUtil reports a refused GET, POST or DELETE as 401 with default
 * content.
 */
using System.Net;
using System.Text;
using Quartz;
using Quartz.Simpl;
using SYRORIX.TaskScheduler.Common.MAUI;
using TorviLix.Utilities.Http;

namespace SYRORIX.TaskScheduler.Tests;

public class PluginStoreTests
{
    [Fact]
    public async Task StoredPluginJobAndItsTriggerResolveAgainAfterARestartOverTheSameDatabase()
    {
        string appData;
        // The first host is disposed before the second starts, so the second opens the database
        // the first left in the shared folder instead of running beside it.
        using (var first = new ServiceFactory())
        {
            appData = first.AppData;
            var added = await new HttpUtil(first.CreateClient()).PostRequest<bool, AddTriggerDTO>("api/Scheduler/AddTrigger", PluginJobTests.Trigger("kept", TriggerType.DailyCron, "/data"));
            Assert.True(added.Content);
        }

        // Passing the saved folder makes the constructor point XDG_CONFIG_HOME at it again rather
        // than creating a new temporary folder.
        using var second = new ServiceFactory(true, appData);
        var http = new HttpUtil(second.CreateClient());
        var trigger = (await http.GetRequest<AddTriggerDTO>("api/Trigger/GetTrigger", new QueryStringParam("triggerName", "kept"))).Content;

        // Loaded from the bytes of Plugins/ExamplePlugin.dll, so it has no location.
        Assert.Equal("", PluginHelper.PluginAssemblies["ExamplePlugin"].Location);
        // Both the job name and the Folder entry of the job data map must come back as they were
        // sent before the restart.
        Assert.Equal(("Write Values", "/data"), (trigger.Job, $"{trigger.MapData.Single(x => x.Name == "Folder").Value}"));
        Assert.Contains((await http.GetRequest<List<QuartzJobDTO>>("api/Scheduler/GetJobs")).Content, x => x.DisplayName == "Write Values");
    }

    [Fact]
    public void MigratorSerializerReadsBinaryRecordsAndWritesAndReadsJson()
    {
        var serializer = new MigratorSerializer();
        serializer.Initialize();
        var map = new JobDataMap { ["Folder"] = "/data", ["Number"] = "3" };

        // BinaryObjectSerializer writes the binary format, so this checks that the migrator reads
        // records in that format as well as its own.
        var fromBinary = serializer.DeSerialize<JobDataMap>(new BinaryObjectSerializer().Serialize(map));
        var json = serializer.Serialize(map);
        var fromJson = serializer.DeSerialize<JobDataMap>(json);

        Assert.Equal(("/data", "3"), (fromBinary.GetString("Folder"), fromBinary.GetString("Number")));
        // A leading brace shows that the migrator writes new records as JSON, not in the binary
        // format.
        Assert.StartsWith("{", Encoding.UTF8.GetString(json));
        Assert.Equal(("/data", "3"), (fromJson.GetString("Folder"), fromJson.GetString("Number")));
    }
}

public class HttpUtilTests
{
    [Fact]
    public async Task EachVerbReports401WithoutContent()
    {
        // With licensed false the program's own registration stands, and every call below is
        // expected to be refused.
        using var factory = new ServiceFactory(false, null);
        var http = new HttpUtil(factory.CreateClient());
        var dto = PluginJobTests.Trigger("refused", TriggerType.Simple, "/data");

        var get = await http.GetRequest<List<TriggerDTO>>("api/Trigger/GetTriggers");
        var post = await http.PostRequest("api/Scheduler/AddTrigger", dto);
        var postBool = await http.PostRequest<bool, AddTriggerDTO>("api/Scheduler/AddTrigger", dto);
        var delete = await http.DeleteRequest<bool>("api/Trigger/DeleteTrigger", new QueryStringParam("triggerName", "refused"));

        Assert.Equal(new[] { HttpStatusCode.Unauthorized }, new[] { get.Status, post.Status, postBool.Status, delete.Status }.Distinct());
        // When a call is refused, reference-typed content stays null and bool content stays false.
        Assert.Equal((null, null, false, false), (get.Content, post.Content, postBool.Content, delete.Content));
    }
}
