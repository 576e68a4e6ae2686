/*
 * Two-way bindable AM/PM toggle. Select stores the choice, and the setter raises
 * AmIsSelectedChanged only when the value actually differs, so repeated clicks on the same side
 * notify nobody.
 */
using Microsoft.AspNetCore.Components;

namespace SYRORIX.JobScheduler.Client.UI.Components;

public partial class AmPM
{
    private bool _amIsSelected = true;
    [Parameter]
    public bool AmIsSelected {
        get => _amIsSelected;
        set
        {
            if(_amIsSelected == value) return;
            _amIsSelected = value;
            AmIsSelectedChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public EventCallback<bool> AmIsSelectedChanged { get; set; }

    private void Select(bool isAm)
    {
        AmIsSelected = isAm;
    }
}
