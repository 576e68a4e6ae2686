/*
 * Renders the scheduler dashboard at the site root by building its render tree by hand. Until data
 * arrives it shows a spinner. After that it shows job counters, status rows, action buttons and
 * node, job store and thread pool details. When parameters are set, RefreshData polls
 * "SchedulerData/GetData" until it gets an OK response or ten seconds pass, then stores the result
 * in _data and re-renders. Each button calls DoAction, which sends a GET to the matching
 * SchedulerData endpoint and refreshes the data when the server answers OK with true; network
 * failures end in an error toast.
 */
using TorviLix.BlazorFluentUI.Components.Button;
using TorviLix.BlazorFluentUI.Components.Icon;
using TorviLix.BlazorFluentUI.Components.Spinner;
using TorviLix.Utilities.Common;
using TorviLix.Utilities.Http;
using TorviLix.Utilities.LowLevelNetworking;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SYRORIX.JobScheduler.Client.UI.Components;
using SYRORIX.JobScheduler.Client.UI.Models;
using SYRORIX.TaskScheduler.Common.MAUI;
using System.Diagnostics;
using System.Net;

namespace SYRORIX.JobScheduler.Client.UI.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        /// <summary>
        /// Appended after the page markup; the ids match the flex containers opened in
        /// BuildRenderTree, and each direct child of secondContainer takes an equal share of the
        /// row.
        /// </summary>
        private const string PageStyle = @"<style>
#topMostContainer {
    display: flex;
    flex-direction: row;
    gap: 30px;
}

#secondContainer {    
    display: flex;
    flex-direction: row;
    gap: 30px;
}

#secondContainer > div {
    flex: 1;
}

