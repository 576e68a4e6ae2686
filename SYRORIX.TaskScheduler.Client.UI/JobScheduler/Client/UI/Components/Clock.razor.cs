/*
 * Turns pointer drags on the dial into hour and minute values and keeps the picker's state.
 * SetCenterProperties loads the script module once and stores the dial's center in client
 * coordinates. While the pointer is down, PointerMove takes the pointer's angle around that
 * center. ProcessHours or ProcessMinutes snaps that angle to 30 or 6 degree steps, stores it in
 * _handAngle and returns the value written to Hour or Minute. Outside a drag, SetHourHand and
 * SetMinuteHand set that same angle from the stored time. Once an hour is chosen, by releasing a
 * drag or by an edit, the dial moves to minute mode.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SYRORIX.JobScheduler.Client.UI.Models;

namespace SYRORIX.JobScheduler.Client.UI.Components;
public partial class Clock
{
    [Inject]private IJSRuntime JSRuntime { get; set; }
    private Task<IJSObjectReference> _module;

    /// <summary>
    /// The import starts on first use and its task is kept, so later calls await the same module
    /// instead of importing again.
    /// </summary>
    private Task<IJSObjectReference> Module => _module ??= JSRuntime.InvokeAsync<IJSObjectReference>("import", ImportPath).AsTask();

    string _guid = Guid.NewGuid().ToString();
    int _size = 250;
    double _centerX;
    double _centerY;
    double _handAngle;

    List<string> _hourLabels = new() { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" };
    List<string> _minuteLabels = new() { "05", "10", "15", "20", "25", "30", "35", "40", "45", "50", "55", "00" };
    List<string> _currentLabels = new();

    bool _currentlySelectingHours = true;
    /// <summary>
    /// Set when an hour changes during a drag, so PointerUp can move the dial to minute mode once
    /// the pointer is released.
    /// </summary>
    bool _hoursIsChanging;
    bool _pointerIsDown = false;

    int _hour = 12;
    int _minute;
    bool _isAM = true;

    public bool CurrentlySelectingHours
    {
        get => _currentlySelectingHours;
        set
        {
            if(_currentlySelectingHours == value) { return; }
            _currentlySelectingHours = value;
            if (value)
            {
                _currentLabels = _hourLabels;
                SetHourHand();
            }
            else
            {
                _currentLabels = _minuteLabels;
                SetMinuteHand();
            }
        }
    }
    [Parameter]
    public int Hour
    {
        get => _hour;
        set
        {
            if(_hour == value) { return; }
            if (value > 12)
            {
                value %= 12;
            }
            else if (value < 1)
            {
                value += 12;
            }
            _hour = value;
            // An hour change outside a drag, from a spin button or the parent, moves straight to
            // minute mode; during a drag the switch waits for PointerUp.
            if (!_pointerIsDown) 
            { 
                CurrentlySelectingHours = false; 
            }
            if(_pointerIsDown && !_hoursIsChanging) { _hoursIsChanging = true; }
            HourChanged.InvokeAsync(value);
        }
    }
    [Parameter]
    public EventCallback<int> HourChanged { get; set; }
    [Parameter]
    public int Minute
    {
        get => _minute;
        set
        {
            if(_minute == value) { return; }
            if (value > 59)
            {
                value %= 60;
            }
            else if (value < 0)
            {
                value += 60;
            }
            _minute = value;
            // During a drag ProcessMinutes has already set the hand, so it is only recomputed here
            // for edits made elsewhere.
            if (!_pointerIsDown)
            {
                SetMinuteHand();
            }
            MinuteChanged.InvokeAsync(value);
        }
    }
    [Parameter]
    public EventCallback<int> MinuteChanged { get; set; }
    [Parameter]
    public bool IsAM
    {
        get => _isAM; 
        set 
        {
            if(_isAM == value) { return; }
            _isAM = value; 
            IsAMChanged.InvokeAsync(value);
        }
    }
    [Parameter]
    public EventCallback<bool> IsAMChanged { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        await SetCenterProperties();
    }

    async Task SetCenterProperties()
    {
        await Task.Delay(100);
        // The script returns width, height, top offset and left offset in that order; a dial 250
        // wide whose left edge sits 100 from the window's left gets a center X of 225.
        var widthAndHeight = await (await Module).InvokeAsync<double[]>("GetWidthAndHeight", _guid);
        var howFarIsFromTopOfWindow = widthAndHeight[2];
        var howFarIsFromLeftSideOfWindow = widthAndHeight[3];
        _centerX = widthAndHeight[0] / 2 + howFarIsFromLeftSideOfWindow;
        _centerY = widthAndHeight[1] / 2 + howFarIsFromTopOfWindow;
    }

    protected override void OnInitialized()
    {
        // The mode flag already starts true, so the setter below returns early and the labels must
        // be assigned here; the hand stays at 0, matching the starting hour 12.
        _currentLabels = _hourLabels;
        CurrentlySelectingHours = true;
    }


    private void PointerDown()
    {
        _pointerIsDown = true;
    }

    private void PointerUp()
    {
        _pointerIsDown = false;
        if(_hoursIsChanging)
        {
            _hoursIsChanging = false;
            CurrentlySelectingHours = false;
        }
    }
    private void PointerMove(PointerEventArgs args)
    {
        if (_pointerIsDown)
        {
            Vector2D pointerPosition = new(args.ClientX, args.ClientY);
            // The vector runs from the pointer to the center; client Y grows downward, so a
            // pointer straight above the center gives a vector along the (0, 1) reference.
            Vector2D handVector = new Vector2D(_centerX, _centerY) - pointerPosition;
            handVector = handVector.Normalize();
            var referenceVector = new Vector2D(0, 1);
            double angle = referenceVector.AngleBetweenVectors(handVector) * (180 / Math.PI);
            if (CurrentlySelectingHours)
            {
                Hour = ProcessHours(angle, args.ClientX < _centerX);
            }
            else
            {
                Minute = ProcessMinutes(angle, args.ClientX < _centerX);
            }
            StateHasChanged();
        }
    }
    private int ProcessHours(double angle, bool isLessThan)
    {

        // Snaps to 30 degree steps and makes the left half negative. On the right, 90 gives step 3
        // and label 3; on the left, 90 becomes -90, (360 - 90) / 30 = 9, label 9.
        angle = (int)Math.Round(angle / 30) * 30;
        if (isLessThan)
        {
            angle *= -1;
        }
        _handAngle = angle;
        if (isLessThan)
        {
            var hour = (int)(360 + _handAngle) / 30;
            if (hour == 0) { hour++; }
            return int.Parse(_currentLabels[hour - 1]);
        }
        else
        {
            // Straight up on the right half gives step 0, which reads the label "12".
            var hour = (int)_handAngle / 30;
            if (hour == 0) { hour = 12; }
            return int.Parse(_currentLabels[hour - 1]);
        }
    }
    private int ProcessMinutes(double angle, bool isLessThan)
    {
        // Same scheme in 6 degree steps: right at 90 gives 15, left at 90 gives (360 - 90) / 6 =
        // 45, and left at 0 gives 60, which % 60 turns into 0.
        angle = (int)Math.Round(angle / 6) * 6;
        if (isLessThan)
        {
            angle *= -1;
        }
        _handAngle = angle;
        if (isLessThan)
        {
            return (int)(360 + _handAngle) / 6 % 60 ;
        }
        else
        {
            return (int)_handAngle / 6 % 60;
        }
    }

    private void SetHourHand()
    {
        // Hour 12 points straight up; any other hour uses its label position, so hour 3, at index
        // 2, gives 90 degrees.
        if (Hour == 12)
        {
            _handAngle = 0;
            return;
        }
        _handAngle = (_hourLabels.IndexOf(Hour.ToString()) + 1) * 30;
    }
    private void SetMinuteHand()
    {
        // Each minute is 6 degrees: 15 gives 90, 45 gives 270.
        _handAngle = Minute * 6;
    }
}
