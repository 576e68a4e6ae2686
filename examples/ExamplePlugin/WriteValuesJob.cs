using Quartz;
using SYRORIX.TaskScheduler.Plugins;

namespace ExamplePlugin;

/// <summary>
/// The plugin contract's example: writes the values its trigger gave it, one "name=value" line
/// each, into a file named after the trigger in the folder of its Directory parameter. The service
/// stores every value as text.
/// </summary>
[JobName("Write Values")]
[JobParameter(JobParameterType.String, "Text", "Hello")]
[JobParameter(JobParameterType.Integer, "Number")]
[JobParameter(JobParameterType.Double, "Ratio")]
[JobParameter(JobParameterType.Boolean, "Flag")]
[JobParameter(JobParameterType.Directory, "Folder", null, true)]
[JobParameter(JobParameterType.Job, "CadJob", "")]
[JobParameter(JobParameterType.JobMembers, "Members")]
public class WriteValuesJob : IJob
{
    public Task Execute(IJobExecutionContext context)
    {
        var map = context.MergedJobDataMap;
        var file = Path.Combine(map.GetString("Folder")!, context.Trigger.Key.Name + ".txt");
        return File.WriteAllLinesAsync(file, map.Keys.Order(StringComparer.Ordinal).Select(key => $"{key}={map[key]}"));
    }
}
