/*
 * bUnit tests of the client's schedule, clock, members and overview components, plus one test of
 * TaskEx that renders nothing. ClientContext gives every component test the same setup: a local
 * HTTP listener started once per process, a JsonConfigService aimed at it and registered with
 * HttpUtil2, and a mocked clock script that reports the dial's size. Tests render a component and
 * fire DOM events through On, which runs each event on the renderer's dispatcher and waits for it.
 * They then assert on the DTO the component reported, on the object it was given, and on the
 * markup.
 */
using System.Net;
using System.Text.Json;
using AngleSharp.Dom;
using Blazored.Toast;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SYRORIX.JobScheduler.Client.UI.Components;
using SYRORIX.JobScheduler.Client.UI.Components.ScheduleTriggers;
using SYRORIX.JobScheduler.Client.UI.Models;
using SYRORIX.JobScheduler.Client.UI.Services;
using SYRORIX.TaskScheduler.Common.MAUI;
using SYRORIX.TaskScheduler.Plugins;
using TorviLix.Utilities.Http;

namespace SYRORIX.TaskScheduler.Tests;

/// <summary>
/// Renders the client's components with its HttpUtil2 pointed at a local listener that answers
/// every request with the trigger page's drop-down data (what the TimeZone component fetches), and
/// the clock script answering a 250 px dial at the window's corner, so its centre is (125, 125).
/// </summary>
public abstract class ClientContext : BunitContext
{
    /// <summary>
    /// The second zone the listener serves. RenderLoaded waits for its display name to appear in
    /// the markup, and the editor tests pick it to prove that a changed zone is written back.
    /// </summary>
    public static readonly TimeZoneDTO OtherZone = new("Test/Other", "Other Zone", "OTH");
    /// <summary>
    /// Lazy runs StartServer only on first use and, in its default thread-safe mode, only once even
    /// if test classes build contexts in parallel. Every context therefore shares one listener and
    /// one config object.
    /// </summary>
    private static readonly Lazy<JsonConfigService> Server = new(StartServer);

    /// <summary>
    /// Each test gets a fresh bUnit context and services, but all of them register the same config
    /// singleton from Server.
    /// </summary>
    protected ClientContext()
    {
        ClockModule = JSInterop.SetupModule("./_content/SYRORIX.TaskScheduler.Client.UI/js/Clock.js");
        // The matcher accepts any arguments, so every GetWidthAndHeight call gets [250, 250, 0,
        // 0], the numbers behind the class summary's 250 px dial and its centre.
        ClockModule.Setup<double[]>("GetWidthAndHeight", _ => true).SetResult([250, 250, 0, 0]);
        Services.AddSingleton(Server.Value);
        // The factory form creates the discovery object only when something first resolves it.
        Services.AddSingleton(_ => new NetworkDiscovery(0, false));
        Services.AddSingleton<HttpUtil2>();
    }

    protected BunitJSModuleInterop ClockModule { get; }

