/*
 * Serves HTTP endpoints over a Quartz scheduler that list triggers, return one trigger in an
 * editable shape, delete a trigger and report whether a trigger name is still free. The
 * constructor fetches one scheduler from the injected factory, and every action then uses it.
 * Listing walks every trigger key, turns each trigger into a summary DTO, sorts the summaries by
 * job key and flags the first row of each job. Reading a single trigger fills a nested part that
 * depends on the trigger type. Job display names and parameter types are read by reflection from
 * attributes on the job class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using TorviLix.Utilities.Http;

using Microsoft.AspNetCore.Mvc;

using Quartz;
using Quartz.Impl.Matchers;

using SYRORIX.TaskScheduler.Common.MAUI;
using SYRORIX.TaskScheduler.Utils;

namespace SYRORIX.TaskScheduler.Controllers
{

    [Filters.LicenseFilter]
    [Route("api/[controller]")]
    [ApiController]
    public class TriggerController: ControllerBase
    {
        private readonly ISchedulerFactory _schedulerFactory;
        /// <summary>
        /// Set once in the constructor and shared by every action of this controller instance.
        /// </summary>
        private IScheduler _scheduler;

        public TriggerController(ISchedulerFactory factory)
        {
            _schedulerFactory = factory;
            // Waits synchronously for the factory, so the scheduler is ready before any action
            // runs.
            _scheduler = _schedulerFactory.GetScheduler().Result;
        }

        [HttpGet]
        [Route("GetTriggers")]
        async public Task<IActionResult> GetTriggers()
        {
            // Keys are taken from all groups and ordered by their string form, which is group then
            // name, so equal job keys later keep this order.
            var triggerKeys = (await _scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.AnyGroup())).OrderBy(x => x.ToString());
            var list = new List<TriggerDTO>();
            foreach (var key in triggerKeys)
            {
                var trigger = await GetTriggerInternal(key);
                // A key whose trigger can no longer be found yields null and is left out of the
                // list.
                if (trigger != null)
                {
                    list.Add(await ConvertTrigger(trigger, key));
                }
            }
 
            // OrderBy is stable, so triggers of the same job stay in trigger-key order once they
            // are grouped by job.
            list = list.OrderBy(x => x.JobKey).ToList();
            string old = null;
 
            // Marks only the first row of each run of equal job keys; for job keys A, A, B the
            // first and third rows get the flag.
            foreach (var item in list)
            {
                if (item.JobKey != old)
                {
                    item.JobHeaderSeparator = true;
                    old = item.JobKey;
                }
            }
            return new OkObjectResult(new ResponseContent<List<TriggerDTO>>() {Content = list, Status = System.Net.HttpStatusCode.OK });
        }

        /// <summary>
        /// The checks use distinct Quartz interfaces, so their order does not change the result; an
        /// unrecognised trigger class gives Unknown.
        /// </summary>
        private TriggerType GetTriggerType(ITrigger trigger)
        {
            if (trigger is ICronTrigger)
            {
                // With no matching entry, FirstOrDefault returns a default pair whose Value is
                // null, so the trigger falls back to plain Cron.
                var jobTypeEntry = (from x in trigger.JobDataMap where x.Key == Consts.JobType select x).FirstOrDefault();
                if (jobTypeEntry.Value != null)
                {
                    // The stored value must be a string that holds an integer of the enum;
                    // anything else makes the parse or the cast throw.
                    return (TriggerType)int.Parse((string)jobTypeEntry.Value);
                }
                return TriggerType.Cron;
            }
            if (trigger is IDailyTimeIntervalTrigger)
            {
                return TriggerType.DailyInterval;
            }
            if (trigger is ISimpleTrigger)
            {
                return TriggerType.Simple;
            }
            if (trigger is ICalendarIntervalTrigger)
            {
                return TriggerType.CalendarInterval;
            }
            return TriggerType.Unknown;
        }

        private async Task<ITrigger> GetTriggerInternal(TriggerKey key)
        {
            return await _scheduler.GetTrigger(key);
        }

        /// <summary>
        /// The job name comes from the first constructor argument of JobNameAttribute and falls
        /// back to the job key name. Optional fire times stay null when the trigger has no final,
        /// previous or next fire time.
        /// </summary>
        private async Task<TriggerDTO> ConvertTrigger(ITrigger trigger, TriggerKey key)
        {
            var state = await _scheduler.GetTriggerState(key);
            var job = await _scheduler.GetJobDetail(trigger.JobKey);
            var attrs = job.JobType.CustomAttributes.ToList();
            var attribute = attrs.FirstOrDefault(x => x.AttributeType == typeof(Plugins.JobNameAttribute));
            string jobName = trigger.JobKey.Name;

            if (attribute != null)
            {
                jobName = System.Convert.ToString(attribute.ConstructorArguments[0].Value) ?? "";
            }

            return new TriggerDTO()
            {
                Type = GetTriggerType(trigger),
                TriggerName = trigger.Key.Name,
                TriggerGroup = trigger.Key.Group,
                IsPaused = state == TriggerState.Paused,
                JobKey = trigger.JobKey.ToString(),
                JobGroup = trigger.JobKey.Group,
                JobName = jobName,
                StartTime = trigger.StartTimeUtc.UtcDateTime.ToDefaultFormat(),
                EndTime = trigger.FinalFireTimeUtc?.UtcDateTime.ToDefaultFormat(),
                LastFireTime = trigger.GetPreviousFireTimeUtc()?.UtcDateTime.ToDefaultFormat(),
                NextFireTime = trigger.GetNextFireTimeUtc()?.UtcDateTime.ToDefaultFormat(),
                ClrType = trigger.GetType().Name,
                Description = trigger.Description
            };
        }

        /// <summary>
        /// Builds the edit form for an existing trigger. OldName and OldGroup start equal to the
        /// current name and group. The cast to AbstractTrigger expects the concrete trigger class
        /// to derive from it.
        /// </summary>
        private async Task<AddTriggerDTO> GetAddTriggerDTOAsync(ITrigger trigger, TriggerKey key)
        {
            var state = await _scheduler.GetTriggerState(key);
            var job = await _scheduler.GetJobDetail(trigger.JobKey);
            var attrs = job.JobType.CustomAttributes.ToList();
            AddTriggerDTO dto;
            var attribute = attrs.FirstOrDefault(x => x.AttributeType == typeof(Plugins.JobNameAttribute));
            string jobName = trigger.JobKey.Name;

            if (attribute != null)
            {
                jobName = System.Convert.ToString(attribute.ConstructorArguments[0].Value) ?? "";
            }

            dto = new AddTriggerDTO()
            {
                TriggerType = GetTriggerType(trigger),
                Name = ((Quartz.Impl.Triggers.AbstractTrigger)trigger).Name,
                OldName = ((Quartz.Impl.Triggers.AbstractTrigger)trigger).Name,
                Group = trigger.Key.Group,
                OldGroup = trigger.Key.Group,
                Description = trigger.Description,
                Calendar = trigger.CalendarName,
                IsNew = false,
                Job = jobName,
                Priority = trigger.Priority,
                IsCopy = false,
                MapData = await GetJobParams(trigger.JobDataMap, trigger),
                MisfireInstruction = trigger.MisfireInstruction == MisfireInstruction.IgnoreMisfirePolicy ? (int)MisfireType.IgnoreMisfirePolicy : trigger.MisfireInstruction,
                StartTimeUtc = trigger.StartTimeUtc.ToString(),
                EndTimeUtc = trigger.EndTimeUtc.ToString(),
                DailyTrigger = null,
                CronTrigger = null,
                SimpleTrigger = null,
                DailyCronTrigger = null,
            };

            // Only Simple, DailyCron and DailyInterval are filled; any other type throws. A cron
            // trigger becomes DailyCron only through the type entry in its data map.
            switch (dto.TriggerType)
            {
                case TriggerType.Simple:
                    dto.SimpleTrigger = GetSimpleTrigger((ISimpleTrigger)trigger);
                    break;
                case TriggerType.CalendarInterval:
                    throw new NotImplementedException(dto.TriggerType.ToString());
                case TriggerType.Cron:
                    throw new NotImplementedException(dto.TriggerType.ToString());
                case TriggerType.DailyCron:
                    dto.DailyCronTrigger = GetDailyCronTrigger((ICronTrigger)trigger);
                    break;
                case TriggerType.DailyInterval:
                    dto.DailyTrigger = GetDailyTrigger((IDailyTimeIntervalTrigger)trigger);
                    break;
                default:
                    throw new NotImplementedException(dto.TriggerType.ToString());
            }
            return dto;
        }

        /// <summary>
        /// Keeps only the data-map entries declared by a JobParameterAttribute on the job class,
        /// whose second constructor argument is matched against the key. Undeclared entries are
        /// dropped, and the order follows the map's enumeration.
        /// </summary>
        private async Task<List<Plugins.JobParameter>> GetJobParams(JobDataMap data, ITrigger trigger)
        {
            List<Plugins.JobParameter> result = new List<Plugins.JobParameter>();
            var job = await _scheduler.GetJobDetail(trigger.JobKey);
            var attrs = job.JobType.CustomAttributes.Where(x => x.AttributeType == typeof(Plugins.JobParameterAttribute)).ToList();

            foreach (var kvp in data)
            {
                if (attrs.Any(x => x.ConstructorArguments[1].Value.ToString() == kvp.Key))
                {
                    result.Add(new Plugins.JobParameter() { Name = kvp.Key, Value = kvp.Value, Type = GetParameterType(kvp.Key, attrs) });
                }
            }
            return result;
        }

        /// <summary>
        /// The first constructor argument holds the parameter type. String is returned when no
        /// attribute names the key, though GetJobParams only calls this for declared keys.
        /// </summary>
        private static Plugins.JobParameterType GetParameterType(string name, List<System.Reflection.CustomAttributeData> attrs)
        {
            var attr = attrs.FirstOrDefault(x => System.Convert.ToString(x.ConstructorArguments[1].Value) == name);
            if (attr != null)
            {
                return (Plugins.JobParameterType)attr.ConstructorArguments[0].Value;
            }
            return Plugins.JobParameterType.String;
        }

        private DailyTriggerDTO GetDailyTrigger(IDailyTimeIntervalTrigger trigger)
        {
            // Maps each Quartz interval unit to the matching RepeatUnit; any value outside the
            // listed ones becomes Second.
            var unit =
                trigger.RepeatIntervalUnit switch
                {
                    IntervalUnit.Day => RepeatUnit.Day,
                    IntervalUnit.Hour => RepeatUnit.Hour,
                    IntervalUnit.Millisecond => RepeatUnit.Millisecond,
                    IntervalUnit.Minute => RepeatUnit.Minute,
                    IntervalUnit.Month => RepeatUnit.Month,
                    IntervalUnit.Second => RepeatUnit.Second,
                    IntervalUnit.Week => RepeatUnit.Week,
                    IntervalUnit.Year => RepeatUnit.Year,
                    _ => RepeatUnit.Second
                };


            var dto = new DailyTriggerDTO()
            {
                RepeatCount = trigger.RepeatCount,
                RepeatInterval = trigger.RepeatInterval,
                Unit = unit,
                StartTime = trigger.StartTimeOfDay.ToTimeSpan(),
                EndTime = trigger.EndTimeOfDay.ToTimeSpan(),
                DaysOfWeek = new DaysOfWeekDTO() { Days = trigger.DaysOfWeek.ToList() },
                TimeZone = new TimeZoneDTO() { Id = trigger.TimeZone.Id },
            };

            // Quartz uses -1 for a trigger that repeats without limit.
            if (dto.RepeatCount == -1)
            {
                dto.RepeatForever = true;
            }

            return dto;
        }

        private DailyCronTriggerDTO GetDailyCronTrigger(ICronTrigger trigger)
        {
            // Accepts expressions such as "0 30 14 ? * MON,WED *": seconds fixed at 0, then minute
            // 30, hour 14, any month, the day list MON,WED and a wildcard year. The pattern is not
            // anchored, so it can also match inside a longer string.
            var regex = new Regex(@"0 (?<minute>[0-9]+) (?<hour>[0-9]+) \? \* (?<days>[A-Za-z, ]+) \*");
            var match = regex.Match(trigger?.CronExpressionString ?? "");
            var result = new DailyCronTriggerDTO()
            {
                CronExpression = trigger?.CronExpressionString ?? "",
                TimeZone = new TimeZoneDTO() { Id = trigger.TimeZone.Id },
            };

            // When the expression does not fit the pattern, only the expression and the time zone
            // are returned, and ExecutionTime and DaysOfWeek keep their defaults.
            if (match.Success)
            {
                var hour = match.Groups["hour"].Value;
                var minute = match.Groups["minute"].Value;
                // TimeSpan takes hours, minutes and seconds in that order, so the example above
                // gives 14:30:00.
                result.ExecutionTime = new TimeSpan(int.Parse(hour), int.Parse(minute), 0);
                result.DaysOfWeek = new DaysOfWeekDTO()
                {
                    Days = match.Groups["days"].Value.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Select(x => GetDayOfWeek(x)).ToList(),
                };
            }

            return result;
        }

        internal static DayOfWeek GetDayOfWeek(string abbr)
        {
            // The comparison ignores case, and an abbreviation outside the seven listed ones
            // throws a SwitchExpressionException because the switch has no discard arm.
            return abbr.ToUpper() switch
            {
                "MON" => DayOfWeek.Monday,
                "TUE" => DayOfWeek.Tuesday,
                "WED" => DayOfWeek.Wednesday,
                "THU" => DayOfWeek.Thursday,
                "FRI" => DayOfWeek.Friday,
                "SAT" => DayOfWeek.Saturday,
                "SUN" => DayOfWeek.Sunday
            };
        }
        private SimpleTriggerDTO GetSimpleTrigger(ISimpleTrigger trigger)
        {
            // One helper call supplies both the unit and the interval count expressed in that
            // unit.
            var (unit, interval) = Utils.Utils.RepeatIntervalToRepeatUnit(trigger.RepeatInterval);
            var dto = new SimpleTriggerDTO()
            {
                RepeatCount = trigger.RepeatCount,
                RepeatForever = trigger.RepeatCount == -1,
                RepeatInterval = interval,
                Unit = unit
            };

            return dto;
        }

        [HttpGet]
        [Route("GetTrigger")]
        async public Task<IActionResult> GetTrigger(string triggerName)
        {
            // A key built from a name alone uses the Quartz default group, so triggers in other
            // groups are not found by name here.
            var key = new TriggerKey(triggerName);
            var trigger = await GetTriggerInternal(key);
            if (trigger != null)
            {
                return new OkObjectResult(new ResponseContent<AddTriggerDTO>() { Content = await GetAddTriggerDTOAsync(trigger, key), Errors = null, Status = System.Net.HttpStatusCode.OK });
            }
            else
            {
                // A missing trigger returns 400 with one error list, keyed by a short title, that
                // names the trigger.
                return new BadRequestObjectResult(new ResponseContent<TriggerDTO>() { Content = null, Errors = new Dictionary<string, List<string>>() { { "Trigger Not found", new List<string>() { $"The trigger with name: {triggerName} was not found" } } }, Status = System.Net.HttpStatusCode.BadRequest });
            }
        }

        [HttpDelete]
        [Route("DeleteTrigger")]
        async public Task<IActionResult> DeleteTrigger(String triggerName)
        {
            var key = new TriggerKey(triggerName);
            // Returns false when no trigger has this key. Quartz also removes the job when it is
            // not durable and this was its last trigger.
            var result = await _scheduler.UnscheduleJob(key);
            if (result)
            {
                return new OkObjectResult(new ResponseContent<bool>() { Content = true, Errors = null, Status = System.Net.HttpStatusCode.OK });
            }
            else
            {
                return new BadRequestObjectResult(new ResponseContent<bool>() { Content = false, Errors = null, Status = System.Net.HttpStatusCode.BadRequest });
            }
        }

        [HttpGet]
        [Route("CheckName")]
        async public Task<IActionResult> CheckName(String name)
        {
            var key = new TriggerKey(name);
            var job = await GetTriggerInternal(key);
            
            // Content is true when no trigger with this name exists in the default group, meaning
            // the name is free to use.
            return new OkObjectResult(new ResponseContent<bool>() { Content = job == null, Errors = null, Status = System.Net.HttpStatusCode.OK });
        }
    }
}
