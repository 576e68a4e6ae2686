// Stand-in for the maker's component library (TorviLix.BlazorFluentUI): choice groups (radio
// inputs), checkbox groups and tabs rendered as plain HTML.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TorviLix.BlazorFluentUI.Components.Common;

namespace TorviLix.BlazorFluentUI.Components.Common
{
    public enum GroupDirection
    {
        Vertical,
        Horizontal,
    }
}

namespace TorviLix.BlazorFluentUI.Components.ChoiceGroup
{
    /// <summary>
    /// Radio inputs, one per Choice inside. Picking one raises SelectedItemChanged and
    /// SelectionChanged. A SelectedItem given by the parent that differs from the last selection,
    /// the first one given included, arrives as a change too and raises SelectedItemChanged. T, the
    /// item type's name as some callers write it, is not read.
    /// </summary>
    public class ChoiceGroup<TItem> : ComponentBase
    {
        [Parameter] public TItem? SelectedItem { get; set; }
        [Parameter] public EventCallback<TItem> SelectedItemChanged { get; set; }
        [Parameter] public EventCallback<TItem> SelectionChanged { get; set; }
        [Parameter] public GroupDirection GroupDirection { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? T { get; set; }

        internal string Name { get; } = "choice" + Guid.NewGuid().ToString("N");
        private bool _hasSelection;
        private TItem? _selection;
        private bool _selectedItemGiven;

        internal bool IsSelected(TItem? item) => _hasSelection && EqualityComparer<TItem>.Default.Equals(item!, _selection!);

        internal async Task Select(TItem? item)
        {
            _hasSelection = true;
            _selection = SelectedItem = item;
            StateHasChanged();
            await SelectedItemChanged.InvokeAsync(item!);
            await SelectionChanged.InvokeAsync(item!);
        }

        public override Task SetParametersAsync(ParameterView parameters)
        {
            _selectedItemGiven = parameters.TryGetValue<TItem>(nameof(SelectedItem), out _);
            return base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            if (_selectedItemGiven && !IsSelected(SelectedItem))
            {
                _hasSelection = true;
                _selection = SelectedItem;
                await SelectedItemChanged.InvokeAsync(SelectedItem!);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-ChoiceGroup");
            b.AddAttribute(2, "style", "display: flex; flex-direction: " + (GroupDirection == GroupDirection.Horizontal ? "row" : "column") + ";");
            b.OpenComponent<CascadingValue<ChoiceGroup<TItem>>>(3);
            b.AddAttribute(4, "Value", this);
            b.AddAttribute(5, "IsFixed", true);
            b.AddAttribute(6, "ChildContent", ChildContent);
            b.CloseComponent();
            b.CloseElement();
        }
    }

    /// <summary>One radio input of the enclosing ChoiceGroup; Value and ItemValue name one value.</summary>
    public class Choice<TItem> : ComponentBase
    {
        [CascadingParameter] public ChoiceGroup<TItem>? Group { get; set; }
        [Parameter] public TItem? Value { get; set; }
        [Parameter] public TItem? ItemValue { get => Value; set => Value = value; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? T { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-ChoiceField");
            b.OpenElement(2, "input");
            b.AddAttribute(3, "type", "radio");
            b.AddAttribute(4, "name", Group?.Name);
            b.AddAttribute(5, "checked", Group?.IsSelected(Value) == true);
            b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Group?.Select(Value) ?? Task.CompletedTask));
            b.CloseElement();
            b.AddContent(7, ChildContent);
            b.CloseElement();
        }
    }
}

namespace TorviLix.BlazorFluentUI.Components
{
    /// <summary>A checkbox per item; each tick raises SelectedItemsChanged with a new list in item order.</summary>
    public class CheckboxGroup<T> : ComponentBase
    {
        [Parameter] public IEnumerable<T>? Items { get; set; }
        [Parameter] public GroupDirection Direction { get; set; }
        [Parameter] public string? Label { get; set; }
        [Parameter] public List<T>? SelectedItems { get; set; }
        [Parameter] public EventCallback<List<T>> SelectedItemsChanged { get; set; }

        private Task Changed(T item, bool isChecked)
        {
            var comparer = EqualityComparer<T>.Default;
            var list = (Items ?? []).Where(x => comparer.Equals(x, item) ? isChecked : SelectedItems?.Contains(x) == true).ToList();
            SelectedItems = list;
            return SelectedItemsChanged.InvokeAsync(list);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "ms-CheckboxGroup");
            if (Label != null)
            {
                b.OpenElement(2, "label");
                b.AddContent(3, Label);
                b.CloseElement();
            }
            b.OpenElement(4, "div");
            b.AddAttribute(5, "style", "display: flex; flex-direction: " + (Direction == GroupDirection.Horizontal ? "row" : "column") + ";");
            foreach (var item in Items ?? [])
            {
                b.OpenElement(6, "label");
                b.OpenElement(7, "input");
                b.AddAttribute(8, "type", "checkbox");
                b.AddAttribute(9, "checked", SelectedItems?.Contains(item) == true);
                b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Changed(item, Convert.ToBoolean(e.Value))));
                b.CloseElement();
                b.AddContent(11, item?.ToString());
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>A row of headers, one per Tab inside; only the active tab's content shows.</summary>
    public class Tabs : ComponentBase
    {
        [Parameter] public string? Width { get; set; }
        [Parameter] public string? Height { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        private readonly List<Tab> _tabs = new();
        internal Tab? Active { get; private set; }

        internal void Add(Tab tab)
        {
            _tabs.Add(tab);
            Active ??= tab;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", ("ms-Tabs " + Class).TrimEnd());
            b.AddAttribute(2, "style", $"width: {Width}; height: {Height};");
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "ms-Tabs-headers");
            foreach (var tab in _tabs)
            {
                b.OpenElement(5, "button");
                b.AddAttribute(6, "type", "button");
                b.AddAttribute(7, "class", tab == Active ? "ms-Tab-header active" : "ms-Tab-header");
                b.AddAttribute(8, "style", tab == Active ? "border-bottom: 2px solid " + tab.Color + ";" : null);
                b.AddAttribute(9, "onclick", EventCallback.Factory.Create(this, () => Active = tab));
                b.AddContent(10, tab.Header);
                b.CloseElement();
            }
            b.CloseElement();
            b.OpenComponent<CascadingValue<Tabs>>(11);
            b.AddAttribute(12, "Value", this);
            b.AddAttribute(13, "IsFixed", true);
            b.AddAttribute(14, "ChildContent", ChildContent);
            b.CloseComponent();
            b.CloseElement();
        }
    }

    /// <summary>One tab of the enclosing Tabs; its content stays in the page while hidden, so it keeps its state.</summary>
    public class Tab : ComponentBase
    {
        [CascadingParameter] public Tabs? Parent { get; set; }
        [Parameter] public string? Header { get; set; }
        [Parameter] public string? Color { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        protected override void OnInitialized() => Parent?.Add(this);

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Parent?.Active == this ? "ms-Tab-panel active" : "ms-Tab-panel");
            b.AddAttribute(2, "style", Parent?.Active == this ? null : "display: none;");
            b.AddContent(3, ChildContent);
            b.CloseElement();
        }
    }
}
