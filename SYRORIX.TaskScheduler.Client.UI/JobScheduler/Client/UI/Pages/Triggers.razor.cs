/*
 * Lists the scheduler's triggers fetched from the server, with their times shown in the display
 * zone chosen on the Settings page. From here the user can open the trigger editor or delete a
 * trigger. GetData fills _triggers and toggles _isLoading, and rendering reads only those fields.
 * Deletion passes through DeleteTrigger, which opens the modal, then DeleteConfirmed, then
 * CancelTriggerDelete, and finally GetData to reload. The display zone id is read from the shared
 * configuration on every render. The value "local" means the machine's own zone.
 */
#nullable enable
using SYRORIX.TaskScheduler.Common.MAUI;
using Blazored.Toast.Services;
using SYRORIX.JobScheduler.Client.UI.Services;
using SYRORIX.JobScheduler.Client.UI.Components;
using TorviLix.Utilities.Http;
using System.Net;
using TorviLix.BlazorFluentUI.Components.Icon;
using TorviLix.BlazorFluentUI.Components.Button;
using TorviLix.BlazorFluentUI.Components.Spinner;
using TorviLix.BlazorFluentUI.Components.Modal;
using System.Globalization;
using TimeZoneNames;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SYRORIX.JobScheduler.Client.UI.Pages;

[Route("/Triggers")]
public class Triggers : ComponentBase
{
    [Inject] private IToastService Toast { get; set; }
    [Inject] private WpfPageNavigator nav { get; set; }
    [Inject] private HttpUtil2 HTTP { get; set; }
    [Inject] public JsonConfigService Config { get; set; }

    private List<TriggerDTO> _triggers = new();
    private bool _isLoading = false;

    private bool _showDeleteTriggerModal = false;
    private string _triggerToDelete = string.Empty;
    private bool _isDeleting = false;

    private string _timeZoneAbbr = "";

