using Microsoft.AspNetCore.Mvc;
using DesignData.SYRORIX.Database;
using SYRORIX.TaskScheduler.Filters;
using TorviLix.Utilities.Http;
using System.Net;

namespace SYRORIX.TaskScheduler.Controllers;

/// <summary>
/// Reads the CAD jobs and their piecemarks from the data directory that SDS2InitService opened.
/// </summary>
[LicenseFilter]
[Route("api/[controller]")]
[ApiController]
public class SyrorixController : ControllerBase
{
    [HttpGet]
    [Route("GetJobs")]
    public IActionResult GetJobs()
    {
        return Ok(new ResponseContent<List<string>>
        {
            Content = Job.GetJobs(),
            Status = HttpStatusCode.OK
        });
    }

    [HttpGet]
    [Route("GetPiecemarksForJob")]
    public IActionResult GetPiecemarksForJob(string jobName)
    {
        // Only a job of the data directory is read, so the name cannot lead outside it.
        if (!Job.GetJobs().Contains(jobName))
        {
            return BadRequest(new ResponseContent<List<string>>
            {
                Content = null,
                Errors = new Dictionary<string, List<string>>()
                {
                    { "JobNotFound", new List<string>(){ "The job was not found in the data directory" } }
                },
                Status = HttpStatusCode.BadRequest
            });
        }

        return Ok(new ResponseContent<List<string>>
        {
            Content = Job.GetPiecemarks(jobName),
            Status = HttpStatusCode.OK
        });
    }
}
