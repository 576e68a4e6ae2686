/*
 * Drives the client's Shell component with bUnit against a live scheduler service on Kestrel, so
 * every page's HTTP call reaches real controllers and a real Quartz scheduler. ClientService is an
 * xUnit class fixture shared by all tests of a class. It seeds the CAD job folders and the shared
 * settings file, then starts the server. ShellContext points XDG_CONFIG_HOME at the same app-data
 * folder, overrides the address and ports in memory, and registers the services the pages resolve.
 * Tests render the Shell, act through Do and poll with Wait because page data arrives
 * asynchronously, then check both markup and the service's own state.
 */
using System.Net;
using System.Text.Json;
using AngleSharp.Dom;
using Blazored.Toast;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using SYRORIX.JobScheduler.Client.UI.Models;
using SYRORIX.JobScheduler.Client.UI.Services;
using SYRORIX.TaskScheduler.Client.Host.Components;
using SYRORIX.TaskScheduler.Common.MAUI;
using TorviLix.Utilities.Http;
using static SYRORIX.TaskScheduler.Tests.ClientContext;

namespace SYRORIX.TaskScheduler.Tests;

/// <summary>
/// A service on Kestrel for the client to call: the example plugin loaded, CAD jobs Beam and Column
/// (Beam with piecemarks B1 and B2) in its data directory, and its discovery port its HTTP port
/// + 1001, as the client's Pong handler expects.
/// </summary>
public class ClientService : ServiceFactory
{
    /// <summary>
    /// Chains to the protected constructor with licensed set to true.
    /// </summary>
    public ClientService() : this(true)
    {
    }

    /// <summary>
    /// Every file is written before StartServer at the end, so the data folders, piecemarks and
    /// saved ports exist when the server starts.
    /// </summary>
    protected ClientService(bool licensed) : base(licensed, null)
    {
        // The data directory lives under the fixture's AppData, and the application name is the
        // same one that JsonConfigService is given below.
        var data = Path.Combine(AppData, "SYRORIX Task Scheduler", "DataDirectory");
        Directory.CreateDirectory(Path.Combine(data, "Column"));
        Directory.CreateDirectory(Path.Combine(data, "Beam"));
        // Only Beam gets a piecemarks file, which is where the Members option's list of B1 and B2
        // comes from in FireNowSavesEveryOptionAndRunsTheJob; Column has none.
        File.WriteAllLines(Path.Combine(data, "Beam", "piecemarks.txt"), ["B1", "B2"]);
        var config = new JsonConfigService("SYRORIX Task Scheduler");
        // The HTTP port is whatever the settings file already holds, so the client and this
        // fixture agree on it without passing it around.
        Port = config.Configuration.ServerConfig.ServerPort;
        // The discovery port is derived as HTTP port + 1001, so 5000 gives 6001. ShellContext
        // repeats the same arithmetic on the client side.
        config.Configuration.ServerConfig.ServerDiscoveryPort = Port + 1001;
        config.Save();
        UseKestrel();
        StartServer();
    }

    public int Port { get; }
    /// <summary>
    /// Resolved from the service's container on each access; .Result blocks until the factory hands
    /// back the scheduler.
    /// </summary>
    public IScheduler Scheduler => Services.GetRequiredService<ISchedulerFactory>().GetScheduler().Result;
}

/// <summary>
/// Same setup with licensed set to false; used only by ClientUnlicensedTests.
/// </summary>
public class UnlicensedClientService() : ClientService(false);

/// <summary>
/// The host's Shell with the classes the host registers, reading the settings file it shares with
/// the service (as on one machine) and pointed at 127.0.0.1 with auto discovery off; the folder
/// dialog answers a new temporary folder.
/// </summary>
public abstract class ShellContext : BunitContext
{
    /// <summary>
    /// A fixed zone makes trigger times convert predictably, and its abbreviation shows as "(IST)"
    /// in the triggers list header.
    /// </summary>
    protected static readonly TimeZoneInfo Zone = TimeZoneInfo.FindSystemTimeZoneById("Asia/Kolkata");
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own empty temporary folder. The
    /// folder dialog returns it, and jobs write their output files there.
    /// </summary>
    protected readonly string Folder = Directory.CreateTempSubdirectory("syrorix-client").FullName;
    protected readonly JsonConfigService Config;
    protected readonly ClientService Service;