    private static JsonConfigService StartServer()
    {
        var port = ServiceFactory.FreePort();
        var listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        var zones = new List<TimeZoneDTO> { new(TimeZoneInfo.Local.Id, "Local Zone", "LOC"), OtherZone };
        // The zones are wrapped in a Content property and serialized once, and the same bytes go
        // out in every response.
        var body = JsonSerializer.SerializeToUtf8Bytes(new { Content = new AddTriggerUiDropDownsDTO { TimeZones = zones } });
        // The loop is never stopped, so the listener serves until the test process exits.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                // Closing the response completes it, so the client's read of the body ends.
                context.Response.Close();
            }
        });
        // The variable is set to a new temporary directory before the config service is created.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("syrorix").FullName);
        var config = new JsonConfigService("SYRORIX Task Scheduler");
        config.Configuration.ServerConfig.ServerLocation = "127.0.0.1";
        config.Configuration.ServerConfig.ServerPort = port;
        return config;
    }

    /// <summary>
    /// Renders and waits until the TimeZone component inside has its zones and has chosen one.
    /// </summary>
    protected IRenderedComponent<T> RenderLoaded<T>(Action<ComponentParameterCollectionBuilder<T>> parameters) where T : IComponent
    {
        var cut = Render(parameters);
        // WaitForAssertion retries this check after each render, so it passes once the zones are
        // fetched and drawn.
        cut.WaitForAssertion(() => Assert.Contains(OtherZone.DisplayName!, cut.Markup));
        return cut;
    }

    /// <summary>
    /// Finds the element and fires on it in one turn of the renderer, so that a render in between
    /// (the clock re-measures its dial 100 ms after each parameter set) cannot replace its handler.
    /// </summary>
    internal static void On<T>(IRenderedComponent<T> cut, string selector, int index, Action<IElement> fire) where T : IComponent
    {
        // FindAll is evaluated inside the dispatched call, so the index counts elements as they
        // are at that moment. Wait blocks until the handler and the render it causes have
        // finished, so the next line sees the updated markup.
        cut.InvokeAsync(() => fire(cut.FindAll(selector)[index])).Wait();
    }

    /// <summary>
    /// Picks the options with these texts, in the list's order as a browser reports them.
    /// </summary>
    internal static void Pick(IElement select, params string[] texts)
    {
        // The values follow the order of the option elements, not the order of texts. That is why
        // the picks "30", "0", "45" still give "0,30,45". For a single select, Single throws
        // unless exactly one option text matches.
        var values = select.QuerySelectorAll("option").Where(x => texts.Contains(x.TextContent)).Select(x => x.GetAttribute("value")!).ToArray();
        // A multi-select receives every chosen value in one change event, as an array.
        if (select.HasAttribute("multiple"))
            select.Change(values);
        else
            select.Change(values.Single());
    }
}

public class CronBuilderTests : ClientContext
{
    // Tabs: 0 seconds, 1 minutes, 2 hours, 3 days, 4 months, 5 years; choices in page order.
    // YYYY stands for the current year, the first one offered.
    [Theory]
    [InlineData(0, 1, new[] { "15", "5" }, "5/15 * * ? * * *")]
    [InlineData(0, 2, new string[0], "0 * * ? * * *")]
    [InlineData(0, 2, new[] { "30", "0", "45" }, "0,30,45 * * ? * * *")]
    [InlineData(1, 3, new[] { "10", "20" }, "* 10-20 * ? * * *")]
    [InlineData(2, 1, new[] { "6", "2" }, "* * 2/6 ? * * *")]
    [InlineData(3, 0, new string[0], "* * * ? * * *")]
    [InlineData(3, 1, new[] { "2", "Wednesday" }, "* * * ? * 4/2 *")]
    [InlineData(3, 2, new[] { "3", "12th" }, "* * * 12/3 * ? *")]
    [InlineData(3, 3, new[] { "Friday", "Sunday", "Monday" }, "* * * ? * SUN,MON,FRI *")]
    [InlineData(3, 4, new[] { "20", "3" }, "* * * 3,20 * ? *")]
    [InlineData(3, 5, new string[0], "* * * L * ? *")]
    [InlineData(3, 6, new string[0], "* * * LW * ? *")]
    [InlineData(3, 7, new[] { "Friday" }, "* * * ? * 6L *")]
    [InlineData(3, 8, new[] { "3" }, "* * * L-3 * ? *")]
    [InlineData(3, 9, new[] { "15th" }, "* * * 15W * ? *")]
    [InlineData(3, 10, new[] { "2nd", "Friday" }, "* * * ? * 6#2 *")]
    [InlineData(4, 1, new[] { "3", "March" }, "* * * ? 3/3 * *")]
    [InlineData(4, 2, new[] { "March", "June" }, "* * * ? 3,6 * *")]
    [InlineData(4, 3, new[] { "March", "June" }, "* * * ? 3-6 * *")]
    [InlineData(5, 1, new string[0], "* * * ? * * YYYY/1")]
    [InlineData(5, 2, new string[0], "* * * ? * * YYYY")]
    [InlineData(5, 3, new string[0], "* * * ? * * YYYY-YYYY")]
    public void EachTabsChoiceWritesItsFieldOfTheExpression(int tab, int choice, string[] picks, string expected)
    {
        // The year fields offer the current year first, so the placeholder becomes that year
        // before comparing.
        expected = expected.Replace("YYYY", $"{DateTime.Now.Year}");
        CronTriggerDTO reported = null;
        // The handler keeps only the last reported DTO, so the final assert sees the expression
        // after the last event.
        var cut = RenderLoaded<CronBuilder>(p => p.Add(x => x.CronTriggerDTOChanged, x => reported = x));
        Assert.Equal("* * * ? * * *", cut.Instance.CronTriggerDTO.CronExpression);

        On(cut, ".ms-Tab-header", tab, x => x.Click());
        // Restricting the selector to the active panel makes choice an index among the visible
        // tab's choices only.
        const string choices = ".ms-Tab-panel.active .ms-ChoiceField";
        // A multi-select takes every pick; single drop-downs take one pick each, in page order.
        if (cut.FindAll(choices)[choice].QuerySelector("select[multiple]") != null)
            On(cut, choices, choice, x => Pick(x.QuerySelector("select")!, picks));
        else
            for (var i = 0; i < picks.Length; i++)
                On(cut, choices, choice, x => Pick(x.QuerySelectorAll("select")[i], picks[i]));
        // The choice's radio is selected after its drop-downs are set, and the expected expression
        // is the one that uses the picked values.
        On(cut, choices, choice, x => x.QuerySelector("input[type=radio]")!.Change(true));

        // For example, tab 0 choice 1 with 15 and then 5 in its two drop-downs must report a
        // seconds field of 5/15, which starts at 5 and repeats every 15.
        Assert.Equal(expected, reported?.CronExpression);
        Assert.Contains("Cron Expression: " + expected, cut.Markup);
        // This checks that the expected string itself is a valid Quartz cron expression; the
        // expression is given as the failure message.
        Assert.True(Quartz.CronExpression.IsValidExpression(expected), expected);
    }

