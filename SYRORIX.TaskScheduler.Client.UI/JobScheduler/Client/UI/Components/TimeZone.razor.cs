/*
 * Time zone picker. At initialization it fetches the trigger drop-down data and keeps its
 * TimeZones list. It then resolves SelectedTimeZone to the list entry with the same Id, or to the
 * local zone's entry when no Id was given. Each change raises SelectedTimeZoneChanged for two-way
 * binding.
 */
using TorviLix.Utilities.Http;
using Microsoft.AspNetCore.Components;
using SYRORIX.TaskScheduler.Common.MAUI;
using System.Net;

namespace SYRORIX.JobScheduler.Client.UI.Components;

public partial class TimeZone
{
    [Inject]
    public HttpUtil2 Http {  get; set; } = null!;

    private TimeZoneDTO _selectedTimeZone = new();
    [Parameter]
    public TimeZoneDTO SelectedTimeZone 
    { 
        get => _selectedTimeZone;
        set
        {
            if (_selectedTimeZone == value) return;
            _selectedTimeZone = value;
            SelectedTimeZoneChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public bool DisplayLabel { get; set; } = true;

    [Parameter]
    public EventCallback<TimeZoneDTO> SelectedTimeZoneChanged { get; set; }
    string _label = null!;
    List<TimeZoneDTO> _timeZones = new();

    protected override async Task OnInitializedAsync()
    {
        // The label is fixed at initialization, so later changes to DisplayLabel don't affect it.
        _label = DisplayLabel ? "Time Zone" : "";

        var response = await Http.GetRequest<AddTriggerUiDropDownsDTO>("Scheduler/GetTriggerPropertiesForDropDowns");
        if(response.Status == HttpStatusCode.OK)
        {
            _timeZones = response.Content.TimeZones;

            // The incoming value is replaced by the instance from the fetched list that has the
            // same Id.
            if (SelectedTimeZone is not null && SelectedTimeZone.Id != null)
            {
                var matchingTimeZone = _timeZones.FirstOrDefault(x => x.Id == SelectedTimeZone.Id);
                // A placeholder with an empty Id is assigned and rendered first, so the selection
                // passes through a distinct value before the match is set.
                SelectedTimeZone = new() { Id = "" };

                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });

                // matchingTimeZone is null when the Id isn't in the fetched list.
                SelectedTimeZone = matchingTimeZone!;
            }
            else
            {
                // The entry is matched against TimeZoneInfo.Local.Id, and with no match the
                // selection becomes null.
                SelectedTimeZone = _timeZones.FirstOrDefault(x => x.Id == System.TimeZoneInfo.Local.Id)!;
            }

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
    }
}
