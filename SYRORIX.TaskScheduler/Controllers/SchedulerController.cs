/*
 * Exposes an HTTP API over a Quartz scheduler for listing jobs, describing their parameters,
 * filling a trigger editor's dropdowns and creating or replacing triggers. The scheduler is
 * fetched once in the constructor and shared by every action of that controller instance. Jobs are
 * matched by key name across all groups, and their display name and parameter list are read from
 * attribute metadata (CustomAttributeData) on the job type, so no attribute is ever constructed.
 * Every action wraps its payload in a ResponseContent carrying a status code and, on failure, a
 * dictionary of error lists.
 */
using TorviLix.Utilities.Http;
using Microsoft.AspNetCore.Mvc;
using Quartz;
using Quartz.Impl.Matchers;
using SYRORIX.TaskScheduler.Common.MAUI;
using SYRORIX.TaskScheduler.Filters;
using SYRORIX.TaskScheduler.Plugins;
using SYRORIX.TaskScheduler.Utils;
using System.Net;
using System.Text.Json;
using TimeZoneNames;

namespace SYRORIX.TaskScheduler.Controllers
{
    internal static class Extensions
    {
        /// <summary>
        /// Joins the two settings with a space and formats with the invariant culture, so with the
        /// defaults the result always has the shape "MM/dd/yyyy HH:mm:ss" (24-hour clock) whatever
        /// the server culture is.
        /// </summary>
        public static string ToDefaultFormat(this DateTime date)
        {
            return date.ToString($"{DateTimeSettings.DefaultDateFormat} {DateTimeSettings.DefaultTimeFormat}", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Mutable statics shared across the whole process; changing either property alters every later
    /// ToDefaultFormat result.
    /// </summary>
    internal static class DateTimeSettings
    {
        public static string DefaultDateFormat { get; set; } = "MM/dd/yyyy";
        public static string DefaultTimeFormat { get; set; } = "HH:mm:ss";
    }

    [Route("api/[controller]")]
    [LicenseFilter]
    [ApiController]
    public class SchedulerController
    {
        private readonly ISchedulerFactory _schedulerFactory;
        /// <summary>
        /// Obtained once per controller instance; every action below runs against this same
        /// scheduler.
        /// </summary>
        private IScheduler _scheduler;

        /// <summary>
        /// Blocks on GetScheduler through .Result, so construction waits synchronously until the
        /// factory hands back a scheduler.
        /// </summary>
        public SchedulerController(ISchedulerFactory factory)
        {
            _schedulerFactory = factory;
            _scheduler = _schedulerFactory.GetScheduler().Result;
        }

        /// <summary>
        /// Walks every job key in every group, loads its detail and pairs the key name with a
        /// display name; an empty scheduler yields an empty list with status OK.
        /// </summary>
        [HttpGet]
        [Route("GetJobs")]
        public async Task<IActionResult> GetJobs()
        {
            List<QuartzJobDTO> jobs = new();
            foreach (var key in await _scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()))
            {
                var jd = await _scheduler.GetJobDetail(key);
                // Reads the type's attribute metadata; only the first JobNameAttribute found is
                // used, and its first constructor argument supplies the name.
                var customAttributes = jd.JobType.CustomAttributes.ToList();
                var jnAttribute = customAttributes.FirstOrDefault(x =>
                {
                    return x.AttributeType == typeof(JobNameAttribute);
                });

                // The key name stays the display name when the job type carries no
                // JobNameAttribute.
                string jobName = key.Name;
                if (jnAttribute != null)
                {
                    // A null argument produces an empty display name instead of falling back to
                    // the key name.
                    jobName = Convert.ToString(jnAttribute.ConstructorArguments[0].Value) ?? "";
                }

                // The key name comes first because GetJobParameters looks jobs up by it, not by
                // the display name.
                jobs.Add(new(key.Name, jobName));
            }

            return new OkObjectResult(new ResponseContent<List<QuartzJobDTO>>()
            {
                Content = jobs,
                Errors = null,
                Status = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// Returns one JobParameter per JobParameterAttribute on the job type, or 400 with a
        /// JobNotFound error when no key matches.
        /// </summary>
        [HttpGet]
        [Route("GetJobParameters")]
        public async Task<IActionResult> GetJobParameters(string jobName)
        {
            IActionResult response;

            JobKey? jobKey = null;
            // Matching is by exact, case-sensitive name across all groups; if two groups hold a
            // job with the same name, whichever the scheduler enumerates first is used.
            foreach (var item in await _scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()))
            {
                if (item.Name == jobName)
                {
                    jobKey = item;
                    break;
                }
            }
            if (jobKey is not null)
            {
                var inst = await _scheduler.GetJobDetail(jobKey);
                var attributes = inst.JobType.CustomAttributes.ToList();
                List<JobParameter> jobParameters = new();
                foreach (var attribute in attributes)
                {
                    // Positional arguments are read by index: 0 is the type, 1 the description, 2
                    // the default and 3 the required flag, so an attribute built with fewer than
                    // four positional arguments throws here.
                    if (attribute.AttributeType == typeof(JobParameterAttribute))
                    {
                        JobParameterType jpt = (JobParameterType)attribute.ConstructorArguments[0].Value!;
                        string description = Convert.ToString(attribute.ConstructorArguments[1].Value) ?? "";
                        bool isRequired = Convert.ToBoolean(attribute.ConstructorArguments[3].Value);

                        var defaultValue = attribute.ConstructorArguments[2].Value;
                        // Named arguments are consulted only when the positional flag is false. An
                        // absent named argument yields an empty argument whose value is null, which
                        // leaves the positional value in place.
                        if (!isRequired && attribute.NamedArguments.Count > 0)
                        {
                            var isRequiredArg = attribute.NamedArguments.FirstOrDefault(x => x.MemberName == "IsRequired");
                            if (isRequiredArg.TypedValue.Value != null)
                            {
                                // Because this block runs only when the positional flag is false,
                                // a named IsRequired can turn the flag on but has nothing to turn
                                // off.
                                isRequired = ((bool?)isRequiredArg.TypedValue.Value)!.Value;
                            }
                            var defaultValueArg = attribute.NamedArguments.FirstOrDefault(x => x.MemberName == "DefaultValue");
                            if (defaultValueArg.TypedValue.Value != null)
                            {
                                // A named DefaultValue replaces the positional one only on the
                                // not-required path; a required parameter keeps its positional
                                // default.
                                defaultValue = defaultValueArg.TypedValue.Value;
                            }
                        }

                        // A still-null default falls back to the type's neutral value, so an
                        // Integer parameter with no default reports 0 and a Bool reports false.
                        jobParameters.Add(new(jpt, description, defaultValue ?? GetDefaultValueForJobParameterType(jpt), isRequired));
                    }
                }

                try
                {
                    ResponseContent<List<JobParameter>> responseContent = new()
                    {
                        Content = jobParameters,
                        Status = HttpStatusCode.OK
                    };
                    // Round-trips the response through System.Text.Json, so the object returned is
                    // the deserialized copy and its values follow whatever the serializer reads
                    // back for the declared property types.
                    var json = JsonSerializer.Serialize(responseContent);
                    return new OkObjectResult(JsonSerializer.Deserialize<ResponseContent<List<JobParameter>>>(json));
                }
                catch (Exception e)
                {
                    // On a serialization failure the exception is only written to the console, and
                    // the code below returns the list as built.
                    Console.WriteLine(e);
                }
                return new OkObjectResult(new ResponseContent<List<JobParameter>>()
                {
                    Content = jobParameters,
                    Status = HttpStatusCode.OK
                });
            }
            else
            {
                response = new BadRequestObjectResult(new ResponseContent<List<JobParameter>>()
                {
                    Content = null,
                    Errors = new Dictionary<string, List<string>>()
                    {
                        { "JobNotFound", new List<string>(){ "The job was not found in the scheduling system" } }
                    },
                    Status = HttpStatusCode.BadRequest
                });
            }

            return response;
        }

        /// <summary>
        /// Char yields an empty string rather than a char, and Date and DateTime both yield
        /// DateTime.MinValue. Any enum value not listed throws NotImplementedException, which fails
        /// the whole GetJobParameters request.
        /// </summary>
        private object GetDefaultValueForJobParameterType(JobParameterType jpt)
        {
            switch (jpt)
            {
                case JobParameterType.Char: return string.Empty;
                case JobParameterType.Double: return 0.0;
                case JobParameterType.Integer: return 0;
                case JobParameterType.String: return string.Empty;
                case JobParameterType.Bool: return false;
                case JobParameterType.Date:
                case JobParameterType.DateTime: return DateTime.MinValue;
                case JobParameterType.FilePath: return string.Empty;
                case JobParameterType.JobMembersData: return new JobMembersData();
                default: throw new NotImplementedException($"Type {jpt} is not implemented for method GetDefaultTypeForJobParameterType");
            }
        }

        /// <summary>
        /// Gathers everything a trigger editor needs in one call: the system time zones, the
        /// scheduler's calendar names and the misfire choices per trigger type.
        /// </summary>
        [HttpGet]
        [Route("GetTriggerPropertiesForDropDowns")]
        public async Task<IActionResult> GetTriggerPropertiesForDropDowns()
        {

            var timeZones = TimeZoneInfo.GetSystemTimeZones();

            var calendars = await _scheduler.GetCalendarNames();

            // Only Daily and Simple have entries, so DailyTime and Cron triggers get no misfire
            // choices here. Each Value is the integer AddTrigger later reads from
            // MisfireInstruction and casts back to MisfireType.
            Dictionary<TriggerType, List<MisfireDTO>> misfiresToTrigger = new()
            {
                {TriggerType.Daily,
                    new List<MisfireDTO>()
                    {
                        new(){ Value = (int)MisfireType.FireAndProceed, DisplayText = "Execute Task" },
                        new(){ Value = (int)MisfireType.IgnoreMisfirePolicy, DisplayText = "Run All Missed Tasks" },
                        new(){ Value = (int)MisfireType.DoNothing, DisplayText = "Ignore Missed Task" },
                    }
                },
                {TriggerType.Simple,
                    new List<MisfireDTO>()
                    {
                        new(){ Value = (int)MisfireType.FireNow, DisplayText = "Execute Task" },
                        new(){ Value = (int)MisfireType.NextWithExistingCount, DisplayText = "Ignore Missed Task" },
                    }
                },
            };


            // The current culture's name selects the language of the time zone abbreviations.
            string lang = System.Globalization.CultureInfo.CurrentCulture.Name;

            return new OkObjectResult(new ResponseContent<AddTriggerUiDropDownsDTO>()
            {
                Content = new AddTriggerUiDropDownsDTO()
                {
                    Calendars = calendars.ToList(),
                    MisfireInstructions = misfiresToTrigger,
                    TimeZones = timeZones.ToList().Select(x => new TimeZoneDTO(x.Id, x.DisplayName, TZNames.GetAbbreviationsForTimeZone(x.Id, lang).Standard)).ToList(),
                },
                Status = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// Builds a trigger from the DTO, then either schedules it as new or swaps it in for an
        /// existing trigger. It answers true with OK, or 400 when the trigger to replace is
        /// missing.
        /// </summary>
        [HttpPost]
        [Route("AddTrigger")]
        public async Task<IActionResult> AddTrigger(AddTriggerDTO trigger)
        {
            JobDataMap mapData = new();
            // The numeric trigger type is stored as a string under Consts.JobType. Each map entry
            // is then stored as the string from its Value's ToString, and Put replaces earlier
            // keys, so a later duplicate name wins and an entry named like Consts.JobType
            // overwrites the type.
            mapData.Add(new KeyValuePair<string, object>(Consts.JobType, ((int)trigger.TriggerType).ToString()));
            trigger.MapData.ForEach(x => mapData.Put(x.Name, x.Value.ToString()));

            TriggerBuilder builder = TriggerBuilder.Create()
                .WithIdentity(new TriggerKey(trigger.Name, trigger.Group))
                .ForJob(trigger.Job)
                .UsingJobData(mapData)
                .WithDescription(trigger.Description!)
                .WithPriority((trigger.Priority != null) ? trigger.Priority!.Value : 0);

            //Determine if job should be scheduled immediately. By default StartAt is .StartNow() 
            builder.StartAt(DateTime.UtcNow);

            //If we have a calendar defined
            if (!string.IsNullOrEmpty(trigger.Calendar))
            {
                // Fire times excluded by the named calendar are skipped for this trigger.
                builder.ModifiedByCalendar(trigger.Calendar);
            }

            // A TriggerType not handled here leaves the builder without a schedule, so Build
            // produces Quartz's default simple schedule that fires once.
            switch (trigger.TriggerType)
            {
                case TriggerType.Simple:
                    builder.WithSimpleSchedule(x =>
                    {
                        // The DTO's unit and interval count are converted into the repeat interval
                        // by Utils.RepeatUnitToRepeatInterval.
                        var unitInterval = Utils.Utils.RepeatUnitToRepeatInterval(trigger.SimpleTrigger!.Unit, trigger.SimpleTrigger.RepeatInterval);
                        x.WithInterval(unitInterval);
                        if (trigger.SimpleTrigger.RepeatForever)
                        {
                            x.RepeatForever();
                        }
                        else
                        {
                            x.WithRepeatCount(trigger.SimpleTrigger.RepeatCount);
                        }

                        // A null MisfireInstruction becomes -1, the value that keeps Quartz's
                        // default misfire policy. Simple triggers accept five policies although
                        // the dropdown offers only FireNow and NextWithExistingCount.
                        var misfire = (MisfireType)(trigger.MisfireInstruction != null ? trigger.MisfireInstruction.Value : -1);

                        //Misfire handlers
                        switch (misfire)
                        {
                            case MisfireType.IgnoreMisfirePolicy:
                                x.WithMisfireHandlingInstructionIgnoreMisfires();
                                break;
                            case MisfireType.FireNow:
                                x.WithMisfireHandlingInstructionFireNow();
                                break;
                            case MisfireType.NowWithExistingCount:
                                x.WithMisfireHandlingInstructionNowWithExistingCount();
                                break;
                            case MisfireType.NowWithRemainingCount:
                                x.WithMisfireHandlingInstructionNowWithRemainingCount();
                                break;
                            case MisfireType.NextWithExistingCount:
                                x.WithMisfireHandlingInstructionNextWithExistingCount();
                                break;
                            default:
                                {
                                    // Only the -1 fallback passes; any other unlisted value
                                    // throws, and the exception leaves AddTrigger before anything
                                    // is scheduled.
                                    if (misfire is not (MisfireType)(int)-1)
                                    {
                                        throw new ArgumentException("Invalid value: " + misfire.ToString());
                                    }
                                }
                                break;
                        }
                    });
                    break;
                case TriggerType.DailyTime:
                    builder.WithDailyTimeIntervalSchedule(x =>
                    {
                        //set timezone
                        if (trigger.DailyTrigger!.TimeZone != null)
                        {
                            // The Id must name a system time zone on this machine, as the dropdown
                            // supplies.
                            x.InTimeZone(TimeZoneInfo.FindSystemTimeZoneById(trigger.DailyTrigger.TimeZone.Id));
                        }

                        // With RepeatForever set, no count is applied and the builder's own
                        // default stays in force.
                        if (!trigger.DailyTrigger.RepeatForever)
                        {
                            x.WithRepeatCount(trigger.DailyTrigger.RepeatCount);
                        }

                        // Any unit other than second, minute or hour is treated as minutes, so an
                        // interval of 2 in another unit becomes every 2 minutes.
                        IntervalUnit repeatUnit = trigger.DailyTrigger.Unit switch
                        {
                            RepeatUnit.Second => IntervalUnit.Second,
                            RepeatUnit.Minute => IntervalUnit.Minute,
                            RepeatUnit.Hour => IntervalUnit.Hour,
                            _ => IntervalUnit.Minute,
                        };

                        x.WithInterval(trigger.DailyTrigger.RepeatInterval, repeatUnit);

                        // Both StartTime and EndTime must be present. They bound the daily window
                        // in which firings occur, limited to the listed days of the week.
                        x.StartingDailyAt(trigger.DailyTrigger!.StartTime!.ToTimeOfDay());
                        x.EndingDailyAt(trigger.DailyTrigger.EndTime!.ToTimeOfDay());
                        x.OnDaysOfTheWeek(trigger.DailyTrigger.DaysOfWeek.Days.ToArray());

                        // Only DoNothing and FireAndProceed apply to this schedule type; any other
                        // value except the -1 fallback throws.
                        switch ((MisfireType)(trigger.MisfireInstruction != null ? trigger.MisfireInstruction.Value : -1))
                        {
                            case MisfireType.DoNothing:
                                x.WithMisfireHandlingInstructionDoNothing();
                                break;
                            case MisfireType.FireAndProceed:
                                x.WithMisfireHandlingInstructionFireAndProceed();
                                break;
                            default:
                                if ((trigger.MisfireInstruction != null ? trigger.MisfireInstruction.Value : -1) != -1)
                                {
                                    throw new ArgumentException("Invalid value: " + trigger.MisfireInstruction.ToString(), nameof(trigger.MisfireInstruction));
                                }
                                break;
                        }
                    });
                    break;
                case TriggerType.Daily:
                    // Daily triggers come from a cron expression the client has already composed,
                    // and the expression must not be null.
                    builder.WithCronSchedule(trigger.DailyCronTrigger!.CronExpression!, x =>
                    {
                        //set timezone
                        if (trigger.DailyCronTrigger.TimeZone != null)
                        {
                            x.InTimeZone(TimeZoneInfo.FindSystemTimeZoneById(trigger.DailyCronTrigger.TimeZone.Id));
                        }

                        // Three policies are accepted here, matching the dropdown's Daily entries.
                        MisfireType? misfire = (MisfireType)(trigger.MisfireInstruction != null ? trigger.MisfireInstruction.Value : -1);
                        switch (misfire)
                        {
                            case MisfireType.DoNothing:
                                x.WithMisfireHandlingInstructionDoNothing();
                                break;
                            case MisfireType.FireAndProceed:
                                x.WithMisfireHandlingInstructionFireAndProceed();
                                break;
                            case MisfireType.IgnoreMisfirePolicy:
                                x.WithMisfireHandlingInstructionIgnoreMisfires();
                                break;
                            default:
                                {
                                    if (misfire is not (MisfireType)(int)-1)
                                    {
                                        throw new ArgumentException("Invalid value: " + misfire.ToString());
                                    }
                                }
                                break;
                        }
                    });
                    break;
                case TriggerType.Cron:
                    // Unlike Daily, a Cron trigger rejects IgnoreMisfirePolicy, so only DoNothing,
                    // FireAndProceed or no instruction get through.
                    builder.WithCronSchedule(trigger.CronTrigger!.CronExpression!, x =>
                    {
                        //set timezone
                        if (trigger.CronTrigger.TimeZone != null)
                        {
                            x.InTimeZone(TimeZoneInfo.FindSystemTimeZoneById(trigger.CronTrigger.TimeZone.Id));
                        }

                        MisfireType? misfire = (MisfireType)(trigger.MisfireInstruction != null ? trigger.MisfireInstruction.Value : -1);
                        switch (misfire)
                        {
                            case MisfireType.DoNothing:
                                x.WithMisfireHandlingInstructionDoNothing();
                                break;
                            case MisfireType.FireAndProceed:
                                x.WithMisfireHandlingInstructionFireAndProceed();
                                break;
                            default:
                                {
                                    if (misfire is not (MisfireType)(int)-1)
                                    {
                                        throw new ArgumentException("Invalid value: " + misfire.ToString());
                                    }
                                }
                                break;
                        }
                    });
                    break;
            }
            // Build applies every setting gathered above.
            var t = builder.Build();

            // A new trigger is scheduled through the trigger-only overload, so the job named by
            // trigger.Job must already be stored in the scheduler; any scheduling exception
            // propagates out of the action.
            if (trigger.IsNew)
            {
                try
                {
                    await _scheduler.ScheduleJob(t);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                // The old key must identify the trigger being replaced; the new trigger t may
                // carry a different name and group. Without it nothing is scheduled.
                if (await _scheduler.RescheduleJob(new TriggerKey(trigger.OldName, trigger.OldGroup), t) == null)
                {
                    // RescheduleJob returned null, meaning no trigger exists under the old key, so
                    // nothing was replaced.
                    return new BadRequestObjectResult(new ResponseContent<bool>()
                    {
                        Content = false,
                        Errors = new Dictionary<string, List<string>>() { { "Trigger Not found", new List<string>() { $"The trigger with name: {trigger.OldName} was not found" } } },
                        Status = HttpStatusCode.BadRequest
                    });
                }
            }

            // Reached only after the trigger has been scheduled or rescheduled.
            return new OkObjectResult(new ResponseContent<bool>()
            {
                Content = true,
                Status = HttpStatusCode.OK
            });
        }
    }
}