    /// <summary>
    /// Answers every Open call with the fixed folder and never shows a dialog.
    /// </summary>
    class FolderDialog(string folder) : IDirectoryBrowser
    {
        public string Open() => folder;
    }

    /// <summary>
    /// The order matters: XDG_CONFIG_HOME is set before Config is built, so the client's settings
    /// resolve under the service's AppData. Registrations come last because they capture Config and
    /// the server values.
    /// </summary>
    protected ShellContext(ClientService service)
    {
        Service = service;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", service.AppData);
        Config = new JsonConfigService("SYRORIX Task Scheduler");
        // These values are changed in memory and not saved. That is why a Settings test that saves
        // other values to the shared file does not change the address the next test uses.
        var server = Config.Configuration.ServerConfig;
        (server.ServerLocation, server.ServerPort, server.ServerDiscoveryPort, server.CanAutoDiscovery) = ("127.0.0.1", service.Port, service.Port + 1001, false);
        // Overrides whatever zone the file holds, so every test starts in Zone even after Settings
        // has saved "local" or another zone.
        Config.Configuration.UiConfig.TimeZoneID = Zone.Id;
        // In Loose mode, JS calls that have no setup return defaults instead of failing the
        // render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The clock module's size query answers [250, 250, 0, 0] for any arguments.
        JSInterop.SetupModule("./_content/SYRORIX.TaskScheduler.Client.UI/js/Clock.js").Setup<double[]>("GetWidthAndHeight", _ => true).SetResult([250, 250, 0, 0]);
        Services.AddSingleton(Config);
        // This is a factory, so it runs on first resolution and reads CanAutoDiscovery then. The
        // discovery test sets it to true before Render and is still picked up.
        Services.AddSingleton(_ => new NetworkDiscovery(server.ServerDiscoveryPort, server.CanAutoDiscovery));
        Services.AddSingleton<HttpUtil2>();
        Services.AddScoped<WpfPageNavigator>();
        Services.AddSingleton<IDirectoryBrowser>(new FolderDialog(Folder));
        Services.AddBlazoredToast();
    }

    /// <summary>Renders the Shell (it starts on Overview) and clicks the menu entry.</summary>
    protected IRenderedComponent<Shell> Open(string menu)
    {
        // Single throws unless exactly one nav button's text equals the menu text.
        var cut = Render<Shell>();
        Do(cut, () => cut.FindAll("nav button").Single(x => x.TextContent == menu).Click());
        return cut;
    }

    /// <summary>
    /// WaitForAssertion re-runs the assertion after each render until it passes or 15 seconds
    /// elapse.
    /// </summary>
    protected static void Wait(IRenderedComponent<Shell> cut, Action assertion) => cut.WaitForAssertion(assertion, TimeSpan.FromSeconds(15));

    /// <summary>Finds and fires in one turn of the renderer.</summary>
    protected static void Do(IRenderedComponent<Shell> cut, Action action) => cut.InvokeAsync(action).Wait();

    /// <summary>
    /// EndsWith lets an icon's text come before the label, and Last takes the latest matching
    /// button in document order.
    /// </summary>
    protected static IElement Button(IRenderedComponent<Shell> cut, string text) => cut.FindAll("button").Last(x => x.TextContent.EndsWith(text));

    /// <summary>The value of an Overview row.</summary>
    protected static string Row(IRenderedComponent<Shell> cut, string key) =>
        cut.FindAll(".keyValueContainer").Single(x => x.Children[0].TextContent.Trim() == key).Children[1].TextContent.Trim();
}