    [Fact]
    public void PickingEveryHourGivesAStarAfterTheParentRendersAgain()
    {
        CronTriggerDTO reported = null;
        var cut = RenderLoaded<CronBuilder>(p => p.Add(x => x.CronTriggerDTOChanged, x => reported = x));
        // A parent renders again after each change, which sets the parameters again.
        cut.Render(p => { });
        On(cut, ".ms-Tab-header", 2, x => x.Click());
        // The hour list holds 24 options, so picking 0 to 23 below selects every hour.
        Assert.Equal(24, cut.FindAll(".ms-Tab-panel.active .ms-ChoiceField")[2].QuerySelectorAll("option").Length);
        On(cut, ".ms-Tab-panel.active .ms-ChoiceField", 2, x => Pick(x.QuerySelector("select")!, Enumerable.Range(0, 24).Select(x => x.ToString()).ToArray()));

        // Every hour selected must collapse to a star rather than a list of all 24 hours.
        Assert.Equal("* * * ? * * *", reported?.CronExpression);
    }
}

public class DailyTimeCronTriggerTests : ClientContext
{
    [Theory]
    [InlineData(0, "12 : 30 AM", "0 30 0 ? * MON *")]
    [InlineData(9, "9 : 30 AM", "0 30 9 ? * MON *")]
    [InlineData(12, "12 : 30 PM", "0 30 12 ? * MON *")]
    [InlineData(15, "3 : 30 PM", "0 30 15 ? * MON *")]
    public void TheStoredTimeShowsOnTheTwelveHourClockAndNoDayGivesMonday(int hours, string shown, string cron)
    {
        // DaysOfWeek is left empty; the expected cron then names MON.
        var value = new DailyCronTriggerDTO { ExecutionTime = new TimeSpan(hours, 30, 0) };
        var cut = RenderLoaded<DailyTimeCronTrigger>(p => p.Add(x => x.Value, value));

        // Hour 0 is shown as 12 AM and hour 12 as 12 PM; 15 becomes 3 PM.
        Assert.Equal(shown, cut.Find(".displayText").TextContent);
        Assert.Equal(cron, value.CronExpression);
    }

