/*
 * Shows and edits the client's server connection and time display settings, writing each change to
 * the JSON configuration as soon as it is made. Each property setter ignores an unchanged value;
 * otherwise it updates its backing field, copies the value into Configuration.Configuration and
 * calls Save. OnParametersSet loads the stored values through those same setters, so loading alone
 * can trigger saves. BuildRenderTree binds the Fluent UI controls to the properties. It hides
 * dependent rows with an inline display style rather than leaving them out.
 */
#nullable enable
using SYRORIX.TaskScheduler.Common.MAUI;
using Blazored.Toast.Services;
using TorviLix.BlazorFluentUI.Components.Toggle;
using TorviLix.BlazorFluentUI.Components.SpinButton;
using TorviLix.BlazorFluentUI.Components.TextField;
using SYRORIX.JobScheduler.Client.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SYRORIX.JobScheduler.Client.UI.Pages;

[Route("/settings")]
public class Settings : ComponentBase
{
    /// <summary>
    /// Shared configuration service: every setter writes into its Configuration object and then
    /// calls its Save.
    /// </summary>
    [Inject]
    public JsonConfigService Configuration { get; set; }

    /// <summary>
    /// Backing fields hold what the controls show. Their defaults are what the first load compares
    /// against, so a stored value equal to the default causes no write. For example, a stored port
    /// of 0 is skipped, while 5000 is written back and saved.
    /// </summary>
    private bool _canAutoDiscovery = false;
    private int _autoDiscoveryPort = 0;
    private string _ipAddress = "";
    private int _port = 0;
    private bool _displayTimeInLocal = false;
    private TimeZoneDTO _displayTimeZone = new();

    public bool CanAutoDiscovery
    {
        get => _canAutoDiscovery;
        set
        {
            // The early return keeps a control that echoes its current value from causing a save.
            // The same pattern is used by every setter below.
            if (_canAutoDiscovery == value) return;
            _canAutoDiscovery = value;
            Configuration.Configuration.ServerConfig.CanAutoDiscovery = value;
            Configuration.Save();
        }
    }

    public int AutoDiscoveryPort
    {
        get => _autoDiscoveryPort;
        set
        {
            if (_autoDiscoveryPort == value) return;
            _autoDiscoveryPort = value;
            Configuration.Configuration.ServerConfig.ServerDiscoveryPort = value;
            Configuration.Save();
        }
    }


    public string IPAddress
    {
        get => _ipAddress;
        set
        {
            if (_ipAddress == value) return;
            _ipAddress = value;
            Configuration.Configuration.ServerConfig.ServerLocation = value;
            Configuration.Save();
        }
    }

    public int Port
    {
        get => _port;
        set
        {
            if (_port == value) return;
            _port = value;
            Configuration.Configuration.ServerConfig.ServerPort = value;
            Configuration.Save();
        }
    }


    public bool DisplayTimeInLocal
    {
        get => _displayTimeInLocal;
        set
        {
            if (_displayTimeInLocal == value) return;
            // The field is set before DisplayTimeZone is assigned so that setter already sees
            // local display as on and stores "local" rather than the machine's zone id.
            _displayTimeInLocal = value;
            if (value)
                DisplayTimeZone = new TimeZoneDTO() { Id = TimeZoneInfo.Local.Id };
            // The zone id is written and saved again here, so enabling local saves twice: once in
            // DisplayTimeZone and once here. Local display is stored as "local", which loading
            // reads back as on.
            Configuration.Configuration.UiConfig.TimeZoneID = value ? "local" : DisplayTimeZone.Id;
            Configuration.Save();
        }
    }

    public TimeZoneDTO DisplayTimeZone
    {
        get => _displayTimeZone;
        set
        {
            // The comparison is by reference, so a new TimeZoneDTO with the same Id still counts
            // as a change and saves. OnParametersSet always passes a new instance, so it always
            // saves. The picker's placeholder and a zone missing from its list come without an
            // id and are not taken; while local display is on, "local" stays stored.
            if ((object)_displayTimeZone == value || string.IsNullOrEmpty(value?.Id)) return;
            _displayTimeZone = value;
            Configuration.Configuration.UiConfig.TimeZoneID = DisplayTimeInLocal ? "local" : value.Id;
            Configuration.Save();
        }
    }


    /// <summary>
    /// The page declares no parameters, so this runs when the page is first shown and again
    /// whenever its parent re-renders it. Each run reloads from the stored configuration.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Loading goes through the setters, so a first visit with non-default stored values saves
        // once per differing value.
        CanAutoDiscovery = Configuration.Configuration.ServerConfig.CanAutoDiscovery;
        AutoDiscoveryPort = Configuration.Configuration.ServerConfig.ServerDiscoveryPort;
        IPAddress = Configuration.Configuration.ServerConfig.ServerLocation;
        Port = Configuration.Configuration.ServerConfig.ServerPort;

