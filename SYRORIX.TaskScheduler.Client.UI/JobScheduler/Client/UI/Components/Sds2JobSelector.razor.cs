/*
 * Loads the job list once at initialization and tracks the chosen job name, whether set directly
 * or from InitValue. JobSelectionChanged is raised whenever the name changes.
 */
using TorviLix.Utilities.Http;
using Microsoft.AspNetCore.Components;
using System.Net;

namespace SYRORIX.JobScheduler.Client.UI.Components;

public partial class Sds2JobSelector
{
    [Parameter]
    public EventCallback<string> JobNameChanged { get; set; }

    private string? _jobName;
    /// <summary>
    /// Not a parameter, and its changes are reported through JobSelectionChanged rather than
    /// JobNameChanged.
    /// </summary>
    public string? JobName
    {
        get => _jobName;
        set
        {
            if (_jobName == value) return;
            _jobName = value;
            JobSelectionChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public EventCallback<string?> JobSelectionChanged { get; set; }

    private object? _initValue;
    [Parameter]
    public object? InitValue
    {
        get => _initValue;
        set
        {
            if (_initValue == value) return;
            _initValue = value;

            // Any value is converted to its string form before it becomes JobName.
            JobName = Convert.ToString(value);
        }
    }

    [Inject]
    public HttpUtil2 Http { get; set; } = null!;

    List<string> _jobs = new();

    protected override async Task OnInitializedAsync()
    {
        var response = await Http.GetRequest<List<string>>("Syrorix/GetJobs");
        // On a non-OK status, the list stays empty.
        if(response.Status == HttpStatusCode.OK)
        {
            _jobs = response.Content;
        }
    }

}
