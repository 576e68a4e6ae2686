/*
 * Creates or edits a scheduler trigger in a Blazor page. On start it loads the jobs and the
 * dropdown data (calendars, and misfire options for each trigger type) from the server. With a
 * TriggerName in the route, OnParametersSetAsync fetches that trigger and waits for those lists
 * before restoring the job and misfire selections. A trigger type change rebuilds _scheduleType
 * and _parameters for the schedule editor, whose callbacks write the schedule back into Model.
 * Picking a job empties its parameters and fetches new ones. Save validates the form and the
 * required parameters, posts Model, and returns to the Triggers page.
 */
using TorviLix.BlazorFluentUI.Components.Button;
using TorviLix.BlazorFluentUI.Components.ChoiceGroup;
using TorviLix.BlazorFluentUI.Components.Common;
using TorviLix.BlazorFluentUI.Components.DropDown;
using TorviLix.BlazorFluentUI.Components.TextField;
using TorviLix.Utilities.Http;
using Blazored.Toast.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using SYRORIX.JobScheduler.Client.UI.Components;
using SYRORIX.JobScheduler.Client.UI.Components.ScheduleTriggers;
using SYRORIX.JobScheduler.Client.UI.Components.WrappedComponents;
using SYRORIX.JobScheduler.Client.UI.Models;
using SYRORIX.JobScheduler.Client.UI.Services;
using SYRORIX.TaskScheduler.Common.MAUI;
using SYRORIX.TaskScheduler.Plugins;
using System.Net;
using TaskStatus = System.Threading.Tasks.TaskStatus;

namespace SYRORIX.JobScheduler.Client.UI.Pages
{
    [Route("/AddTrigger")]
    [Route("/AddTrigger/{TriggerName}")]
    public partial class AddTrigger
    {
        /// <summary>
        /// A new page starts as a daily-cron trigger; the edit path replaces this object through
        /// the Model setter.
        /// </summary>
        AddTriggerDTO _model = new AddTriggerDTO
        {
            TriggerType = TriggerType.TriggerDailyCron,
            IsNew = true
        };

        List<QuartzJobDTO> jobs = new List<QuartzJobDTO>();
        List<string> _calendars = new List<string>();

        /// <summary>
        /// Filled from the server keyed by trigger type, while _misfireOptionsForJobType holds the
        /// list for the type now shown. Both stay empty until the dropdown request succeeds, which
        /// the edit path and TriggerTypeChanged wait on.
        /// </summary>
        Dictionary<TriggerType, List<MisfireDTO>> _misfireOptions = new Dictionary<TriggerType, List<MisfireDTO>>();
        List<MisfireDTO> _misfireOptionsForJobType = new List<MisfireDTO>();

        QuartzJobDTO? _selectedJob;
        MisfireDTO? _selectedMisFire;
        string _selectedSds2Job = "";
        EditContext? _editContext;
        /// <summary>
        /// The schedule editor's component type and arguments start as CronBuilder with no
        /// arguments until TriggerTypeChanged chooses them.
        /// </summary>
        Type? _scheduleType = typeof(CronBuilder);

        IDictionary<string, object>? _parameters = new Dictionary<string, object>();

        /// <summary>
        /// The only group offered; OnInitializedAsync copies it into Model.Group.
        /// </summary>
        List<string> _groups = new List<string>() { "DEFAULT" };
        /// <summary>
        /// Shows or hides the name-taken message; only OnTaskNameChanged changes it.
        /// </summary>
        bool _hideUniqueErrorMessage = true;

        [Inject]
        public WpfPageNavigator NavManager { get; set; }
        
        [Inject]
        public HttpUtil2 Http { get; set; }

        [Inject]
        public Blazored.Toast.Services.IToastService Toast { get; set; }

        [Parameter]
        public string? TriggerName { get; set; }

        /// <summary>
        /// The setter builds a new EditContext so that Save validates the object now held and not
        /// the one it replaced.
        /// </summary>
        public AddTriggerDTO Model
        {
            get => _model;
            set
            {
                _model = value;
                _editContext = new EditContext(value);
            }
        }