/// <summary>
/// All tests in this class share one service and scheduler through the fixture, so each test adds
/// triggers under a name no other test uses.
/// </summary>
public class ClientPageTests(ClientService service) : ShellContext(service), IClassFixture<ClientService>
{
    /// <summary>
    /// This is the same singleton the pages use, so it reaches the service through the address and
    /// port set in ShellContext.
    /// </summary>
    HttpUtil2 Http => Services.GetRequiredService<HttpUtil2>();

    /// <summary>
    /// Reads a trigger back through the API rather than the scheduler, returning the same DTO shape
    /// the editor saves.
    /// </summary>
    Task<ResponseContent<AddTriggerDTO>> GetTrigger(string name) => Http.GetRequest<AddTriggerDTO>("Trigger/GetTrigger", new QueryStringParam("triggerName", name));

    /// <summary>
    /// Returns null when no row matches, which lets the delete test wait for the row to disappear.
    /// </summary>
    static IElement TriggerRow(IRenderedComponent<Shell> cut, string name) => cut.FindAll("tbody tr").FirstOrDefault(x => x.Children[0].TextContent == name);

    /// <summary>The editor cell of a task option on the trigger page.</summary>
    static IElement Option(IRenderedComponent<Shell> cut, string name) => cut.FindAll("tr").Last(x => x.FirstElementChild?.TextContent.Trim() == name).Children[1];

    /// <summary>
    /// Single requires exactly one dropdown or text field with that label; the selector then picks
    /// its select or input.
    /// </summary>
    static IElement Labelled(IRenderedComponent<Shell> cut, string label, string selector) =>
        cut.FindAll(".ms-Dropdown, .ms-TextField").Single(x => x.QuerySelector("label")?.TextContent == label).QuerySelector(selector)!;

    /// <summary>
    /// Null when no option in the editor carries the selected attribute.
    /// </summary>
    static string Selected(IRenderedComponent<Shell> cut, string option) => Option(cut, option).QuerySelector("option[selected]")?.TextContent;

    /// <summary>
    /// Triggers, New Trigger (its Daily Time editor shows once its lists are loaded), the example
    /// job chosen and its options loaded with the CAD jobs, and the name typed.
    /// </summary>
    IRenderedComponent<Shell> NewTrigger(string name)
    {
        // Each step waits for the page to settle before acting, so clicks never land on controls
        // that are not yet rendered.
        var cut = Open("Triggers");
        Wait(cut, () => Button(cut, "New Trigger"));
        Do(cut, () => Button(cut, "New Trigger").Click());
        // The Daily Time display text appears only once the dropdown lists are loaded.
        Wait(cut, () => cut.Find(".displayText"));
        Do(cut, () => Pick(Labelled(cut, "Job Plugin", "select"), "Write Values"));
        // Waiting for the empty entry plus the service's Beam and Column folders proves the chosen
        // job's options were fetched.
        Wait(cut, () => Assert.Equal(["", "Beam", "Column"], Option(cut, "CadJob").QuerySelectorAll("option").Select(x => x.TextContent)));
        // The name is typed last, so the uniqueness check runs on the final name.
        Do(cut, () => Labelled(cut, "Trigger Name", "input").Change(name));
        return cut;
    }

    [Fact]
    public void DiscoveryFindsTheServiceByItsPongAndTheClientTalksToIt()
    {
        // The configured port has nothing behind it; with discovery off (every other test) it is used.
        Config.Configuration.ServerConfig.CanAutoDiscovery = true;
        // Nothing listens on a free port, so the Overview can only load if discovery replaces this
        // address with the service's.
        Config.Configuration.ServerConfig.ServerPort = ServiceFactory.FreePort();

        // The Shell opens on Overview, so no menu click is needed.
        var cut = Render<Shell>();

        // The Overview row appears only after a successful call to the service.
        Wait(cut, () => Assert.Equal("False", Row(cut, "In Standby Mode")));
        // The discovered location is the service's HTTP port on loopback, not the discovery port
        // that answered.
        Assert.Equal(new IPEndPoint(IPAddress.Loopback, Service.Port), Services.GetRequiredService<NetworkDiscovery>().ServerLocation);
    }

