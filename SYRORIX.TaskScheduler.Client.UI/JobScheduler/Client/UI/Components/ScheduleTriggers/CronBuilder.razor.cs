/*
 * Builds a seven-field cron expression from per-field selections and hands it back through a
 * two-way bound CronTriggerDTO parameter. OnInitialized fills the option lists first, and
 * OnParametersSet replaces an empty expression with a default. Each selection handler rewrites one
 * or two field strings such as _cronSecond or _cronDay, then calls UpdateCronExpression. That
 * method joins all seven strings into a new DTO and assigns it through the property, whose setter
 * raises CronTriggerDTOChanged. The day handlers set day-of-month or day-of-week to "?" whenever
 * they set the other one.
 */
using Microsoft.AspNetCore.Components;
using SYRORIX.JobScheduler.Client.UI.Models;
using SYRORIX.TaskScheduler.Common.MAUI;

namespace SYRORIX.JobScheduler.Client.UI.Components.ScheduleTriggers;

public partial class CronBuilder : ComponentBase
{
    /// <summary>
    /// Backing field for the bound parameter. UpdateCronExpression replaces it with a new object
    /// rather than changing the one it holds.
    /// </summary>
    private CronTriggerDTO _cronTriggerDTO { get; set; } = new CronTriggerDTO();
    private List<int> _oneToSixty { get; set; } = new List<int>();
    private List<int> _zeroToFiftyNine { get; set; } = new List<int>();
    private List<int> _zeroToTwentyThree { get; set; } = new List<int>();
    private List<int> _oneToTwentyFour { get; set; } = new List<int>();
    private List<int> _oneToTwelve { get; set; } = new List<int>();
    /// <summary>
    /// Filled in OnInitialized with 1 to 100, one entry per year in _years.
    /// </summary>
    private List<int> _oneToOneHundred { get; set; } = new List<int>();
    private List<int> _oneToThirtyOne { get; set; } = new List<int>();
    private List<int> _oneToSeven { get; set; } = new List<int> { 1, 2, 3, 4, 5, 6, 7 };
    private List<string> _places { get; set; } = new List<string>();
    private List<string> _placesOneToFive { get; set; } = new List<string>();
    /// <summary>
    /// A month's position plus one is the number written into the cron month field. The month
    /// handlers look names up with IndexOf, so their selections must match these strings exactly.
    /// </summary>
    private List<string> _months { get; set; } = new List<string> { "January", "Feburary", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
    /// <summary>
    /// The order here is display order only; the numbers written into the cron day-of-week field
    /// come from GetDayOfWeekMetaData.
    /// </summary>
    private List<DayOfWeek> _daysOfWeek { get; set; } = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
    private List<int> _years { get; set; } = new List<int>();

    /// <summary>
    /// Each time unit keeps the same five pieces of state: the step and start for "Every", the
    /// picked values for "Specific", the two bounds for "Between", and the resulting field string.
    /// Because the state is kept, switching back to a mode reuses the earlier picks.
    /// </summary>
    private int _selectedEverySecond { get; set; } = 1;
    private int _selectedStartingSecond { get; set; }
    private List<int> _selectedSeconds { get; set; } = new List<int>();
    private int _selectedBetweenStartSecond { get; set; }
    private int _selectedBetweenEndSecond { get; set; }
    private string _cronSecond { get; set; } = "*";

    private int _selectedEveryMinute { get; set; } = 1;
    private int _selectedStartingMinute { get; set; }
    private List<int> _selectedMinutes { get; set; } = new List<int>();
    private int _selectedBetweenStartMinute { get; set; }
    private int _selectedBetweenEndMinute { get; set; }
    private string _cronMinute { get; set; } = "*";

    private int _selectedEveryHour { get; set; } = 1;
    private int _selectedStartingHour { get; set; }
    private List<int> _selectedHours { get; set; } = new List<int>();
    private int _selectedBetweenStartHour { get; set; }
    private int _selectedBetweenEndHour { get; set; }
    private string _cronHour { get; set; } = "*";

    private int _selectedEveryMonth { get; set; } = 1;
    private string _selectedStartingMonth { get; set; } = "January";
    private List<string> _selectedMonths { get; set; } = new List<string>();
    private string _selectedBetweenStartMonth { get; set; } = "January";
    private string _selectedBetweenEndMonth { get; set; } = "January";
    private string _cronMonth { get; set; } = "*";

    private int _selectedEveryYear { get; set; } = 1;
    private List<int> _selectedYears { get; set; } = new List<int>();
    /// <summary>
    /// Year start and bounds default to the current year, which is also the first entry of _years.
    /// </summary>
    private int _selectedStartingYear { get; set; } = DateTime.Now.Year;
    private int _selectedBetweenStartYear { get; set; } = DateTime.Now.Year;
    private int _selectedBetweenEndYear { get; set; } = DateTime.Now.Year;
    private string _cronYear { get; set; } = "*";

    private int _selectedEveryDay { get; set; } = 1;
    private DayOfWeek _selectedStartingDay { get; set; } = DayOfWeek.Monday;
    /// <summary>
    /// _everyDay and _everyPlace feed the SpecificDayToStartOnMonth case, where the place text such
    /// as "1st" gives the starting day.
    /// </summary>
    private int _everyDay { get; set; } = 1;
    private string _everyPlace { get; set; } = "1st";
    private List<int> _selectedDaysOfMonth { get; set; } = new List<int>();
    private List<DayOfWeek> _selectedDaysOfWeek { get; set; } = new List<DayOfWeek>();
    private DayOfWeek _selectedLastDayOfMonth { get; set; } = DayOfWeek.Monday;
    private int _selectedDaysBeforeEndOfMonth { get; set; } = 1;
    private string _selectedPlaceOfMonth { get; set; } = "1st";
    private string _selectedPlaceForDayOfWeek { get; set; } = "1st";
    private DayOfWeek _selectedDayOfWeekForOccurance { get; set; } = DayOfWeek.Monday;
    /// <summary>
    /// With day-of-week "*" and day-of-month "?", the initial state matches every day.
    /// </summary>
    private string _cronDay { get; set; } = "*";
    private string _cronDayOfMonth { get; set; } = "?";

    [Parameter]
    public CronTriggerDTO CronTriggerDTO 
    {
        get => _cronTriggerDTO;
        set 
        {
            // Returns early when the assigned value equals the current one, so the change callback
            // is not raised again for the same value.
            if(_cronTriggerDTO == value)
                return;
            _cronTriggerDTO = value;
            // Runs on every assignment that changes the value, including the ones Blazor makes
            // when the parent passes parameters. The returned task is not awaited.
            CronTriggerDTOChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public EventCallback<CronTriggerDTO> CronTriggerDTOChanged { get; set; }

    /// <summary>
    /// Fills the lists once, before the first parameter set.
    /// </summary>
    protected override void OnInitialized()
    {
        // build collections
        for (int i = 0; i <= 60; i++)
        {
            // Zero belongs only to the zero-based lists. It is also added to _oneToTwelve, which
            // therefore offers 0 to 12.
            if (i == 0)
            {
                _zeroToFiftyNine.Add(i);
                _zeroToTwentyThree.Add(i);
                _oneToTwelve.Add(i);
            }
            else if (i <= 12)
            {
                // Values 1 to 12 belong in every numeric list.
                _oneToSixty.Add(i);
                _zeroToFiftyNine.Add(i);
                _zeroToTwentyThree.Add(i);
                _oneToTwentyFour.Add(i);
                _oneToTwelve.Add(i);
            }
            else if (i <= 23)
            {
                // Values 13 to 23 are past the month range but still valid hours.
                _oneToSixty.Add(i);
                _zeroToFiftyNine.Add(i);
                _zeroToTwentyThree.Add(i);
                _oneToTwentyFour.Add(i);
            }
            else if (i == 60)
            {
                // Sixty goes only to _oneToSixty, so _zeroToFiftyNine ends at 59 and holds exactly
                // 60 entries.
                _oneToSixty.Add(i);
            }
            else
            {
                // Covers 24 to 59.
                _oneToSixty.Add(i);
                _zeroToFiftyNine.Add(i);
            }

            // Twenty-four falls in the final else branch, so it is added to _oneToTwentyFour
            // separately here.
            if (i == 24)
                _oneToTwentyFour.Add(i);

            // Day numbers and their place names run from 1 to 31.
            if (i > 0 && i <= 31)
            {
                _oneToThirtyOne.Add(i);
                var value = "";
                // Days ending in 1, 2 and 3 get their own suffix, except 11 to 13; every other
                // day gets "th", so 21 becomes "21st" and 12 "12th". Each suffix is always two
                // characters long, which the Substring calls further down depend on.
                switch (i is > 10 and < 14 ? 0 : i % 10)
                {
                    case 1:
                        value = "st";
                        break;
                    case 2:
                        value = "nd";
                        break;
                    case 3:
                        value = "rd";
                        break;
                    default:
                        value = "th";
                        break;
                }

                // For example, 3 gives "3rd" and 23 gives "23rd". _placesOneToFive keeps only
                // "1st" to "5th", the range a weekday occurrence within a month can take.
                _places.Add($"{i}{value}");
                if (i < 6)
                    _placesOneToFive.Add($"{i}{value}");
            }
        }

        // For a current year Y, _years holds Y to Y+99 and _oneToOneHundred holds 1 to 100.
        var currentDateTime = DateTime.Now;
        var year = currentDateTime.Year;
        for (int i = year; i < year + 100; i++)
        {
            _years.Add(i);
            _oneToOneHundred.Add(i - year + 1);
        }
    }

    protected override void OnParametersSet()
    {
        // Only an empty expression is replaced, with one that fires every second. Assigning it
        // through the property raises the change callback. The field strings are not parsed from
        // an incoming expression, so the next selection rebuilds the whole expression from field
        // state.
        if (string.IsNullOrEmpty(CronTriggerDTO.CronExpression))
        {
            this.CronTriggerDTO = new CronTriggerDTO()
            {
                CronExpression = "* * * ? * * *"
            };
        }

        base.OnParametersSet();
    }

    private void SecondsSelectionChanged(CronSelectType selection)
    {
        // "Every" writes start/step, so start 5 with step 15 gives "5/15". "Specific" hands the
        // stored list to SelectedSecondsChanged, which builds the string itself.
        switch (selection)
        {
            case CronSelectType.All:
                _cronSecond = "*";
                break;
            case CronSelectType.Every:
                _cronSecond = $"{_selectedStartingSecond}/{_selectedEverySecond}";
                break;
            case CronSelectType.Specific:
                SelectedSecondsChanged(_selectedSeconds);
                break;
            case CronSelectType.Between:
                // Bounds 10 and 20 give "10-20".
                _cronSecond = $"{_selectedBetweenStartSecond}-{_selectedBetweenEndSecond}";
                UpdateCronExpression();
                break;
        }
        UpdateCronExpression();
    }

    private void SelectedSecondsChanged(IList<int> selected)
    {
        _selectedSeconds = selected.ToList();
        // No picks gives "0", which fires only at second zero. Picking all 60 collapses to "*".
        // Any other picks are joined in the order received, not sorted, so 30 then 5 gives "30,5".
        if (selected.Count == 0)
            _cronSecond = "0";
        else if (selected.Count == _zeroToFiftyNine.Count)
            _cronSecond = "*";
        else
            _cronSecond = string.Join(',', selected);

        UpdateCronExpression();
    }

    private void MinutesSelectionChanged(CronSelectType selection)
    {
        switch (selection)
        {
            case CronSelectType.All:
                _cronMinute = "*";
                break;
            case CronSelectType.Every:
                // Same start/step form as seconds, so start 0 with step 10 gives "0/10".
                _cronMinute = $"{_selectedStartingMinute}/{_selectedEveryMinute}";
                break;
            case CronSelectType.Specific:
                SelectedMinutesChanged(_selectedMinutes);
                break;
            case CronSelectType.Between:
                _cronMinute = $"{_selectedBetweenStartMinute}-{_selectedBetweenEndMinute}";
                UpdateCronExpression();
                break;
        }
        UpdateCronExpression();
    }

    private void SelectedMinutesChanged(IList<int> selected)
    {
        _selectedMinutes = selected.ToList();
        // Same rules as seconds: empty gives "0", all 60 gives "*", otherwise a comma list such as
        // "0,30".
        if (selected.Count == 0)
            _cronMinute = "0";
        else if (selected.Count == _zeroToFiftyNine.Count)
            _cronMinute = "*";
        else
            _cronMinute = string.Join(',', selected);

        UpdateCronExpression();
    }

    private void SelectedHoursChanged(IList<int> selected)
    {
        _selectedHours = selected.ToList();
        // "All" is judged against the 24 entries of _zeroToTwentyThree. Empty gives hour "0".
        if (selected.Count == 0)
            _cronHour = "0";
        else if (selected.Count == _zeroToTwentyThree.Count)
            _cronHour = "*";
        else
            _cronHour = string.Join(',', selected);

        UpdateCronExpression();
    }

    private void HoursSelectionChanged(CronSelectType selection)
    {
        switch (selection)
        {
            case CronSelectType.All:
                _cronHour = "*";
                break;
            case CronSelectType.Every:
                // Start 8 with step 4 gives "8/4", which is hours 8, 12, 16 and 20.
                _cronHour = $"{_selectedStartingHour}/{_selectedEveryHour}";
                break;
            case CronSelectType.Specific:
                SelectedHoursChanged(_selectedHours);
                break;
            case CronSelectType.Between:
                _cronHour = $"{_selectedBetweenStartHour}-{_selectedBetweenEndHour}";
                UpdateCronExpression();
                break;
        }
        UpdateCronExpression();
    }

    private void SelectedMonthsChanged(IList<string> selected)
    {
        _selectedMonths = selected.ToList();
        // No picks falls back to "1" (January), and twelve picks give "*". Otherwise names map to
        // numbers in selection order, so March and May give "3,5".
        if (selected.Count == 0)
            _cronMonth = "1";
        else if (selected.Count == 12)
            _cronMonth = "*";
        else
            _cronMonth = string.Join(',', selected.Select(x => _months.IndexOf(x) + 1));

        UpdateCronExpression();
    }

    private void MonthsSelectionChanged(CronSelectType selection)
    {
        switch (selection)
        {
            case CronSelectType.All:
                _cronMonth = "*";
                break;
            case CronSelectType.Every:
                // Months are written as their numbers, so March every 2 months gives "3/2" and
                // January to June "1-6".
                _cronMonth = $"{_months.IndexOf(_selectedStartingMonth) + 1}/{_selectedEveryMonth}";
                break;
            case CronSelectType.Specific:
                SelectedMonthsChanged(_selectedMonths);
                break;
            case CronSelectType.Between:
                // Both bounds become numbers, so April to September gives "4-9".
                _cronMonth = $"{_months.IndexOf(_selectedBetweenStartMonth) + 1}" + "-" + $"{_months.IndexOf(_selectedBetweenEndMonth) + 1}";
                UpdateCronExpression();
                break;
        }

        UpdateCronExpression();
    }

    private void SelectedYearsChanged(IList<int> selected)
    {
        _selectedYears = selected.ToList();
        // No picks falls back to the first entry of _years, the current year. Picking all 100
        // years gives "*".
        if (selected.Count == 0)
            _cronYear = $"{_years[0]}";
        else if (selected.Count == _years.Count)
            _cronYear = "*";
        else
            _cronYear = string.Join(',', selected);

        UpdateCronExpression();
    }

    private void YearsSelectionChanged(CronSelectType selection)
    {
        switch (selection)
        {
            case CronSelectType.All:
                _cronYear = "*";
                break;
            case CronSelectType.Every:
                // For start year Y with step 2, this gives "Y/2", every second year from Y.
                _cronYear = $"{_selectedStartingYear}/{_selectedEveryYear}";
                break;
            case CronSelectType.Specific:
                SelectedYearsChanged(_selectedYears);
                break;
            case CronSelectType.Between:
                _cronYear = $"{_selectedBetweenStartYear}-{_selectedBetweenEndYear}";
                UpdateCronExpression();
                break;
        }
        UpdateCronExpression();
    }

    private void SelectedDaysChanged(IList<int> selected)
    {
        _selectedDaysOfMonth = selected.ToList();
        // Days are sorted before joining, so picks 15 then 1 give "1,15". Day-of-week is set to
        // "?" so only the day-of-month field constrains the date.
        if (selected.Count == 0)
            _cronDayOfMonth = "1";
        else
            _cronDayOfMonth = string.Join(',', selected.OrderBy(x => x));

        _cronDay = "?";
        UpdateCronExpression();
    }

    private void SelectedDaysOfWeekChanged(IList<DayOfWeek> selected)
    {
        _selectedDaysOfWeek = selected.ToList();
        // An empty pick falls back to "MON". Days are ordered by their cron number, so Friday and
        // Sunday give "SUN,FRI". Day-of-month is then set to "?".
        if (selected.Count == 0)
            _cronDay = "MON";
        else
        {
            var values = selected.Select(x => GetDayOfWeekMetaData(x)).OrderBy(x => x.SortOrder).ToList();
            _cronDay = string.Join(',', values.Select(x => x.ShortName));
        }

        _cronDayOfMonth = "?";
        UpdateCronExpression();
    }

    private void DaysSelectionChanged(CronSelectType selection)
    {
        switch (selection)
        {
            case CronSelectType.All:
                _cronDay = "*";
                _cronDayOfMonth = "?";
                break;
            case CronSelectType.Every:
                // Uses the cron number of the start day, so Monday every 2 days gives "2/2".
                _cronDay = $"{GetDayOfWeekMetaData(_selectedStartingDay).SortOrder}/{_selectedEveryDay}";
                _cronDayOfMonth = "?";
                break;
            case CronSelectType.SpecificDayToStartOnMonth:
                // Drops the two-character suffix from the place, so "1st" every 3 days gives
                // "1/3".
                _cronDayOfMonth = $"{_everyPlace.Substring(0, _everyPlace.Length - 2)}/{_everyDay}";
                _cronDay = "?";
                break;
            case CronSelectType.SpecificDayOFWeek:
                SelectedDaysOfWeekChanged(_selectedDaysOfWeek);
                break;
            case CronSelectType.Specific:
                SelectedDaysChanged(_selectedDaysOfMonth);
                break;
            case CronSelectType.LastDayOfMonth:
                // "L" is the last day of the month, and "LW" below is its last weekday.
                _cronDayOfMonth = "L";
                _cronDay = "?";
                break;
            case CronSelectType.LastWeekDayOfMonth:
                _cronDayOfMonth = "LW";
                _cronDay = "?";
                break;
            case CronSelectType.LastSpecificDayOfMonth:
                _cronDayOfMonth = "?";
                // Friday gives "6L", the last Friday of the month.
                _cronDay = $"{GetDayOfWeekMetaData(_selectedLastDayOfMonth).SortOrder}L";
                break;
            case CronSelectType.DaysBeforeEndOfMonth:
                // Three days gives "L-3".
                _cronDayOfMonth = $"L-{_selectedDaysBeforeEndOfMonth}";
                _cronDay = "?";
                break;
            case CronSelectType.NearestWeekDayToEndOfMonth:
                // "15th" gives "15W", the weekday nearest the 15th.
                _cronDayOfMonth = _selectedPlaceOfMonth.Substring(0, _selectedPlaceOfMonth.Length - 2) + "W";
                _cronDay = "?";
                break;
            case CronSelectType.OccuranceDayOfMonth:
                _cronDayOfMonth = "?";
                // Tuesday with "2nd" gives "3#2", the second Tuesday of the month.
                _cronDay = $"{GetDayOfWeekMetaData(_selectedDayOfWeekForOccurance).SortOrder}#{_selectedPlaceForDayOfWeek.Substring(0, _selectedPlaceForDayOfWeek.Length - 2)}";
                break;
        }
        UpdateCronExpression();
    }

    /// <summary>
    /// Maps .NET days to cron numbering, which runs from Sunday as 1 to Saturday as 7, along with
    /// three-letter names used in day lists. ("", -1) is returned only for a value outside the
    /// seven named days.
    /// </summary>
    private (string ShortName, int SortOrder) GetDayOfWeekMetaData(DayOfWeek dayOfWeek)
    {
        switch (dayOfWeek)
        {
            case DayOfWeek.Monday:
                return ("MON", 2);
            case DayOfWeek.Tuesday:
                return ("TUE", 3);
            case DayOfWeek.Wednesday:
                return ("WED", 4);
            case DayOfWeek.Thursday:
                return ("THU", 5);
            case DayOfWeek.Friday:
                return ("FRI", 6);
            case DayOfWeek.Saturday:
                return ("SAT", 7);
            case DayOfWeek.Sunday:
                return ("SUN", 1);
        }
        return ("", -1);
    }

    private void UpdateCronExpression()
    {
        // The field order is second, minute, hour, day-of-month, month, day-of-week, year. The
        // default field values give "* * * ? * * *". A new DTO is assigned through the property so
        // the setter can raise CronTriggerDTOChanged.
        this.CronTriggerDTO = new CronTriggerDTO()
        {
            CronExpression = $"{_cronSecond} {_cronMinute} {_cronHour} {_cronDayOfMonth} {_cronMonth} {_cronDay} {_cronYear}"
        };
    }

}