        // The local toggle is on only when the stored id is exactly "local". If this sets it to
        // true, the setter replaces the zone with TimeZoneInfo.Local's id.
        DisplayTimeInLocal = Configuration.Configuration.UiConfig.TimeZoneID == "local";

        // Runs last, so the stored id wins over the zone picked by DisplayTimeInLocal above,
        // except that "local" gives the machine's zone to the picker and stays stored.
        DisplayTimeZone = new() { Id = DisplayTimeInLocal ? TimeZoneInfo.Local.Id : Configuration.Configuration.UiConfig.TimeZoneID };
    }

    /// <summary>
    /// The rows are always emitted with fixed sequence numbers; visibility depends only on the
    /// style attributes, so the controls stay in the tree when hidden.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Header>(0);
        builder.AddAttribute(1, "Text", "Settings");
        builder.CloseComponent();

        builder.OpenElement(2, "table");

        builder.OpenElement(3, "tr");
        builder.AddMarkupContent(4, "<td>Server Auto Discovery:</td>");
        builder.OpenElement(5, "td");
        builder.OpenComponent<Toggle>(6);
        builder.AddAttribute(7, "IsChecked", CanAutoDiscovery);
        // Creating the callback with this as receiver makes Blazor re-render the page after the
        // setter runs. That re-render recomputes the row styles that depend on CanAutoDiscovery.
        builder.AddAttribute(8, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => CanAutoDiscovery = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "tr");
        // The discovery port row and the address row use opposite conditions, so exactly one of
        // them shows. With auto discovery on, this row is "table-row" and the address row is
        // "none".
        builder.AddAttribute(10, "style", "display: " + (CanAutoDiscovery ? "table-row" : "none") + ";");
        builder.AddMarkupContent(11, "<td>Server Auto Discovery Port:</td>");
        builder.OpenElement(12, "td");
        builder.OpenComponent<SpinButton>(13);
        // The spin button's value reaches the setter unchecked, so whatever range the control
        // allows is what gets saved.
        builder.AddAttribute(14, "WholeValue", AutoDiscoveryPort);
        builder.AddAttribute(15, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => AutoDiscoveryPort = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "tr");
        builder.AddAttribute(17, "style", "display: " + (!CanAutoDiscovery ? "table-row" : "none") + ";");
        builder.AddMarkupContent(18, "<td>Server Address: </td>");
        builder.OpenElement(19, "td");
        builder.OpenComponent<TextField>(20);
        builder.AddAttribute(21, "IsMultiLine", false);
        builder.AddAttribute(22, "Value", IPAddress);
        builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IPAddress = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "tr");
        builder.AddMarkupContent(25, "<td>Server Port: </td>");
        builder.OpenElement(26, "td");
        builder.OpenComponent<SpinButton>(27);
        builder.AddAttribute(28, "WholeValue", Port);
        builder.AddAttribute(29, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Port = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "tr");
        builder.AddMarkupContent(31, "<td>Display Time in Local:</td>");
        builder.OpenElement(32, "td");
        builder.OpenComponent<Toggle>(33);
        builder.AddAttribute(34, "IsChecked", DisplayTimeInLocal);
        builder.AddAttribute(35, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => DisplayTimeInLocal = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "tr");
        // The zone picker is hidden while local display is on, since the stored id is then "local"
        // and the picker's choice is not used.
        builder.AddAttribute(37, "style", "display: " + (!DisplayTimeInLocal ? "table-row" : "none") + ";");
        builder.AddMarkupContent(38, "<td>Display TimeZone:</td>");
        builder.OpenElement(39, "td");
        builder.OpenComponent<Components.TimeZone>(40);
        builder.AddAttribute(41, "DisplayLabel", false);
        builder.AddAttribute(42, "SelectedTimeZone", DisplayTimeZone);
        // Picker changes go through the DisplayTimeZone setter, which drops a value with an empty
        // id.
        builder.AddAttribute(43, "SelectedTimeZoneChanged", EventCallback.Factory.Create<TimeZoneDTO>(this, value => DisplayTimeZone = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The separate border model lets border-spacing put 5px between columns and 10px between
        // rows.
        builder.AddMarkupContent(44, "<style>\r\ntable{\r\n  border-collapse: separate;\r\n  border-spacing: 5px 10px;\r\n}\r\n</style>");
    }
}
