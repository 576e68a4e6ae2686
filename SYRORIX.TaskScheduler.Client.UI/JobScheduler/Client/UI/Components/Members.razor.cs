/*
 * Holds a JobMembersData for two-way binding. InitValue accepts either the object itself or a
 * JsonElement to deserialize, and Value reports each replacement through ValueChanged. The current
 * object's Updated event is forwarded as a ValueChanged call plus a re-render.
 */
using Microsoft.AspNetCore.Components;
using SYRORIX.TaskScheduler.Plugins;

namespace SYRORIX.JobScheduler.Client.UI.Components;

public partial class Members
{
    [Parameter]
    public EventCallback<JobMembersData> ValueChanged { get; set; }

    [Parameter]
    public string? JobName { get; set; }

    private object? _initValue;

    [Parameter]
    public object? InitValue
    {
        get => _initValue;
        set
        {
            if (_initValue == value) return;
            _initValue = value;

            // JSON input is parsed from its text, and a null result becomes an empty
            // JobMembersData.
            if (value is System.Text.Json.JsonElement element)
            {
                Value = System.Text.Json.JsonSerializer.Deserialize<JobMembersData>(element.ToString()) ?? new JobMembersData();
            }
            else
            {
                Value = (JobMembersData?)value;
            }
        }
    }

    private JobMembersData _value = new();
    public JobMembersData Value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            // After initialization the Updated subscription moves to the new object.
            if (_eventsRegistered)
            {
                _value.Updated -= ValueUpdated;
                value.Updated += ValueUpdated;
            }
            _value = value;
            ValueChanged.InvokeAsync(value);
        }
    }

    /// <summary>
    /// Set in OnInitialized. Before that, replacing Value moves no subscription, and OnInitialized
    /// subscribes to whichever object is current at that point.
    /// </summary>
    private bool _eventsRegistered = false;

    protected override void OnInitialized()
    {
        if (!_eventsRegistered)
            Value.Updated += ValueUpdated;
        _eventsRegistered = true;
    }

    private async void ValueUpdated()
    {
        // InvokeAsync runs both calls on the renderer's context, whatever thread raised Updated.
        await InvokeAsync(() =>
        {
            ValueChanged.InvokeAsync(Value);
            StateHasChanged();
        });
    }
}
