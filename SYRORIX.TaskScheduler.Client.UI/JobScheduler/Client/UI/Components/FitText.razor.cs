/*
 * Sizes text to fit its element's width. After the first render, a JavaScript module is imported
 * once and the component registers itself under a per-instance GUID. The script then reports
 * bounds back through SetElementBounds, which turns the width into a pixel font size and
 * re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace SYRORIX.JobScheduler.Client.UI.Components;

public partial class FitText
{
    [Inject] public IJSRuntime JSRuntime { get; set; } = null!;
    private string _id = null!;
    private Task<IJSObjectReference>? _module;

    private const string ImportPath = "./_content/SYRORIX.TaskScheduler.Client.UI/js/FitText.js";
    /// <summary>
    /// The import runs at most once per instance, and later calls reuse the cached task.
    /// </summary>
    private Task<IJSObjectReference> Module => _module ??= JSRuntime.InvokeAsync<IJSObjectReference>("import", ImportPath).AsTask();

    [Parameter] public string? Text { get; set; }

    /// <summary>
    ///     Css styling to put in the element
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public double Compressor { get; set; } = 1;

    [Parameter]
    public Alignment Alignment { get; set; } = Alignment.Center;

    protected override Task OnInitializedAsync()
    {
        _id = Guid.NewGuid().ToString();
        return base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var mod = await Module;
            await mod.InvokeVoidAsync("Register", _id, DotNetObjectReference.Create(this));
            await mod.InvokeVoidAsync("GetBounds", _id, DotNetObjectReference.Create(this));
        }
    }

    private string _fontSize = "1em";
    [JSInvokable]
    public async void SetElementBounds(double width, double height)
    {
        // The font size is the width divided by ten times Compressor, clamped to the int range.
        // For example, width 200 with Compressor 1 gives 20, so "20px", while any result under 1
        // falls back to "1em".
        var value = Math.Min(Math.Max((width / (Compressor * 10)), int.MinValue), int.MaxValue);
        _fontSize = value < 1 ? "1em" : System.Convert.ToString(value) + "px";

        await InvokeAsync(() =>
        {
            StateHasChanged();
        });
    }
}

public enum Alignment
{
    Center,
    Left,
    Right,
}
