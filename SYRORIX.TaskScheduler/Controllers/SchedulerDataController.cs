/*
 * Serves the Overview page. GetData gathers Quartz meta data, the currently executing jobs and the
 * in-memory execution history into one SchedulerDataDTO. Five GET endpoints start, put on standby,
 * shut down, pause or resume the scheduler. Each request's controller looks up the scheduler from
 * the injected factory in its constructor, and every reply wraps its content in ResponseContent
 * with Status OK.
 */
using Microsoft.AspNetCore.Mvc;
using Quartz;
using Quartz.Plugins.RecentHistory;
using SYRORIX.TaskScheduler.Common.MAUI;
using SYRORIX.TaskScheduler.Filters;
using TorviLix.Utilities.Http;
using System.Net;

namespace SYRORIX.TaskScheduler.Controllers;

/// <summary>
/// The Overview page's figures and its scheduler actions.
/// </summary>
[LicenseFilter]
[Route("api/[controller]")]
[ApiController]
public class SchedulerDataController : ControllerBase
{
    private readonly ISchedulerFactory _schedulerFactory;
    private IScheduler _scheduler;

    public SchedulerDataController(ISchedulerFactory factory)
    {
        _schedulerFactory = factory;
        // Constructors cannot await, so the task is waited on synchronously here.
        _scheduler = _schedulerFactory.GetScheduler().Result;
    }

    [HttpGet]
    [Route("GetData")]
    public async Task<IActionResult> GetData()
    {
        var metaData = await _scheduler.GetMetaData();
        // A snapshot of the jobs running at this moment; its count becomes ExecutingJobs.
        var executing = await _scheduler.GetCurrentlyExecutingJobs();

        // Failed runs are counted from the in-memory history, so only runs since the start that
        // the store still keeps are counted.
        var history = await _scheduler.Context.GetExecutionHistoryStore()!.FilterLast(int.MaxValue);

        // FailedJobs turns the count of history entries that have an exception message into text,
        // so three such entries give "3". Each type name falls back to empty text when its
        // FullName is null.
        return Ok(new ResponseContent<SchedulerDataDTO>
        {
            Content = new SchedulerDataDTO
            {
                // Quartz counts a run here as soon as it starts.
                ExecutedJobs = metaData.NumberOfJobsExecuted,
                FailedJobs = history.Count(x => !string.IsNullOrEmpty(x.ExceptionMessage)).ToString(),
                ExecutingJobs = executing.Count,
                MachineName = Environment.MachineName,
                Application = AppDomain.CurrentDomain.FriendlyName,
                MetaData = new SchedulerMetaDataDTO
                {
                    InStandbyMode = metaData.InStandbyMode,
                    RunningSince = metaData.RunningSince?.LocalDateTime.ToDefaultFormat() ?? "",
                    Shutdown = metaData.Shutdown,
                    Started = metaData.Started,
                    SchedulerName = metaData.SchedulerName,
                    SchedulerInstanceId = metaData.SchedulerInstanceId,
                    SchedulerRemote = metaData.SchedulerRemote,
                    SchedulerType = metaData.SchedulerType.FullName ?? "",
                    Version = metaData.Version,
                    JobStoreClustered = metaData.JobStoreClustered,
                    JobStoreSupportsPersistence = metaData.JobStoreSupportsPersistence,
                    JobStoreType = metaData.JobStoreType.FullName ?? "",
                    ThreadPoolSize = metaData.ThreadPoolSize,
                    ThreadPoolType = metaData.ThreadPoolType.FullName ?? "",
                }
            },
            Status = HttpStatusCode.OK
        });
    }

    [HttpGet]
    [Route("Start")]
    public async Task<IActionResult> Start()
    {
        // A Quartz scheduler cannot be started again after Shutdown, so this call succeeds only on
        // a scheduler that is in standby or not yet started.
        await _scheduler.Start();
        return Done();
    }

    [HttpGet]
    [Route("Standby")]
    public async Task<IActionResult> Standby()
    {
        // Stops triggers from firing without discarding them; Start resumes firing.
        await _scheduler.Standby();
        return Done();
    }

    /// <summary>
    /// Waits for running jobs, as the host does when it stops.
    /// </summary>
    [HttpGet]
    [Route("Shutdown")]
    public async Task<IActionResult> Shutdown()
    {
        await _scheduler.Shutdown(true);
        return Done();
    }

    [HttpGet]
    [Route("PauseAll")]
    public async Task<IActionResult> PauseAll()
    {
        // Pauses every trigger group; triggers whose fire times pass while paused may misfire on
        // ResumeAll and then follow their misfire instructions.
        await _scheduler.PauseAll();
        return Done();
    }

    [HttpGet]
    [Route("ResumeAll")]
    public async Task<IActionResult> ResumeAll()
    {
        await _scheduler.ResumeAll();
        return Done();
    }

    /// <summary>
    /// Shared reply of the action endpoints. It is always true, because a failing scheduler call
    /// throws before this method is reached.
    /// </summary>
    private IActionResult Done()
    {
        return Ok(new ResponseContent<bool>
        {
            Content = true,
            Status = HttpStatusCode.OK
        });
    }
}
