// The clock dial's size and place in the window, for the drag maths in Clock.razor.cs.

// [width, height, distance from the window's top, distance from the window's left] of the element.
export function GetWidthAndHeight(id) {
    const rect = document.getElementById(id).getBoundingClientRect();
    return [rect.width, rect.height, rect.top, rect.left];
}
