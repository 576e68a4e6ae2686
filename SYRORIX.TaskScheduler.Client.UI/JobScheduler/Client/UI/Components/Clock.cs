/*
 * Renders a dropdown time picker. The closed face shows the hour, a two-digit minute and AM or PM.
 * The open content holds hour and minute spin buttons, an AM/PM switch and a round dial. The dial
 * draws _currentLabels as a ring and turns one hand by _handAngle. Pointer presses, moves and
 * releases on the dial go to PointerDown, PointerMove and PointerUp, which turn the pointer
 * position into a new Hour or Minute. Clicking the hour or minute box picks which labels the dial
 * shows, and every edit goes through the Hour, Minute and IsAM setters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SYRORIX.JobScheduler.Client.UI.Models;

namespace SYRORIX.JobScheduler.Client.UI.Components;
public partial class Clock : ComponentBase
{
    [Parameter]
    public string Label { get; set; }
    private const string ImportPath = "./_content/SYRORIX.TaskScheduler.Client.UI/js/Clock.js";
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TorviLix.BlazorFluentUI.Components.DropDown.BlankDropDown>(0);
        // Opening the dropdown reruns OnParametersSetAsync, which measures the dial through the
        // script module, so the center that PointerMove measures angles from is taken when the
        // dial is shown.
        __builder.AddAttribute(1, "OnOpen", EventCallback.Factory.Create(this, OnParametersSetAsync));
        __builder.AddAttribute(2, "Width", $"{_size}px");
        __builder.AddAttribute(3, "Label", Label);
        __builder.AddAttribute(4, "DisplayInfo"
        , (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "displayText");
            __builder2.AddAttribute(7, "b-xarhf5aja8");
            // With Hour 9, Minute 5 and IsAM false the face reads 9 : 05 PM; Hour is shown without
            // padding.
            __builder2.AddContent(8, Hour);
            __builder2.AddContent(9, " : ");
            __builder2.AddContent(10, Minute.ToString("00"));
            __builder2.AddContent(11, " ");
            __builder2.AddContent(12, IsAM ? "AM" : "PM");
            __builder2.CloseElement();
        }
        )
        );
        __builder.AddAttribute(13, "Content"
        , (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(14, "div");
            __builder2.AddAttribute(15, "style", "width: " + _size.ToString() + "px;");
            __builder2.AddAttribute(16, "b-xarhf5aja8");
            __builder2.OpenElement(17, "div");
            __builder2.AddAttribute(18, "class", "timeContainer");
            __builder2.AddAttribute(19, "b-xarhf5aja8");
            __builder2.OpenElement(20, "div");
            // Clicking the hour box puts the dial in hour mode, which swaps in the hour labels and
            // turns the hand to the current hour; clicking it while already in hour mode changes
            // nothing.
            __builder2.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                CurrentlySelectingHours = true;
            }));
            __builder2.AddAttribute(22, "class", "centerDisplay");
            __builder2.AddAttribute(23, "b-xarhf5aja8");
            __builder2.OpenComponent<TorviLix.BlazorFluentUI.Components.SpinButton.SpinButton>(24);
            __builder2.AddAttribute(25, "TextFieldWidth", "40px");
            __builder2.AddAttribute(26, "WholeValue", Hour);
            // Spin edits pass through the Hour setter, which wraps them: stepping up from 12 gives
            // 13, stored as 1, and stepping down from 1 gives 0, stored as 12. Outside a drag, an
            // hour change also moves the dial to minute mode.
            __builder2.AddAttribute(27, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Hour = value));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(28, "\r\n                ");
            __builder2.AddMarkupContent(29, "<span class=\"colon\" b-xarhf5aja8>:</span>\r\n                ");
            __builder2.OpenElement(30, "div");
            __builder2.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Clicking the minute box swaps in the minute labels and turns the hand to the
                // current minute.
                CurrentlySelectingHours = false;
            }));
            __builder2.AddAttribute(32, "class", "centerDisplay");
            __builder2.AddAttribute(33, "b-xarhf5aja8");
            __builder2.OpenComponent<TorviLix.BlazorFluentUI.Components.SpinButton.SpinButton>(34);
            __builder2.AddAttribute(35, "TextFieldWidth", "40px");
            __builder2.AddAttribute(36, "WholeValue", Minute);
            // The Minute setter wraps spin edits, so 60 becomes 0 and -1 becomes 59, and turns the
            // hand to match.
            __builder2.AddAttribute(37, "WholeValueChanged", EventCallback.Factory.Create<int>(this, value => Minute = value));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(38, " \r\n                ");
            __builder2.OpenComponent<AmPM>(39);
            __builder2.AddAttribute(40, "AmIsSelected", IsAM);
            __builder2.AddAttribute(41, "AmIsSelectedChanged", EventCallback.Factory.Create<bool>(this, value => IsAM = value));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(42, "\r\n            ");
            __builder2.OpenElement(43, "div");
            __builder2.AddAttribute(44, "class", "clockContainer");
            // PointerDown and PointerUp only set and clear the drag flag; PointerMove does nothing
            // unless that flag is set.
            __builder2.AddAttribute(45, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, PointerDown));
            __builder2.AddAttribute(46, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, PointerUp));
            __builder2.AddAttribute(47, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, PointerMove));
            // The per-instance id lets the script module find this dial and return its size and
            // position, so each clock on a page is measured by its own element.
            __builder2.AddAttribute(48, "id", _guid);
            __builder2.AddAttribute(49, "style", "width: " + _size.ToString() + "px; height: " + _size.ToString() + "px;");
            __builder2.AddAttribute(50, "b-xarhf5aja8");
            __builder2.OpenElement(51, "ul");
            __builder2.AddAttribute(52, "class", "hours");
            __builder2.AddAttribute(53, "b-xarhf5aja8");
            {
                // Labels render in list order, 1 through 12 in hour mode or 05 through 00 in
                // minute mode; each item is half of _size tall, 125 pixels at the 250 pixel size.
                foreach (string label in _currentLabels)
                {
                    __builder2.OpenElement(54, "li");
                    __builder2.AddAttribute(55, "style", "height: " + (_size / 2).ToString() + "px;");
                    __builder2.AddAttribute(56, "b-xarhf5aja8");
                    __builder2.OpenElement(57, "span");
                    __builder2.AddAttribute(58, "b-xarhf5aja8");
                    __builder2.AddContent(59, label);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }
            __builder2.CloseElement();
            __builder2.AddMarkupContent(60, "\r\n\r\n                ");
            __builder2.OpenElement(61, "div");
            __builder2.AddAttribute(62, "class", "hr-wrapper");
            __builder2.AddAttribute(63, "style", "width: " + _size.ToString() + "px; height: " + _size.ToString() + "px;");
            __builder2.AddAttribute(64, "b-xarhf5aja8");
            __builder2.OpenElement(65, "div");
            __builder2.AddAttribute(66, "class", "hand hr");
            // The hand turns clockwise by _handAngle degrees; hour 3 and minute 15 both give 90.
            __builder2.AddAttribute(67, "style", "transform: rotate(" + _handAngle.ToString() + "deg);");
            __builder2.AddAttribute(68, "b-xarhf5aja8");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(69, "\r\n\r\n\r\n<style b-xarhf5aja8></style>");
    }
}