    [Fact]
    public async Task OverviewShowsTheSchedulerAndStandbyAndStartChangeItAndReload()
    {
        // Read before rendering so the displayed values can be compared with the scheduler's own
        // metadata.
        var meta = await Service.Scheduler.GetMetaData();
        var cut = Render<Shell>();

        Wait(cut, () => Assert.Equal("False", Row(cut, "In Standby Mode")));
        // Compares the last child of each top-line box: the executed-job count from the metadata,
        // then two zeros.
        Assert.Equal([$"{meta.NumberOfJobsExecuted}", "0", "0"], cut.FindAll(".topLineContainer").Select(x => x.LastElementChild!.TextContent.Trim()));
        Assert.Equal((meta.SchedulerName, meta.JobStoreType.FullName, $"{meta.ThreadPoolSize}"), (Row(cut, "Scheduler Name"), Row(cut, "Job Store Type"), Row(cut, "Thread Pool Size")));

        // Each click is checked against the live scheduler as well as the displayed row.
        Do(cut, () => Button(cut, "Standby").Click());
        Wait(cut, () => Assert.Equal("True", Row(cut, "In Standby Mode")));
        Assert.True(Service.Scheduler.InStandbyMode);
        Do(cut, () => Button(cut, "Start").Click());
        Wait(cut, () => Assert.Equal("False", Row(cut, "In Standby Mode")));
        Assert.False(Service.Scheduler.InStandbyMode);
    }

    [Fact]
    public async Task TriggersListInTheDisplayZoneDeleteAsksFirstAndNewTriggerOpensTheTriggerPage()
    {
        // Added through the API, so the list shows a trigger the page did not create.
        await Http.PostRequest<bool, AddTriggerDTO>("Scheduler/AddTrigger", PluginJobTests.Trigger("listed", TriggerType.DailyCron, Folder));
        var trigger = (await Service.Scheduler.GetTrigger(new TriggerKey("listed")))!;
        // The list gives whole seconds.
        string Shown(DateTimeOffset utc, TimeZoneInfo zone) => $"{TimeZoneInfo.ConvertTimeFromUtc(utc.UtcDateTime.AddTicks(-(utc.Ticks % TimeSpan.TicksPerSecond)), zone)}";
        var cut = Open("Triggers");

        Wait(cut, () => Assert.NotNull(TriggerRow(cut, "listed")));
        // The job's header cell spans grid columns and appears once for the job.
        Assert.Single(cut.FindAll("td[style*=grid-column]"), x => x.TextContent == "Write Values");
        Assert.Contains("Next Fire Time (IST)", cut.Markup);
        // The first seven cells are name, group, job, start time, two empty cells and the next
        // fire time.
        Assert.Equal(["listed", "DEFAULT", "Write Values", Shown(trigger.StartTimeUtc, Zone), "", "", Shown(trigger.GetNextFireTimeUtc()!.Value, Zone)],
            TriggerRow(cut, "listed")!.Children.Take(7).Select(x => x.TextContent));

        // "local", which Settings saves for the machine's zone, shows the times in that zone.
        Config.Configuration.UiConfig.TimeZoneID = "local";
        // A fresh render reads the changed in-memory setting; cut keeps its earlier zone.
        var local = Open("Triggers");
        Wait(local, () => Assert.Equal(Shown(trigger.StartTimeUtc, TimeZoneInfo.Local), TriggerRow(local, "listed")!.Children[3].TextContent));

        // The delete icon sits inside the button that is clicked, hence ParentElement.
        Do(cut, () => TriggerRow(cut, "listed")!.QuerySelector(".ms-Icon--Delete")!.ParentElement!.Click());
        // The confirmation modal appears before anything is removed.
        Assert.Equal("Do you want to delete listed?", cut.Find(".ms-Modal h1").TextContent);
        Do(cut, () => cut.Find(".deleteBtn").Click());
        Wait(cut, () => Assert.Null(TriggerRow(cut, "listed")));
        // Removal is checked on the scheduler itself, not only in the list.
        Assert.Null(await Service.Scheduler.GetTrigger(new TriggerKey("listed")));

        // This uses the first render, cut, which returns to its list after the delete.
        Do(cut, () => Button(cut, "New Trigger").Click());
        Assert.Equal("AddTrigger", cut.Find("main h3").TextContent);
    }

