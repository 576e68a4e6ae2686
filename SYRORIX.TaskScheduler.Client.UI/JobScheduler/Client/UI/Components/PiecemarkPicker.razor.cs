using TorviLix.Utilities.Http;
using Microsoft.AspNetCore.Components;
using System.Net;

namespace SYRORIX.JobScheduler.Client.UI.Components;

public partial class PiecemarkPicker
{
    [Inject]
    public HttpUtil2 HTTP { get; set; } = null!;

    private string? _jobName;
    
    [Parameter]
    public string? JobName
    {
        get => _jobName;
        set
        {
            if (_jobName == value) return;
            _jobName = value;
            // Every change of job reloads the piece mark list.
            GetPiecemarks();
        }
    }

    private IList<string> _selectedItems = new List<string>();
    [Parameter]
    public IList<string> SelectedItems 
    { 
        get => _selectedItems;
        set
        {
            // Only a new list instance triggers notification; changes made in place don't.
            if (_selectedItems == value) return;
            _selectedItems = value;
            SelectedItemsChanged.InvokeAsync(value);
        }
    }   

    [Parameter]
    public EventCallback<IList<string>> SelectedItemsChanged { get; set; }

    List<string> _piecemarks = new();

    /// <summary>
    /// A null or empty job name skips the request, as does a non-OK response. In both cases the
    /// previous list stays shown. An answer for a job that is no longer chosen is dropped.
    /// </summary>
    private async void GetPiecemarks()
    {
        if (!string.IsNullOrEmpty(JobName))
        {
            var jobName = JobName;
            var response = await HTTP.GetRequest<List<string>>("Syrorix/GetPiecemarksForJob", new QueryStringParam("jobName", jobName));
            
            if (response.Status == HttpStatusCode.OK && jobName == JobName) 
            { 
                _piecemarks = response.Content; 
                StateHasChanged();
            }
        }
    }
}