        /// <summary>
        /// Picking the same job again does nothing. Otherwise the job's key Name goes into
        /// Model.Job and MapData is emptied, which makes GetJobParameters fetch. That fetch
        /// finishes after the setter returns, filling MapData and rerendering then.
        /// </summary>
        public QuartzJobDTO? SelectedJob
        {
            get => _selectedJob;
            set
            {
                if (value == _selectedJob) return;
                _selectedJob = value;
                Model.Job = value.Name;
                Model.MapData = new List<JobParameter>();
                GetJobParameters(value.Name);
            }
        }

        /// <summary>
        /// The option's Value is copied into the model, and a null option clears the instruction.
        /// </summary>
        public MisfireDTO? SelectedMisFire
        {
            get => _selectedMisFire;
            set
            {
                if (value == _selectedMisFire) return;
                _selectedMisFire = value;
                Model.MisfireInstruction = value?.Value;
            }
        }

        /// <summary>
        /// The two requests run one after the other. A response that is not OK leaves that
        /// request's lists empty.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _editContext = new EditContext(Model);

            var response = await Http.GetRequest<List<QuartzJobDTO>>("Scheduler/GetJobs");
            if (response.Status == HttpStatusCode.OK)
            {
                this.jobs = response.Content!;
            }

            var result = await Http.GetRequest<AddTriggerUiDropDownsDTO>("Scheduler/GetTriggerPropertiesForDropDowns");
            if (result.Status == HttpStatusCode.OK)
            {
                _calendars = result.Content!.Calendars;
                _misfireOptions = result.Content!.MisfireInstructions;
                // The server's dictionary must hold an entry for the page's current trigger type,
                // which is TriggerDailyCron on a new page.
                _misfireOptionsForJobType = _misfireOptions[this.Model.TriggerType];
                this.Model.Group = _groups[0];
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            
        }

        /// <summary>
        /// Acts only when the route carries a trigger name; the add route leaves the new model
        /// alone.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (TriggerName != null)
            {
                //get the trigger by name and set backingfields
                var response = await Http.GetRequest<AddTriggerDTO>("Trigger/GetTrigger",
                    new QueryStringParam("triggerName", TriggerName));
                if (response.Status == HttpStatusCode.OK)
                {
                    //before getting a trigger need to change the type of trigger if necessary
                    if (this.Model.TriggerType == response.Content.TriggerType)
                    {
                        // Example: the page is at TriggerDailyCron and the fetched trigger is also
                        // TriggerDailyCron. Removing it leaves TriggerSimple, so the page switches
                        // to Simple first and the fetched type then arrives as a real change.
                        var list = new List<TriggerType>()
                        {
                             TriggerType.TriggerDailyCron,
                             TriggerType.TriggerSimple
                        };
                        list.Remove(this.Model.TriggerType);
                        this.Model.TriggerType = list.First();
                        this.StateHasChanged();
                    }
                    this.Model = response.Content;
                    // Rendering now raises the fetched type's change before the misfire is
                    // selected below, so that change has no selection to clear.
                    this.StateHasChanged();
                    //wait until the drop down items are loaded and the selections updated
                    await TaskEx.WaitUntil(() => this.jobs.Count > 0, 25);
                    // The backing field is set directly, so the SelectedJob setter does not clear
                    // MapData and refetch the parameters the fetched trigger carries. The match is
                    // by DisplayName and gives null when no job matches.
                    _selectedJob = this.jobs.FirstOrDefault(x => x.DisplayName == this.Model.Job);
                    // GetTrigger gives the job's display name, while AddTrigger looks the job up by
                    // its key name.
                    this.Model.Job = _selectedJob?.Name ?? this.Model.Job;
                    // This list is filled by OnInitializedAsync and later by TriggerTypeChanged.
                    await TaskEx.WaitUntil(() => _misfireOptionsForJobType.Count > 0, 25);
                    // Taken from the fetched type's list, which TriggerTypeChanged may not have
                    // shown yet.
                    _selectedMisFire = this._misfireOptions[this.Model.TriggerType].FirstOrDefault(x => x.Value == this.Model.MisfireInstruction.Value);
                    // An instruction the page does not offer (Quartz's default when none was given)
                    // goes back as none given, which AddTrigger accepts for every kind.
                    this.Model.MisfireInstruction = _selectedMisFire?.Value;
                }
            }
        }