    [Fact]
    public async Task NewTriggerShowsAnEditorPerOptionRefusesATakenNameAndAnEmptyRequiredOptionAndSavesADailyTime()
    {
        await Http.PostRequest<bool, AddTriggerDTO>("Scheduler/AddTrigger", PluginJobTests.Trigger("taken", TriggerType.DailyCron, Folder));
        // "taken" already exists, so the page must show the uniqueness error.
        var cut = NewTrigger("taken");

        // Each option's inputs: text, whole and decimal spin buttons, toggle, folder button, CAD job
        // list, and the members' toggles with the piecemark list.
        string Editor(string name) => string.Join(" ", Option(cut, name).QuerySelectorAll("input, select, button").Select(x => x.GetAttribute("step") ?? x.GetAttribute("type") ?? x.LocalName));
        Assert.Equal(["input", "1", "any", "checkbox", "button", "select", "checkbox checkbox checkbox select"],
            new[] { "Text", "Number", "Ratio", "Flag", "Folder", "CadJob", "Members" }.Select(Editor));
        Wait(cut, () => Assert.Contains("The Task name must be unique", cut.Markup));

        Do(cut, () => Labelled(cut, "Trigger Name", "input").Change("daily"));
        Wait(cut, () => Assert.DoesNotContain("The Task name must be unique", cut.Markup));
        // Folder is the only required option and it is still empty, so saving is refused and
        // nothing is stored.
        Do(cut, () => Button(cut, "Save").Click());
        Wait(cut, () => Assert.Contains("Folder is invalid", cut.Markup));
        Assert.Null(await Service.Scheduler.GetTrigger(new TriggerKey("daily")));

        // The dialog answers with Folder, which fills the required option.
        Do(cut, () => Button(cut, "Select Folder").Click());
        Do(cut, () => Pick(Labelled(cut, "Misfire Instruction", "select"), "Ignore Missed Task"));
        // Hour 9 with the PM selector gives hour 21, so the cron becomes "0 0 21 ? * WED *".
        Do(cut, () => cut.FindAll("input.ms-SpinButton")[0].Change("9"));
        Do(cut, () => cut.Find(".selectorBtn.pm").Click());
        // The day checkboxes run Monday first, so index 2 is Wednesday.
        Do(cut, () => cut.FindAll(".ms-CheckboxGroup input")[2].Change(true));
        Do(cut, () => Button(cut, "Save").Click());

        Wait(cut, () => Assert.NotNull(TriggerRow(cut, "daily")));
        var saved = (await GetTrigger("daily")).Content;
        // MisfireType.DoNothing is what "Ignore Missed Task" saves.
        Assert.Equal((TriggerType.DailyCron, "0 0 21 ? * WED *", (int)MisfireType.DoNothing, Folder),
            (saved.TriggerType, saved.DailyCronTrigger!.CronExpression, saved.MisfireInstruction, $"{saved.MapData.Single(x => x.Name == "Folder").Value}"));
    }

