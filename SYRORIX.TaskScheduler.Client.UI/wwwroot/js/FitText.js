// Reports an element's size to its FitText component through SetElementBounds(width, height).

function report(element, dotNetRef) {
    const rect = element.getBoundingClientRect();
    dotNetRef.invokeMethodAsync("SetElementBounds", rect.width, rect.height);
}

// Reports the element's size again each time it changes.
export function Register(id, dotNetRef) {
    const element = document.getElementById(id);
    new ResizeObserver(() => report(element, dotNetRef)).observe(element);
}

// Reports the element's size now.
export function GetBounds(id, dotNetRef) {
    report(document.getElementById(id), dotNetRef);
}