    [Fact]
    public void ClockEditsAndTickedDaysRebuildTheCronInTwentyFourHoursAndAreReported()
    {
        var value = new DailyCronTriggerDTO { ExecutionTime = new TimeSpan(15, 5, 0), DaysOfWeek = { Days = [DayOfWeek.Friday, DayOfWeek.Monday] } };
        var reported = new List<DailyCronTriggerDTO>();
        var cut = RenderLoaded<DailyTimeCronTrigger>(p => p.Add(x => x.Value, value).Add(x => x.ValueChanged, x => reported.Add(x)));
        Assert.Equal("0 5 15 ? * MON,FRI *", value.CronExpression);

        // The time starts at 15:05, which is PM, so typing 12 in the hour box gives noon, hour 12
        // in the cron.
        On(cut, "input.ms-SpinButton", 0, x => x.Change("12"));
        Assert.Equal("0 5 12 ? * MON,FRI *", value.CronExpression);
        On(cut, ".selectorBtn.am", 0, x => x.Click());
        // Switching to AM turns 12 into hour 0, as on a twelve-hour clock.
        Assert.Equal("0 5 0 ? * MON,FRI *", value.CronExpression);
        On(cut, "input.ms-SpinButton", 1, x => x.Change("45"));
        // Checkbox 6 adds Sunday to Friday and Monday, and the cron lists the days in week order:
        // SUN,MON,FRI.
        On(cut, ".ms-CheckboxGroup input", 6, x => x.Change(true));

        Assert.Equal(new TimeSpan(0, 45, 0), value.ExecutionTime);
        Assert.Equal("0 45 0 ? * SUN,MON,FRI *", value.CronExpression);
        Assert.NotEmpty(reported);
        // Every report must be the same instance that was passed in, not a copy.
        Assert.All(reported, x => Assert.Same(value, x));
    }

    [Fact]
    public void AnotherTriggerIsShownWithoutChangingThePreviousOne()
    {
        var first = new DailyCronTriggerDTO { ExecutionTime = new TimeSpan(15, 5, 0), DaysOfWeek = { Days = [DayOfWeek.Monday] } };
        var second = new DailyCronTriggerDTO { ExecutionTime = new TimeSpan(9, 30, 0), DaysOfWeek = { Days = [DayOfWeek.Tuesday] } };
        var cut = RenderLoaded<DailyTimeCronTrigger>(p => p.Add(x => x.Value, first));

        // Passing a new Value to the same component instance is what a parent does when it
        // switches to another trigger.
        cut.Render(p => p.Add(x => x.Value, second));
        On(cut, ".ms-CheckboxGroup input", 4, x => x.Change(true));

        Assert.Equal("9 : 30 AM", cut.Find(".displayText").TextContent);
        // After the switch, edits must reach only the second value; the first keeps its time, its
        // cron and its single day.
        Assert.Equal((new TimeSpan(15, 5, 0), "0 5 15 ? * MON *"), (first.ExecutionTime, first.CronExpression));
        Assert.Equal([DayOfWeek.Monday], first.DaysOfWeek.Days);
        Assert.Equal("0 30 9 ? * TUE,FRI *", second.CronExpression);
    }
}

public class ClockTests : ClientContext
{
    [Theory]
    [InlineData(0, "13", 1)]
    [InlineData(0, "0", 12)]
    [InlineData(1, "61", 1)]
    [InlineData(1, "-1", 59)]
    public void TypedHoursAndMinutesWrapOntoTheFace(int box, string typed, int expected)
    {
        // Both callbacks feed one list, so exactly one report of either kind is expected.
        var reported = new List<int>();
        var cut = Render<Clock>(p => p.Add(x => x.HourChanged, x => reported.Add(x)).Add(x => x.MinuteChanged, x => reported.Add(x)));

        On(cut, "input.ms-SpinButton", box, x => x.Change(typed));

        Assert.Equal([expected], reported);
        // The box left alone keeps its starting value, hour 12 or minutes 00, and the face stays
        // on AM.
        Assert.Equal(box == 0 ? $"{expected} : 00 AM" : $"12 : {expected:00} AM", cut.Find(".displayText").TextContent);
    }