    [Fact]
    public async Task FireNowSavesEveryOptionAndRunsTheJob()
    {
        var cut = NewTrigger("fire-now");

        // The second trigger-type choice is Fire Now.
        Do(cut, () => cut.FindAll(".ms-ChoiceField input")[1].Change(true));
        // Once now and again in a minute, so that it is still listed after its first run.
        Wait(cut, () => Assert.Empty(cut.FindAll(".displayText")));
        // With the minute unit from the defaults, this gives a one-minute repeat.
        Do(cut, () => cut.FindAll("input.ms-SpinButton")[1].Change("1"));
        Do(cut, () => Option(cut, "Text").QuerySelector("input")!.Change("typed"));
        Do(cut, () => Option(cut, "Number").QuerySelector("input")!.Change("7"));
        Do(cut, () => Option(cut, "Ratio").QuerySelector("input")!.Change("1.5"));
        Do(cut, () => Option(cut, "Flag").QuerySelector("input")!.Change(true));
        Do(cut, () => Option(cut, "Folder").QuerySelector("button")!.Click());
        Do(cut, () => Pick(Option(cut, "CadJob").QuerySelector("select")!, "Beam"));
        // Clearing the first Members checkbox sets AllMembers to false, which loads Beam's
        // piecemarks into the list.
        Do(cut, () => Option(cut, "Members").QuerySelector("input")!.Change(false));
        Wait(cut, () => Assert.Equal(["B1", "B2"], Option(cut, "Members").QuerySelectorAll("select option").Select(x => x.TextContent)));
        Do(cut, () => Pick(Option(cut, "Members").QuerySelector("select")!, "B2"));
        Do(cut, () => Button(cut, "Save").Click());

        Wait(cut, () => Assert.NotNull(TriggerRow(cut, "fire-now")));
        // The job names its output file after the trigger. The loop polls for up to 100 × 100 ms,
        // so 10 seconds.
        var file = Path.Combine(Folder, "fire-now.txt");
        for (var i = 0; i < 100 && !File.Exists(file); i++)
            await Task.Delay(100);
        // The expected lines are in ordinal key order and include one entry not set on the page.
        // Members is serialized as JSON with its untouched flags false.
        Assert.Equal(["CadJob=Beam", "Flag=True", $"Folder={Folder}", "Members={\"AllMembers\":false,\"NoDummyMaterialsExceptConcrete\":false,\"NoDummyMaterialsExceptJoists\":false,\"PieceMarks\":[\"B2\"]}",
            "Number=7", "Ratio=1.5", "Text=typed", "__interal__.JobType=2"], await File.ReadAllLinesAsync(file));
    }

    [Fact]
    public async Task EditOpensATriggerWithItsValuesAndSavingReplacesIt()
    {
        // IgnoreMisfirePolicy is passed so the editor must show its label, "Run All Missed Tasks".
        var trigger = PluginJobTests.Trigger("edited", TriggerType.DailyCron, Folder, (int)MisfireType.IgnoreMisfirePolicy);
        trigger.MapData.Single(x => x.Name == "CadJob").Value = "Beam";
        await Http.PostRequest<bool, AddTriggerDTO>("Scheduler/AddTrigger", trigger);
        var cut = Open("Triggers");
        Wait(cut, () => Assert.NotNull(TriggerRow(cut, "edited")));
        // The edit icon sits inside the button that is clicked.
        Do(cut, () => TriggerRow(cut, "edited")!.QuerySelector(".ms-Icon--Edit")!.ParentElement!.Click());

        // The stored cron "0 30 14 ? * MON,WED *" is shown as "2 : 30 PM" in the 12-hour editor.
        Wait(cut, () => Assert.Equal(("2 : 30 PM", "Run All Missed Tasks", "Beam", "B1"),
            (cut.Find(".displayText").TextContent, Labelled(cut, "Misfire Instruction", "option[selected]")?.TextContent, Selected(cut, "CadJob"), Selected(cut, "Members"))));
        // The first choice, Daily Time, is checked for a DailyCron trigger.
        Assert.Equal([true, false], cut.FindAll(".ms-ChoiceField input").Select(x => x.HasAttribute("checked")).Take(2));
        // MON,WED map to checkbox indices 0 and 2.
        Assert.Equal([0, 2], cut.FindAll(".ms-CheckboxGroup input").Select((x, i) => (x, i)).Where(x => x.x.HasAttribute("checked")).Select(x => x.i));
        // These are the values the Trigger helper stores.
        Assert.Equal(["hi", "3", "2.5"], new[] { "Text", "Number", "Ratio" }.Select(x => Option(cut, x).QuerySelector("input")!.GetAttribute("value")));
        Assert.True(Option(cut, "Flag").QuerySelector("input")!.HasAttribute("checked"));
        Assert.Contains(Folder, Option(cut, "Folder").TextContent);

        Do(cut, () => Option(cut, "Text").QuerySelector("input")!.Change("changed"));
        // Hour 4 with the PM kept gives 16:30, so the saved cron becomes "0 30 16 ? * MON,WED *".
        Do(cut, () => cut.FindAll("input.ms-SpinButton")[0].Change("4"));
        Do(cut, () => Button(cut, "Save").Click());

        Wait(cut, () => Assert.NotNull(TriggerRow(cut, "edited")));
        var saved = (await GetTrigger("edited")).Content;
        // Job comes back as the job's display name, not its key.
        Assert.Equal(("Write Values", "0 30 16 ? * MON,WED *", (int)MisfireType.IgnoreMisfirePolicy, "changed"),
            (saved.Job, saved.DailyCronTrigger!.CronExpression, saved.MisfireInstruction, $"{saved.MapData.Single(x => x.Name == "Text").Value}"));
    }