        /// <summary>
        /// Leaves for the Triggers page without posting, so edits made to Model are dropped.
        /// </summary>
        void DiscardChanges()
        {
            NavManager.NavigateTo(typeof(Pages.Triggers));
        }

        /// <summary>
        /// Runs only when the EditContext exists and its validation passes; otherwise nothing
        /// happens.
        /// </summary>
        async void Save()
        {
            if (_editContext?.Validate() ?? false)
            {
                bool isValid = true;
                List<string> errorList = new List<string>();
                foreach(var jp in Model.MapData)
                {
                    // Only required parameters are checked. Of these, Directory, String and Job
                    // need a non-blank value, and the other listed types pass as they are.
                    // Example: a required String holding "  " trims to empty and adds "<name> is
                    // invalid".
                    if (jp.IsRequired)
                    {   
                        switch (jp.Type)
                        {
                            case JobParameterType.Integer:
                                break;
                            case JobParameterType.Double:
                                //doubles default to 0.00
                                break;
                            case JobParameterType.Boolean:
                                break;
                            case JobParameterType.Connection:
                                break;
                            case JobParameterType.Options:
                                break;
                            case JobParameterType.JobMembers:
                                break;
                            case JobParameterType.Directory:
                                if (string.IsNullOrEmpty(jp.Value?.ToString()?.Trim()))
                                {
                                    isValid = false;
                                    errorList.Add(jp.Name + " is invalid");
                                }
                                break;
                            case JobParameterType.String:
                            case JobParameterType.Job:
                                if (string.IsNullOrEmpty(jp.Value?.ToString()?.Trim()))
                                {
                                    isValid = false;
                                    errorList.Add(jp.Name + " is invalid");
                                }
                                break;
                            // A parameter type with no case here throws, so each new
                            // JobParameterType needs a case.
                            default: throw new NotImplementedException($"The UI for Job parameter type {jp.Type} is not Implemented.");
                        }
                    }
                }

                if (isValid)
                {
                    // New and edited triggers both post to Scheduler/AddTrigger. A response that
                    // is not OK keeps the user on the page with no message.
                    var result = await Http.PostRequest<bool, AddTriggerDTO>("Scheduler/AddTrigger", this.Model);

                    if (result.Status == HttpStatusCode.OK)
                    {
                        NavManager.NavigateTo(typeof(Pages.Triggers));
                    }
                }
                else
                {
                    // Each error gets its own toast, and nothing is posted.
                    foreach(var error in errorList)
                    {
                        this.Toast.ShowError(error);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches only when MapData is null or empty, so parameters a fetched trigger already
        /// holds are kept. A response that is not OK leaves MapData as it was.
        /// </summary>
        async Task GetJobParameters(string jobName)
        {
            if (this.Model.MapData == null || this.Model.MapData.Count == 0)
            {
                var response = await Http.GetRequest<List<JobParameter>>("Scheduler/GetJobParameters",
                    new QueryStringParam("jobName", jobName));
                if (response.Status == HttpStatusCode.OK)
                {
                    this.Model.MapData = response.Content;
                    this.StateHasChanged();
                    return;
                }
                return;
            }
        }
            
        async void TriggerTypeChanged(TriggerType triggerType)
        {
            this.Model.TriggerType = triggerType;
            // This goes through the setter, so Model.MisfireInstruction is cleared too. The old
            // option belongs to another trigger type's list. It is cleared before the wait, so a
            // call that finishes late cannot clear an option chosen since.
            this.SelectedMisFire = null;

            await TaskEx.WaitUntil(() => _misfireOptions.Count > 0, 25);
            // A later call for another type (such as the edit page's fetched trigger) took over
            // while this one waited, so its editor stays.
            if (this.Model.TriggerType != triggerType) return;
            // Picks the misfire list shown for the new type. The dictionary must contain that
            // type, or this lookup throws.
            _misfireOptionsForJobType = _misfireOptions[triggerType];

            // DynamicComponent gets the whole dictionary. Keys left from another schedule type
            // would be passed to a component that does not declare them. A new dictionary is
            // built, as a render already under way keeps the one it holds with its own type.
            _parameters = new Dictionary<string, object>();
            //build fragments to render on trigger page depend on which radio is chosen
            switch (triggerType)
            {
                // The cron editor gets only a change callback and no current value, unlike the
                // three other types.
                case TriggerType.TriggerCron:
                    //build cron schedule UI instance
                    _scheduleType = typeof(CronBuilder);
                    // Each callback writes the editor's output into the matching schedule property
                    // of Model, which Save then posts.
                    _parameters.Add("CronTriggerDTOChanged",
                        EventCallback.Factory.Create<CronTriggerDTO>(this, (CronTriggerDTO x) =>
                        {
                            this.Model.CronTrigger = x;
                        }));
                    break;
                case TriggerType.TriggerDaily:
                    _scheduleType = typeof(DailyTimeInterval);
                    _parameters.Add("ValueChanged",
                        EventCallback.Factory.Create<DailyTriggerDTO>(this, (DailyTriggerDTO x) =>
                        {
                            this.Model.DailyTrigger = x;
                        })); 
                    _parameters.Add("Value", Model.DailyTrigger);
                    break;
                case TriggerType.TriggerDailyCron:
                    _scheduleType = typeof(DailyTimeCronTrigger);
                    _parameters.Add("ValueChanged",
                        EventCallback.Factory.Create<DailyCronTriggerDTO>(this, (DailyCronTriggerDTO x) =>
                        {
                            // Daily-cron reports go through DailyCronUpdated, which ignores any
                            // schedule other than the model's current one.
                            DailyCronUpdated(x);
                        }));
                    _parameters.Add("Value", Model.DailyCronTrigger);
                    break;
                case TriggerType.TriggerSimple:
                    _scheduleType = typeof(SimpleTrigger);
                    _parameters.Add("ValueChanged",
                        EventCallback.Factory.Create<SimpleTriggerDTO>(this, (SimpleTriggerDTO x) =>
                        {
                            this.Model.SimpleTrigger = x;
                        }));
                    _parameters.Add("Value", Model.SimpleTrigger);
                    break;
            }
 
            // A type with no case here leaves the previous editor type with an empty argument set.
            StateHasChanged();

        }

        /// <summary>
        /// Receives the daily-cron editor's reports, registered in TriggerTypeChanged.
        /// </summary>
        void DailyCronUpdated(DailyCronTriggerDTO trigger)
        {
            // The editor is kept when the page takes a fetched trigger, so a late report of the
            // schedule it showed before must not replace the fetched one.
            if (trigger != this.Model.DailyCronTrigger) return;
            this.Model.DailyCronTrigger = trigger;
            
        }


        /// <summary>
        /// Stores the picked job name in the parameter, where Save's Job check reads it.
        /// </summary>
        void SelectedJobChanged(string jobName,JobParameter jp)
         {
            jp.Value = jobName;
            _selectedSds2Job = jobName;
        }

        /// <summary>
        /// Stores the editor's raw value unchanged; Save checks required ones later.
        /// </summary>
        void PropertyUpdated(object newValue, JobParameter jp)
         {
            
            jp.Value = newValue;
        }

        /// <summary>
        /// Asks the server whether the name is free. True stores it and hides the message. False
        /// blanks Model.Name and shows the message. A response that is not OK changes neither.
        /// </summary>
        async Task OnTaskNameChanged(string name)
        {
            var result = await Http.GetRequest<bool>("Trigger/CheckName",
                new QueryStringParam("name", name));
            if (result.Status == HttpStatusCode.OK)
            {
                if (result.Content)
                {
                    this.Model.Name = name;
                    _hideUniqueErrorMessage = true;
                }
                else
                {
                    this.Model.Name = "";
                    _hideUniqueErrorMessage = false;
                }
            }
        }
    }
}