    [Fact]
    public void DraggingSnapsToWholeHoursThenAfterReleaseToWholeMinutes()
    {
        var hours = new List<int>();
        var minutes = new List<int>();
        var cut = Render<Clock>(p => p.Add(x => x.HourChanged, x => hours.Add(x)).Add(x => x.MinuteChanged, x => minutes.Add(x)));
        // The clock measures its dial through the script after rendering; the drags below need
        // that size to find the centre.
        cut.WaitForAssertion(() => Assert.NotEmpty(ClockModule.Invocations["GetWidthAndHeight"]), TimeSpan.FromSeconds(10));
        // Degrees clockwise from twelve o'clock, on a circle of 100 px round the centre.
        void Drag(double degrees) => On(cut, ".clockContainer", 0, x => x.PointerMove(new PointerEventArgs
        {
            ClientX = 125 + 100 * Math.Sin(degrees * Math.PI / 180),
            ClientY = 125 - 100 * Math.Cos(degrees * Math.PI / 180),
        }));

        On(cut, ".clockContainer", 0, x => x.PointerDown());
        Drag(47);
        Assert.Equal("transform: rotate(60deg);", cut.Find(".hand").GetAttribute("style"));
        // Straight up, with the pointer just right of the centre.
        Drag(5);
        // Minus 100 degrees is 260 degrees clockwise; 260 / 30 is about 8.67, which rounds to hour
        // 9.
        Drag(-100);
        On(cut, ".clockContainer", 0, x => x.PointerUp());
        Assert.Equal([2, 12, 9], hours);
        Assert.Equal("05", cut.Find(".hours span").TextContent);

        On(cut, ".clockContainer", 0, x => x.PointerDown());
        // After the release the drag sets minutes in 6 degree steps: 94 / 6 is about 15.67, which
        // rounds to 16.
        Drag(94);
        // Minus 94 degrees is 266 degrees, and 266 / 6 is about 44.33, which rounds to 44.
        Drag(-94);
        On(cut, ".clockContainer", 0, x => x.PointerUp());
        Assert.Equal([16, 44], minutes);
        // The minute drags must leave the reported hours unchanged.
        Assert.Equal([2, 12, 9], hours);
    }
}

public class ScheduleEditorTests : ClientContext
{
    [Fact]
    public void SimpleTriggerWritesEveryFieldBackWithUnitsTheServiceAccepts()
    {
        var value = new SimpleTriggerDTO();
        SimpleTriggerDTO reported = null;
        var cut = Render<SimpleTrigger>(p => p.Add(x => x.Value, value).Add(x => x.ValueChanged, x => reported = x));
        // Converts each unit the drop-down offers, so the test fails if any offered unit is
        // rejected by RepeatUnitToRepeatInterval.
        foreach (var unit in cut.FindAll("select option").Select(x => Enum.Parse<RepeatUnit>(x.TextContent)))
            Utils.Utils.RepeatUnitToRepeatInterval(unit, 1);

        On(cut, "input.ms-SpinButton", 0, x => x.Change("5"));
        On(cut, "select", 0, x => Pick(x, "Second"));
        On(cut, "input.ms-SpinButton", 1, x => x.Change("3"));
        On(cut, ".ms-Toggle input", 0, x => x.Change(true));

        Assert.Same(value, reported);
        Assert.Equal((5, RepeatUnit.Second, 3, true), (value.RepeatInterval, value.Unit, value.RepeatCount, value.RepeatForever));
    }