    [Fact]
    public async Task SettingsSaveEachFieldAtOnceAndListTheServicesZones()
    {
        // The zone list comes from the service, not the client machine.
        var zones = (await Http.GetRequest<AddTriggerUiDropDownsDTO>("Scheduler/GetTriggerPropertiesForDropDowns")).Content.TimeZones;
        var tokyo = zones.Single(x => x.Id == "Asia/Tokyo");
        // The zone picker may still be saving what it loaded, on the renderer's thread.
        Configuration Saved()
        {
            // Re-reads the shared file on every call. While the file is mid-write, a JSON or IO
            // error is retried every 20 ms. Once 50 attempts have failed, the exception
            // propagates.
            for (var attempt = 0; ; attempt++)
                try { return new JsonConfigService("SYRORIX Task Scheduler").Configuration; }
                catch (Exception e) when (e is JsonException or IOException && attempt < 50) { Thread.Sleep(20); }
        }
        var cut = Open("Settings");
        // The select must list exactly the service's zones, in the service's order.
        Wait(cut, () => Assert.Equal(zones.Select(x => x.DisplayName), cut.FindAll("select option").Select(x => x.TextContent)));

        // Each assertion follows its change with no wait, so every field must be written to the
        // file as it changes.
        Do(cut, () => cut.FindAll(".ms-Toggle input")[0].Change(true));
        Assert.True(Saved().ServerConfig.CanAutoDiscovery);
        // Spin button 0 is the discovery port and spin button 1 is the server port.
        Do(cut, () => cut.FindAll("input.ms-SpinButton")[0].Change("7001"));
        Assert.Equal(7001, Saved().ServerConfig.ServerDiscoveryPort);
        Do(cut, () => cut.Find(".ms-TextField input").Change("scheduler-host"));
        Assert.Equal("scheduler-host", Saved().ServerConfig.ServerLocation);
        Do(cut, () => cut.FindAll("input.ms-SpinButton")[1].Change("5601"));
        Assert.Equal(5601, Saved().ServerConfig.ServerPort);
        Do(cut, () => cut.FindAll(".ms-Toggle input")[1].Change(true));
        Assert.Equal("local", Saved().UiConfig.TimeZoneID);

        // Opened again, the page reads local display back as on and keeps it.
        var again = Open("Settings");
        // Waiting for Tokyo means the zone list has loaded before the toggle is read.
        Wait(again, () => Assert.Contains(tokyo.DisplayName, again.FindAll("select option").Select(x => x.TextContent)));
        Assert.True(again.FindAll(".ms-Toggle input")[1].HasAttribute("checked"));
        // Opening the page must not overwrite the stored "local".
        Assert.Equal("local", Saved().UiConfig.TimeZoneID);
        Do(again, () => again.FindAll(".ms-Toggle input")[1].Change(false));
        // Turning local display off stores the machine's actual zone id instead of "local".
        Assert.Equal(TimeZoneInfo.Local.Id, Saved().UiConfig.TimeZoneID);
        Do(again, () => Pick(again.Find("select"), tokyo.DisplayName!));
        Assert.Equal(tokyo.Id, Saved().UiConfig.TimeZoneID);
    }

