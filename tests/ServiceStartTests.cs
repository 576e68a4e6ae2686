/*
 * Starts the service without and then with the test registration. It checks that the Quartz schema
 * is created even when requests are refused, and that the trigger form's drop-down data lists
 * every system time zone and the misfire choices for each trigger type.
 */
using System.Net;
using System.Data.SQLite;
using System.Text.Json;
using SYRORIX.TaskScheduler.Common.MAUI;
using TorviLix.Utilities.Http;

namespace SYRORIX.TaskScheduler.Tests;

public class ServiceStartTests
{
    [Fact]
    public async Task ProgramsOwnRegistrationAnswers401AfterCreatingTheQuartzTables()
    {
        using var factory = new ServiceFactory(false, null);
        var response = await factory.CreateClient().GetAsync("api/Trigger/GetTriggers");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // The database file sits in the program's own folder under the application data folder the
        // factory chose.
        var db = Path.Combine(factory.AppData, "SYRORIX Task Scheduler", "syrorix.scheduler.db");
        using var connection = new SQLiteConnection($"Data Source={db};Version=3;");
        connection.Open();
        // Quartz's SQLite schema holds 11 tables, all prefixed QRTZ_, so the count shows that the
        // whole schema was created before the refusal.
        using var command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'QRTZ_%'", connection);
        Assert.Equal(11L, command.ExecuteScalar());
    }

    [Fact]
    public async Task DropDownsListTimeZonesWithAbbreviationsAndMisfireChoices()
    {
        using var factory = new ServiceFactory();
        var body = await factory.CreateClient().GetStringAsync("api/Scheduler/GetTriggerPropertiesForDropDowns");
        var content = JsonSerializer.Deserialize<ResponseContent<AddTriggerUiDropDownsDTO>>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!.Content;

        var newYork = content.TimeZones.Single(x => x.Id == "America/New_York");
        Assert.Equal("EST", newYork.Abbreviation);
        Assert.Equal(TimeZoneInfo.GetSystemTimeZones().Count, content.TimeZones.Count);
        // Daily triggers offer three misfire choices while simple triggers offer two, which are
        // checked here by their numeric values.
        Assert.Equal(new[] { "Execute Task", "Run All Missed Tasks", "Ignore Missed Task" }, content.MisfireInstructions[TriggerType.Daily].Select(x => x.DisplayText));
        Assert.Equal(new[] { (int)MisfireType.FireNow, (int)MisfireType.NextWithExistingCount }, content.MisfireInstructions[TriggerType.Simple].Select(x => x.Value));
    }
}