    /// <summary>
    /// GetData is not awaited. Because it sets _isLoading before its first await, the first render
    /// already shows the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        GetData();
    }

    protected override void OnParametersSet()
    {
        // The header suffix uses only the standard-time abbreviation, so during daylight time the
        // label can differ from the offset actually shown in the rows. "local" is the machine's
        // zone.
        _timeZoneAbbr = $"({TZNames.GetAbbreviationsForTimeZone(Config.Configuration.UiConfig.TimeZoneID == "local" ? TimeZoneInfo.Local.Id : Config.Configuration.UiConfig.TimeZoneID, CultureInfo.CurrentCulture.Name).Standard})";
    }

    /// <summary>
    /// The caller does not await this method, so the result reaches the screen only through the
    /// StateHasChanged call at the end.
    /// </summary>
    private async void GetData()
    {
        _isLoading = true;
        var res = await HTTP.GetRequest<List<TriggerDTO>>("Trigger/GetTriggers");
        // On any status other than OK, the previous list is kept and an error is shown.
        if (res.Status == HttpStatusCode.OK)
        {
            // On success, the server's list replaces the current one whole; rows are rendered in
            // the order received.
            _triggers = res.Content;
        }
        else
        {
            Toast.ShowError("Could not load the triggers");
        }
        _isLoading = false;

        // This call is needed because the method finishes outside any lifecycle step or event the
        // renderer waits for.
        StateHasChanged();
    }

    private void AddNewTrigger()
    {
        // Both new and edit open the same page type; only the TriggerName entry passed by
        // EditTrigger tells them apart.
        nav.NavigateTo(typeof(AddTrigger));
    }

    private void EditTrigger(string triggerName)
    {
        nav.NavigateTo(typeof(AddTrigger), new Dictionary<string, object>() { { "TriggerName", triggerName } });
    }

    /// <summary>
    /// This only records which trigger to delete and opens the confirmation modal; nothing is sent
    /// to the server until DeleteConfirmed.
    /// </summary>
    private void DeleteTrigger(string triggerName)
    {
        _triggerToDelete = triggerName;
        _showDeleteTriggerModal = true;
    }

    /// <summary>
    /// This is called through an EventCallback, so Blazor renders after it returns at its first
    /// await. That render shows the spinner set by _isDeleting.
    /// </summary>
    private async void DeleteConfirmed()
    {
        _isDeleting = true;
        var res = await HTTP.DeleteRequest<bool>("Trigger/DeleteTrigger", new QueryStringParam("triggerName", _triggerToDelete));
        // Only the status is checked; the bool content is not read. On failure an error toast is
        // shown, and the modal still closes and the list still reloads.
        if (res.Status != HttpStatusCode.OK)
        {
            Toast.ShowError($"Could not delete trigger: {_triggerToDelete}");
        }
        _isDeleting = false;
        // This must come after the toast, because it clears the _triggerToDelete name that the
        // toast message uses.
        CancelTriggerDelete();
        GetData();
    }

    /// <summary>
    /// This serves both the Cancel button and the cleanup after a delete attempt. It resets the
    /// pending name and hides the modal, then re-renders.
    /// </summary>
    private void CancelTriggerDelete()
    {
        _triggerToDelete = string.Empty;
        _showDeleteTriggerModal = false;
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Header>(0);
        builder.AddAttribute(1, "Text", "Triggers");
        builder.CloseComponent();

        // While loading, only the spinner replaces the table; the New Trigger button and the modal
        // below are rendered either way.
        if (_isLoading)
        {
            builder.OpenComponent<Spinner>(2);
            builder.AddAttribute(3, "IsLoading", true);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(4, "table");
            builder.OpenElement(5, "thead");
            builder.OpenElement(6, "tr");
            // There are nine header cells to match the nine grid columns in the style block.
            // Because thead, tbody and tr use display: contents, every cell flows straight into
            // the grid. Each trigger row must therefore emit exactly nine cells, or later cells
            // shift into the wrong columns.
            builder.AddMarkupContent(7, "<th>Name</th><th>Group</th><th>Plugin Name</th>");
            builder.OpenElement(8, "th");
            builder.AddContent(9, "Start Time ");
            builder.AddContent(10, _timeZoneAbbr);
            builder.CloseElement();
            builder.OpenElement(11, "th");
            builder.AddContent(12, "End Time ");
            builder.AddContent(13, _timeZoneAbbr);
            builder.CloseElement();
            builder.OpenElement(14, "th");
            builder.AddContent(15, "Last Fire Time ");
            builder.AddContent(16, _timeZoneAbbr);
            builder.CloseElement();
            builder.OpenElement(17, "th");
            builder.AddContent(18, "Next Fire Time ");
            builder.AddContent(19, _timeZoneAbbr);
            builder.CloseElement();
            builder.AddMarkupContent(20, "<th></th><th></th>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "tbody");
            foreach (var trigger in _triggers)
            {
                // The zone is looked up once per row and throws if the stored id is not a system
                // zone id. The "local" value that Settings saves is the machine's zone.
                var timeZone = Config.Configuration.UiConfig.TimeZoneID == "local" ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(Config.Configuration.UiConfig.TimeZoneID);
                // System triggers keep their edit and delete cells, hidden through the span's
                // style, so the row still fills all nine columns.
                var buttonStyle = "display: " + (trigger.Type == TriggerType.System ? "none" : "block") + ";";

                // The service marks each job's first trigger, so each job gets one header row.
                if (trigger.JobHeaderSeparator)
                {
                    builder.OpenElement(76, "tr");
                    builder.OpenElement(77, "td");
                    // Spanning from the first to the last grid line puts the job name on a
                    // full-width line of its own above that job's triggers.
                    builder.AddAttribute(78, "style", "grid-column: 1 / -1; font-weight: 600;");
                    builder.AddContent(79, trigger.JobName);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(22, "tr");
                builder.OpenElement(23, "td");
                builder.AddContent(24, trigger.TriggerName);
                builder.CloseElement();
                builder.OpenElement(25, "td");
                builder.AddContent(26, trigger.TriggerGroup);
                builder.CloseElement();
                builder.OpenElement(27, "td");
                builder.AddContent(28, trigger.JobName);
                builder.CloseElement();
                builder.OpenElement(29, "td");
                // The stored times are treated as UTC and shifted by the zone's offset for that
                // moment. For example, 08:00 UTC shows as 10:00 in a zone that is two hours ahead.
                builder.AddContent(30, TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(trigger.StartTime), timeZone));
                builder.CloseElement();
                builder.OpenElement(31, "td");
                // End and last fire times may be null and then show as empty. The cast to object
                // gives both branches of the conditional the same type.
                builder.AddContent(32, trigger.EndTime != null ? (object)TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(trigger.EndTime), timeZone) : "");
                builder.CloseElement();
                builder.OpenElement(33, "td");
                builder.AddContent(34, trigger.LastFireTime != null ? (object)TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(trigger.LastFireTime), timeZone) : "");
                builder.CloseElement();
                builder.OpenElement(35, "td");
                builder.AddContent(36, TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(trigger.NextFireTime), timeZone));
                builder.CloseElement();

                builder.OpenElement(37, "td");
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "style", buttonStyle);
                builder.OpenComponent<IconButton>(40);
                builder.AddAttribute(41, "Icon", IconTypes.Edit);
                builder.AddAttribute(42, "Style", "border: none !important;");
                // Each foreach iteration has its own trigger variable, so every button's lambda
                // acts on the trigger of its own row.
                builder.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditTrigger(trigger.TriggerName)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(44, "td");
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "style", buttonStyle);
                builder.OpenComponent<IconButton>(47);
                builder.AddAttribute(48, "Icon", IconTypes.Delete);
                builder.AddAttribute(49, "Style", "border: none !important;");
                builder.AddAttribute(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTrigger(trigger.TriggerName)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<DefaultButton>(51);
        builder.AddAttribute(52, "Text", "New Trigger");
        builder.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewTrigger));
        builder.CloseComponent();

        builder.OpenComponent<Modal>(54);
        // With light dismiss off, the modal closes only through the Cancel and Delete buttons.
        builder.AddAttribute(55, "CanLightDismiss", false);
        builder.AddAttribute(56, "ShowHeader", false);
        builder.AddAttribute(57, "ShowWindow", _showDeleteTriggerModal);
        // Keeps the field in step if the modal changes its own visibility.
        builder.AddAttribute(58, "ShowWindowChanged", EventCallback.Factory.Create<bool>(this, value => _showDeleteTriggerModal = value));
        // The fragment reads the fields each time it renders. While a delete is in progress it
        // shows only a spinner, so the buttons cannot be pressed again.
        builder.AddAttribute(59, "Content", (RenderFragment)(content =>
        {
            if (_isDeleting)
            {
                content.OpenComponent<Spinner>(60);
                content.AddAttribute(61, "IsLoading", true);
                content.CloseComponent();
                return;
            }

            content.OpenElement(62, "h1");
            content.AddContent(63, "Do you want to delete " + _triggerToDelete + "?");
            content.CloseElement();

            content.OpenElement(64, "div");
            content.AddAttribute(65, "class", "btnContainer");
            content.OpenComponent<DefaultButton>(66);
            content.AddAttribute(67, "IsPrimary", false);
            content.AddAttribute(68, "Text", "Cancel");
            content.AddAttribute(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelTriggerDelete));
            content.CloseComponent();
            content.OpenComponent<DefaultButton>(70);
            content.AddAttribute(71, "IsPrimary", true);
            content.AddAttribute(72, "Text", "Delete");
            content.AddAttribute(73, "ClassName", "deleteBtn");
            content.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmed));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();

        // The grid template lists nine uncommented column sizes, one per cell of each row.
        builder.AddMarkupContent(75, @"<style>
.deleteBtn {
    background-color: #cf142b  !important;
    border-color: #cf142b  !important;
}

.btnContainer{
    display: flex;
    flex-direction: row;
    justify-content: right;
    gap: 20px;
}

table {
    display: grid;
    border-collapse: collapse;
    min-width: 100%;
    grid-template-columns: 
        minmax(150px, 1fr)
        minmax(150px, 1fr)
        minmax(150px, 1fr)
        /*minmax(150px, 1fr)*/
        minmax(150px, 1fr)
        minmax(150px, 1fr)
        minmax(150px, 1fr)
        minmax(150px, 1fr)
        /*minmax(150px, 1fr)*/
        minmax(150px, 1fr)
        minmax(150px, 1fr);
}

thead,
tbody,
tr {
    display: contents;
}

th,
td {
    padding: 15px;
    overflow: hidden;
    text-overflow: ellipsis;
    white-space: nowrap;
}

th {
    position: sticky;
    top: 0;
    background: transparent;
    text-align: left;
    font-weight: normal;
    font-size: 1.1rem;
    color: var(--palette-Black);
    border-bottom: 1px solid var(--palette-NeutralTertiaryAlt);
}

td {
    padding-top: 10px;
    padding-bottom: 10px;
    color: var(--palette-Black);
    border-bottom: 1px solid var(--palette-NeutralTertiaryAlt);
}
</style>");
    }
}