    [Fact]
    public void DailyTimeIntervalWritesEveryFieldBack()
    {
        var value = new DailyTriggerDTO();
        DailyTriggerDTO reported = null;
        var cut = RenderLoaded<DailyTimeInterval>(p => p.Add(x => x.Value, value).Add(x => x.ValueChanged, x => reported = x));
        // Once the zones load, the editor sets the value's zone to the local one, the first zone
        // served.
        Assert.Equal(TimeZoneInfo.Local.Id, value.TimeZone?.Id);
        Assert.Equal(["Second", "Minute", "Hour"], cut.FindAll("select")[1].QuerySelectorAll("option").Select(x => x.TextContent));

        On(cut, "select", 0, x => Pick(x, OtherZone.DisplayName!));
        // Spin buttons: start hour and minute, end hour and minute, interval, count.
        On(cut, "input.ms-SpinButton", 0, x => x.Change("8"));
        On(cut, "input.ms-SpinButton", 1, x => x.Change("30"));
        // Start 8:30 with PM gives 20:30.
        On(cut, ".selectorBtn.pm", 0, x => x.Click());
        On(cut, "input.ms-SpinButton", 2, x => x.Change("5"));
        // End hour 5 with AM gives 05:59:59; the end minutes and seconds are not edited here. Spin
        // button 3 is skipped.
        On(cut, ".selectorBtn.am", 1, x => x.Click());
        On(cut, "input.ms-SpinButton", 4, x => x.Change("15"));
        On(cut, "select", 1, x => Pick(x, "Minute"));
        On(cut, ".ms-Toggle input", 0, x => x.Change(false));
        On(cut, "input.ms-SpinButton", 5, x => x.Change("4"));
        On(cut, ".ms-CheckboxGroup input", 4, x => x.Change(true));
        On(cut, ".ms-CheckboxGroup input", 0, x => x.Change(true));

        Assert.Same(value, reported);
        Assert.Equal(OtherZone.Id, value.TimeZone?.Id);
        Assert.Equal((new TimeSpan(20, 30, 0), new TimeSpan(5, 59, 59)), (value.StartTime, value.EndTime));
        Assert.Equal((15, RepeatUnit.Minute, false, 4), (value.RepeatInterval, value.Unit, value.RepeatForever, value.RepeatCount));
        // The days come back as Monday and then Friday, although Friday was ticked first.
        Assert.Equal([DayOfWeek.Monday, DayOfWeek.Friday], value.DaysOfWeek.Days);
    }
}

public class MembersTests : ClientContext
{
    [Fact]
    public void EditsInsideANewValueReachTheParent()
    {
        var first = new JobMembersData();
        var second = new JobMembersData();
        var reported = new List<JobMembersData>();
        var cut = Render<Members>(p => p.Add(x => x.InitValue, first).Add(x => x.ValueChanged, x => reported.Add(x)));
        // The component now holds the second value, and earlier reports are cleared so that only
        // the edits below count.
        cut.Render(p => p.Add(x => x.InitValue, second));
        reported.Clear();

        cut.InvokeAsync(() => first.AllMembers = false).Wait();
        cut.InvokeAsync(() => second.AllMembers = false).Wait();

        // A change on the replaced first value must not be reported; only the change on the
        // current second value reaches the parent.
        cut.WaitForAssertion(() => Assert.Equal([second], reported));
        // The last element with a display style is shown once AllMembers is false.
        Assert.Equal("display: block;", cut.FindAll("div[style^=display]")[^1].GetAttribute("style"));
    }
}

public class OverviewTests : ClientContext
{
    [Fact]
    public void AnActionWhoseRequestThrowsShowsTheNetworkError()
    {
        // The listener's answer holds no bool, so reading the action's answer throws.
        Services.AddBlazoredToast();
        var toasts = Render<BlazoredToasts>();
        var cut = Render<SYRORIX.JobScheduler.Client.UI.Pages.Index>();
        // Single throws until exactly one Standby button exists, so the wait retries until the
        // page has loaded its buttons.
        cut.WaitForAssertion(() => cut.FindAll("button").Single(x => x.TextContent.EndsWith("Standby")));

        // The index is found from the markup at this point and then used by On to click that
        // button.
        On(cut, "button", cut.FindAll("button").ToList().FindIndex(x => x.TextContent.EndsWith("Standby")), x => x.Click());

        toasts.WaitForAssertion(() => Assert.Contains("Network error has occured. Please check settings or the server.", toasts.Markup));
    }
}

public class TaskExTests
{
    [Fact]
    public async Task AConditionThatThrowsEndsTheWaitWithItsException()
    {
        // A condition that throws must end the wait with its exception rather than keep polling.
        await Assert.ThrowsAsync<InvalidOperationException>(() => TaskEx.WaitUntil(() => throw new InvalidOperationException()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => TaskEx.WaitWhile(() => throw new InvalidOperationException()));
    }
}
