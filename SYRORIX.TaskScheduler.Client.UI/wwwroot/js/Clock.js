// The clock dial's size and place in the window, for the drag maths in Clock.razor.cs.

// [width, height, distance from the window's top, distance from the window's left] of the element;
// zeros once the element has left the page (its clock is being removed), so the measure ends quietly.
export function GetWidthAndHeight(id) {
    const element = document.getElementById(id);
    if (!element) return [0, 0, 0, 0];
    const rect = element.getBoundingClientRect();
    return [rect.width, rect.height, rect.top, rect.left];
}
