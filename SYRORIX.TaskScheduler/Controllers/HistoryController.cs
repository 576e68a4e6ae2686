/*
 * Serves the scheduler's recent run history as a JSON list of at most 100 entries, newest first,
 * behind the license check. The constructor resolves the scheduler once; GetHistory reads the
 * execution-history store from the scheduler context, derives a state and duration for each event,
 * and looks up each job's display name.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SYRORIX.TaskScheduler.Common.MAUI;
using Quartz;
using Quartz.Plugins.RecentHistory;
using TorviLix.Utilities.Http;
using SYRORIX.TaskScheduler.Plugins;
using SYRORIX.TaskScheduler.Filters;
using System.Net;

namespace SYRORIX.TaskScheduler.Controllers;


[LicenseFilter]
[Route("api/[controller]")]
[ApiController]
public class HistoryController : ControllerBase
{

    private readonly ISchedulerFactory _schedulerFactory;
    private IScheduler _scheduler = null;

    public HistoryController(ISchedulerFactory factory)
    {
        _schedulerFactory = factory;
        // Blocks on the factory's task, so every request builds the scheduler reference
        // synchronously before any action runs.
        _scheduler = _schedulerFactory.GetScheduler().Result;
    }


    [HttpGet]
    [Route("GetHistory")]
    public async Task<IActionResult> GetHistory()
    {

        // The store comes from the recent-history plugin configured in Program, so entries reflect
        // only what that in-process store holds.
        var history = _scheduler.Context.GetExecutionHistoryStore();

        var recentEvents = await history.FilterLast(100);

        var items = new List<HistoryItemDTO>();

        foreach (var h in recentEvents.OrderByDescending(x => x.ActualFireTimeUtc))
        {
            var state = HistoryStateType.Success;
            var endTime = h.FinishedTimeUtc;

            // Checks run in order, so a vetoed run is Vetoed even with an exception message. An
            // unfinished run with no error is Stale and gets the current time as its end, so its
            // duration keeps growing.
            if (h.Vetoed)
            {
                state = HistoryStateType.Vetoed;
            }
            else if (!string.IsNullOrEmpty(h.ExceptionMessage))
            {
                state = HistoryStateType.Fail;
            }
            else if (h.FinishedTimeUtc == null)
            {
                state = HistoryStateType.Stale;
                // Set an Ad-hoc end time
                endTime = DateTime.UtcNow;
            }

            // Keys arrive as "group.name", so index 0 is the group and index 1 the name.
            var jobKey = h.Job.Split('.');
            var triggerKey = h.Trigger.Split('.');

            // Looks the job up in its own group; a job deleted since has no detail and keeps its
            // key name.
            var jobDetail = await _scheduler.GetJobDetail(new JobKey(jobKey[1], jobKey[0]));

            var attributes = jobDetail?.JobType.CustomAttributes.ToList() ?? [];
            var attribute = attributes.FirstOrDefault(x => x.AttributeType == typeof(JobNameAttribute));

            var name = jobKey[1];

            if (attribute != null)
            {
                // The first constructor argument of JobNameAttribute replaces the key name as the
                // shown job name.
                name = Convert.ToString(attribute.ConstructorArguments[0].Value) ?? "";
            }

            items.Add(new HistoryItemDTO()
            {
                JobGroup = jobKey[0],
                JobName = name,
                TriggerGroup = triggerKey[0],
                TriggerName = triggerKey[1],
                ScheduledFireTimeUtc = h.ScheduledFireTimeUtc?.ToDefaultFormat() ?? "",
                ActualFireTimeUtc = h.ActualFireTimeUtc.ToDefaultFormat(),
                FinishedTimeUtc = h.FinishedTimeUtc?.ToDefaultFormat() ?? "",
                Duration = (endTime - h.ActualFireTimeUtc)?.ToString(@"hh\:mm\:ss") ?? "",
                State = state,
            });
        }


        return Ok(new ResponseContent<List<HistoryItemDTO>>
        {
            Content = items,
            Status = System.Net.HttpStatusCode.OK
        });
    }
}