#buttonContainer {
    display: flex;
    flex-direction: row;
    gap: 20px;
}
</style>";

        [Inject] public HttpUtil2 Http { get; set; }
        [Inject] public IToastService Toast { get; set; }

        /// <summary>
        /// Stays null until a fetch succeeds; while null, BuildRenderTree shows either the spinner
        /// or only the header.
        /// </summary>
        private SchedulerDataDTO _data;
        /// <summary>
        /// Set true both on success and when the ten-second retry window runs out, so with _data
        /// still null it separates "still loading" (spinner) from "gave up" (header only).
        /// </summary>
        private bool _dataHasLoaded = false;

        /// <summary>
        /// Passed to every KeyValueRow so the key column has the same width in all sections.
        /// </summary>
        private int _firstColumnWidth = 250;

        /// <summary>
        /// Sequence numbers are literal and fixed per call site so the renderer can match elements
        /// between renders; helpers wrap their content in regions so their own numbering can
        /// restart at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            AddHeader(builder, 1, "Overview");

            if (_data != null)
            {
                builder.OpenElement(2, "div");

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "id", "topMostContainer");
                AddColoredContainer(builder, 5, _data.ExecutedJobs.ToString(), "Jobs Executed", IconTypes.CheckMark, "#0c5a0c", "#107c10", "#0c5a0c");
                AddColoredContainer(builder, 6, _data.FailedJobs, "Jobs Failed", IconTypes.ErrorBadge, "#c42121", "#db2828", "#c42121");
                AddColoredContainer(builder, 7, _data.ExecutingJobs.ToString(), "Jobs Executing", IconTypes.Play, "#1c70b0", "#2185d0", "#1c70b0");
                builder.CloseElement();

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "id", "secondContainer");

                builder.OpenElement(10, "div");
                AddHeader(builder, 11, "Status");
                AddKeyValueRow(builder, 12, "In Standby Mode", _data.MetaData.InStandbyMode);
                AddKeyValueRow(builder, 13, "Running Since", _data.MetaData.RunningSince);
                AddKeyValueRow(builder, 14, "Shutdown", _data.MetaData.Shutdown);
                AddKeyValueRow(builder, 15, "Started", _data.MetaData.Started, false);
                builder.CloseElement();

                builder.OpenElement(16, "div");
                AddHeader(builder, 17, "Actions");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "id", "buttonContainer");
                builder.OpenElement(20, "div");
                builder.OpenElement(21, "div");
                // Standby and Start are both always rendered, and CSS display hides the one that
                // does not apply: Standby shows while the scheduler is running, Start while it is
                // in standby mode.
                builder.AddAttribute(22, "style", "display: " + (!_data.MetaData.InStandbyMode ? "block" : "none") + ";");
                AddButton(builder, 23, "Standby", IconTypes.Sleep, ActionToPreform.Standby);
                builder.CloseElement();
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "style", "display: " + (_data.MetaData.InStandbyMode ? "block" : "none") + ";");
                AddButton(builder, 26, "Start", IconTypes.Play, ActionToPreform._Start);
                builder.CloseElement();
                builder.CloseElement();
                // Passing true for isPrimary plus an inline red style sets ShutDown apart from the
                // other buttons.
                AddButton(builder, 27, "ShutDown", IconTypes.PowerButton, ActionToPreform.ShutDown, true, "background-color: #c42121; color: white;");
                AddButton(builder, 28, "Pause All", IconTypes.Pause, ActionToPreform.PauseAll);
                AddButton(builder, 29, "Resume All", IconTypes.Play, ActionToPreform.ResumeAll);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(30, "div");
                AddHeader(builder, 31, "Node Info");
                AddKeyValueRow(builder, 32, "Machine Name", _data.MachineName);
                AddKeyValueRow(builder, 33, "Application", _data.Application);
                AddKeyValueRow(builder, 34, "Scheduler Name", _data.MetaData.SchedulerName);
                AddKeyValueRow(builder, 35, "Scheduler Instance ID", _data.MetaData.SchedulerInstanceId);
                AddKeyValueRow(builder, 36, "Scheduler Remote", _data.MetaData.SchedulerRemote);
                AddKeyValueRow(builder, 37, "Scheduler Type", _data.MetaData.SchedulerType);
                AddKeyValueRow(builder, 38, "Version", _data.MetaData.Version, false);
                builder.CloseElement();

                builder.OpenElement(39, "div");
                AddHeader(builder, 40, "Job Store");
                AddKeyValueRow(builder, 41, "Job Store Clustered", _data.MetaData.JobStoreClustered);
                AddKeyValueRow(builder, 42, "Job Store Supports Persistance", _data.MetaData.JobStoreSupportsPersistence);
                AddKeyValueRow(builder, 43, "Job Store Type", _data.MetaData.JobStoreType, false);
                builder.CloseElement();

                builder.OpenElement(44, "div");
                AddHeader(builder, 45, "Thread Pool");
                AddKeyValueRow(builder, 46, "Thread Pool Size", _data.MetaData.ThreadPoolSize);
                AddKeyValueRow(builder, 47, "Thread Pool Type", _data.MetaData.ThreadPoolType, false);
                builder.CloseElement();

                builder.CloseElement();
            }
            else if (!_dataHasLoaded)
            {
                // Reached only before any fetch has finished; if polling gives up with no data,
                // neither branch runs and the page keeps just the "Overview" header.
                builder.OpenComponent<Spinner>(48);
                builder.AddAttribute(49, "IsLoading", true);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.AddMarkupContent(50, PageStyle);
        }

        private void AddHeader(RenderTreeBuilder builder, int sequence, string text)
        {
            // The region scopes the inner sequence numbers, so the same 0 and 1 can be reused for
            // each header without clashing with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenComponent<Header>(0);
            builder.AddAttribute(1, "Text", text);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddColoredContainer(RenderTreeBuilder builder, int sequence, string topLineText, string bottomLineText, IconTypes icon, string color, string gradientColor1, string gradientColor2)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ColoredContainer>(0);
            builder.AddAttribute(1, "TopLineText", topLineText);
            builder.AddAttribute(2, "BottomLineText", bottomLineText);
            builder.AddAttribute(3, "Icon", icon);
            builder.AddAttribute(4, "Color", color);
            builder.AddAttribute(5, "GradientColor1", gradientColor1);
            builder.AddAttribute(6, "GradientColor2", gradientColor2);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddKeyValueRow(RenderTreeBuilder builder, int sequence, string key, object value, bool showBottomBorder = true)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<KeyValueRow>(0);
            builder.AddAttribute(1, "Key", key);
            builder.AddAttribute(2, "FirstColumnWidth", _firstColumnWidth);
            builder.AddAttribute(3, "Value", value);
            // The attribute is added only when hiding the border, so otherwise KeyValueRow's own
            // default applies; callers pass false for the last row of each section.
            if (!showBottomBorder)
            {
                builder.AddAttribute(4, "ShowBottomBorder", false);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddButton(RenderTreeBuilder builder, int sequence, string text, IconTypes icon, ActionToPreform action, bool isPrimary = false, string style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DefaultButton>(0);
            builder.AddAttribute(1, "Text", text);
            if (isPrimary)
            {
                builder.AddAttribute(2, "IsPrimary", true);
            }
            builder.AddAttribute(3, "Icon", icon);
            // The lambda captures action, so each button triggers its own request; creating the
            // callback with this as receiver makes this component the event target.
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoAction(action)));
            if (style != null)
            {
                builder.AddAttribute(5, "Style", style);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnParametersSetAsync()
        {
            // RefreshData is started without awaiting it, so this returns at once and the first
            // render shows the spinner while the fetch is in flight.
            RefreshData();
        }

        private async void RefreshData()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            bool isConnected = false;

            // Requests repeat back to back until one returns OK or 10,000 ms have elapsed; a
            // non-OK status and a thrown exception both just lead to another attempt. For example,
            // if the server stays unreachable, the loop stops after about ten seconds.
            while (stopwatch.ElapsedMilliseconds < 10000)
            {
                try
                {
                    ResponseContent<SchedulerDataDTO> response = await Http.GetRequest<SchedulerDataDTO>("SchedulerData/GetData");

                    if (response.Status == HttpStatusCode.OK)
                    {
                        _data = response.Content;
                        _dataHasLoaded = true;
                        // The update happens after an await, outside the lifecycle's own render,
                        // so the re-render has to be requested here.
                        StateHasChanged();
                        isConnected = true;
                        break;
                    }
                }
                catch (Exception ex)
                {

                }
            }

            stopwatch.Stop();

            // The flag is set even on failure so the spinner goes away; _data keeps any earlier
            // value, so a failed refresh after an action leaves the previous figures on screen.
            if (isConnected == false)
            {
                _dataHasLoaded = true;
                StateHasChanged();
                Toast.ShowError("Network error has occured. Please check settings or the server.");
            }
        }

        /// <summary>
        /// async void from a click callback; a request that throws (or an unknown action) shows the
        /// network error instead of reaching the caller.
        /// </summary>
        private async void DoAction(ActionToPreform action)
        {
            ResponseContent<bool> response;

            try
            {
                // Each action maps to exactly one GET endpoint under SchedulerData; the returned
                // bool reports whether the scheduler carried out the command.
                switch (action)
                {
                    case ActionToPreform._Start:
                        response = await Http.GetRequest<bool>("SchedulerData/Start");
                        break;
                    case ActionToPreform.Standby:
                        response = await Http.GetRequest<bool>("SchedulerData/Standby");
                        break;
                    case ActionToPreform.ShutDown:
                        response = await Http.GetRequest<bool>("SchedulerData/Shutdown");
                        break;
                    case ActionToPreform.PauseAll:
                        response = await Http.GetRequest<bool>("SchedulerData/PauseAll");
                        break;
                    case ActionToPreform.ResumeAll:
                        response = await Http.GetRequest<bool>("SchedulerData/ResumeAll");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(action));
                }
            }
            catch (Exception)
            {
                Toast.ShowError("Network error has occured. Please check settings or the server.");
                return;
            }

            // Only an OK status with a true body reloads the page. An OK with false, or any other
            // status, does nothing and shows no toast.
            if (response.Status == HttpStatusCode.OK && response.Content == true)
            {
                // Runs the full ten-second polling again, so the page shows the scheduler's new
                // state; for example, after Standby succeeds, the Standby button is swapped for
                // Start.
                RefreshData();
            }
        }
    }
}