    [Fact]
    public async Task EditingAFireNowTriggerSavedWithoutAMisfireChoiceSavesIt()
    {
        // Quartz stores its default instruction (0), which the page does not offer.
        await Http.PostRequest<bool, AddTriggerDTO>("Scheduler/AddTrigger", PluginJobTests.Trigger("unchosen", TriggerType.Simple, Folder));
        var cut = Open("Triggers");
        Wait(cut, () => Assert.NotNull(TriggerRow(cut, "unchosen")));
        Do(cut, () => TriggerRow(cut, "unchosen")!.QuerySelector(".ms-Icon--Edit")!.ParentElement!.Click());
        // The editor opens on the Fire Now page for a Simple trigger.
        Wait(cut, () => Assert.Contains("Fire Now Trigger Properties", cut.Markup));

        Do(cut, () => Option(cut, "Text").QuerySelector("input")!.Change("again"));
        Do(cut, () => Button(cut, "Save").Click());

        Wait(cut, () => Assert.NotNull(TriggerRow(cut, "unchosen")));
        // Value comes back deserialized, so it is compared through ToString.
        Assert.Equal("again", (await GetTrigger("unchosen")).Content.MapData.Single(x => x.Name == "Text").Value!.ToString());
    }

    [Fact]
    public async Task AServiceThatRefusesTheConnectionOrIsNotDiscoveredAnswersCouldNotConnect()
    {
        var config = new JsonConfigService("SYRORIX Task Scheduler");
        // A fresh ServerConfig with a free port, so the connection is refused.
        config.Configuration.ServerConfig = new() { ServerLocation = "127.0.0.1", ServerPort = ServiceFactory.FreePort() };

        // A discovery port of 0 with discovery off; no search is attempted.
        var result = await new HttpUtil2(config, new NetworkDiscovery(0, false)).GetRequest<List<TriggerDTO>>("Trigger/GetTriggers");

        // A refused connection surfaces as a 500 with the single error key "Could not Connect".
        Assert.Equal((HttpStatusCode.InternalServerError, "Could not Connect"), (result.Status, result.Errors.Keys.Single()));

        // Discovery that finds no server leaves the configured address.
        config.Configuration.ServerConfig.CanAutoDiscovery = true;
        // With discovery on but nothing found, the configured address is used and fails the same
        // way.
        result = await new HttpUtil2(config, new NetworkDiscovery(0, false)).GetRequest<List<TriggerDTO>>("Trigger/GetTriggers");

        Assert.Equal((HttpStatusCode.InternalServerError, "Could not Connect"), (result.Status, result.Errors.Keys.Single()));
    }

    [Fact]
    public void JobsPageOpens()
    {
        // Only checks that the Jobs page renders its heading.
        Assert.Equal("Jobs", Open("Jobs").Find("main h3").TextContent);
    }
}

/// <summary>
/// Its own fixture starts an unlicensed service, so no service state is shared with
/// ClientPageTests.
/// </summary>
public class ClientUnlicensedTests(UnlicensedClientService service) : ShellContext(service), IClassFixture<UnlicensedClientService>
{
    [Fact]
    public void OverviewShowsItsNetworkErrorAfterTenSecondsOfRefusals()
    {
        var cut = Render<Shell>();

        // A 20-second timeout, above Wait's 15, leaves room for ten seconds of refusals before the
        // message shows.
        cut.WaitForAssertion(() => Assert.Contains("Network error has occured. Please check settings or the server.", cut.Markup), TimeSpan.FromSeconds(20));
        // After the error, neither the spinner nor any Overview rows remain.
        Assert.Empty(cut.FindAll(".ms-Spinner, .keyValueContainer"));
    }
}
