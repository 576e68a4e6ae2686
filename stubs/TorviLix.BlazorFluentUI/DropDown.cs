// Stand-in for the maker's component library (TorviLix.BlazorFluentUI): drop-downs rendered as a
// plain <select> (one item, or many with IsMultiSelect) and as a clickable box that opens a panel.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorviLix.BlazorFluentUI.Components.DropDown
{
    /// <summary>
    /// Shows DisplayInfo in a box; clicking it opens or closes the panel holding Content and raises
    /// OnOpen on opening. The panel stays in the page while closed, hidden, so its elements can be
    /// measured and keep their state.
    /// </summary>
    public class BlankDropDown : ComponentBase
    {
        [Parameter] public EventCallback OnOpen { get; set; }
        [Parameter] public string? Width { get; set; }
        [Parameter] public string? Label { get; set; }
        [Parameter] public RenderFragment? DisplayInfo { get; set; }
        [Parameter] public RenderFragment? Content { get; set; }

        private bool _isOpen;

        private async Task Toggle()
        {
            _isOpen = !_isOpen;
            if (_isOpen)
                await OnOpen.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-Dropdown");
            b.AddAttribute(2, "style", Width != null ? "width: " + Width + ";" : null);
            if (Label != null)
            {
                b.OpenElement(3, "label");
                b.AddContent(4, Label);
                b.CloseElement();
            }
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "ms-Dropdown-title");
            b.AddAttribute(7, "onclick", EventCallback.Factory.Create(this, Toggle));
            b.AddContent(8, DisplayInfo);
            b.CloseElement();
            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "ms-Dropdown-callout");
            b.AddAttribute(11, "style", _isOpen ? null : "display: none;");
            b.AddContent(12, Content);
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>
    /// A select listing each item's text. SelectedItem and SelectedValue name one selection and a
    /// choice raises both their callbacks; with IsMultiSelect a choice raises SelectedItemsChanged
    /// with a new list. SelectedItemChanged and SelectedItemsChanged are delegates, so callers may
    /// pass untyped lambdas and method groups while the item type is inferred; they are raised as
    /// event handlers, so the component that owns them renders again. T, the item type's name as
    /// some callers write it, is not read: the type comes from ItemsSource.
    /// </summary>
    public class DropDown<TItem> : ComponentBase
    {
        [Parameter] public IEnumerable<TItem>? ItemsSource { get; set; }
        [Parameter] public TItem? SelectedItem { get; set; }
        [Parameter] public Action<TItem>? SelectedItemChanged { get; set; }
        [Parameter] public TItem? SelectedValue { get => SelectedItem; set => SelectedItem = value; }
        [Parameter] public EventCallback<TItem> SelectedValueChanged { get; set; }
        [Parameter] public IList<TItem>? SelectedItems { get; set; }
        [Parameter] public Action<IList<TItem>>? SelectedItemsChanged { get; set; }
        [Parameter] public bool IsMultiSelect { get; set; }
        [Parameter] public string? Label { get; set; }
        [Parameter] public string? Width { get; set; }
        [Parameter] public string? T { get; set; }

        private List<TItem> Items => ItemsSource?.ToList() ?? new List<TItem>();

        private static Task Raise<T>(Action<T>? handler, T value) =>
            handler == null ? Task.CompletedTask : EventCallback.Factory.Create(handler.Target ?? handler, handler).InvokeAsync(value);

        private async Task Changed(ChangeEventArgs e)
        {
            var items = Items;
            if (IsMultiSelect)
            {
                // The chosen options' values, an array for a multiple select.
                var picked = e.Value as IEnumerable<object?> ?? new[] { e.Value };
                var list = picked.Select(x => int.TryParse(Convert.ToString(x), out var i) ? i : -1).Where(i => i >= 0 && i < items.Count).Select(i => items[i]).ToList();
                SelectedItems = list;
                await Raise(SelectedItemsChanged, list);
            }
            else if (int.TryParse(Convert.ToString(e.Value), out var index) && index >= 0 && index < items.Count)
            {
                SelectedItem = items[index];
                await Raise(SelectedItemChanged, SelectedItem);
                await SelectedValueChanged.InvokeAsync(SelectedItem);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            var items = Items;
            var comparer = EqualityComparer<TItem>.Default;
            var selected = items.FindIndex(x => comparer.Equals(x, SelectedItem!));
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-Dropdown");
            b.AddAttribute(2, "style", Width != null ? "width: " + Width + ";" : null);
            if (Label != null)
            {
                b.OpenElement(3, "label");
                b.AddContent(4, Label);
                b.CloseElement();
            }
            b.OpenElement(5, "select");
            b.AddAttribute(6, "multiple", IsMultiSelect);
            if (!IsMultiSelect)
                b.AddAttribute(7, "value", selected.ToString());
            b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Changed));
            if (!IsMultiSelect && selected < 0)
            {
                // Nothing chosen yet: a blank entry, so that picking the first item is a change.
                b.OpenElement(9, "option");
                b.AddAttribute(10, "value", "-1");
                b.CloseElement();
            }
            for (var i = 0; i < items.Count; i++)
            {
                b.OpenElement(11, "option");
                b.AddAttribute(12, "value", i.ToString());
                if (IsMultiSelect)
                    b.AddAttribute(13, "selected", SelectedItems?.Contains(items[i]) == true);
                b.AddContent(14, items[i]?.ToString());
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
    }
}
