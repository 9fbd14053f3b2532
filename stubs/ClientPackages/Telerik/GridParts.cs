// Stand-in for Telerik UI for Blazor: grid columns, command buttons and search box (children registered through a cascading grid).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
    internal interface IGridHost
    {
        void AddColumn(GridColumnBase column);
        void RemoveColumn(GridColumnBase column);
        void Search(string text);
        Task RunCommand(string command, GridRowContext row);
    }

    internal class GridRowContext
    {
        public object Item { get; set; }
        public bool IsNew { get; set; }
        public bool Editing { get; set; }
    }

    public abstract class GridColumnBase : ComponentBase, IDisposable
    {
        [CascadingParameter] private IGridHost Grid { get; set; }
        [Parameter] public string Width { get; set; }

        protected override void OnInitialized() => Grid?.AddColumn(this);
        protected override void BuildRenderTree(RenderTreeBuilder builder) { }
        public void Dispose() => Grid?.RemoveColumn(this);
    }

    public class GridColumn : GridColumnBase
    {
        [Parameter] public string Field { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public bool Editable { get; set; } = true;
        [Parameter] public bool Locked { get; set; }
        [Parameter] public bool Sortable { get; set; } = true;
        [Parameter] public bool Groupable { get; set; } = true;
        [Parameter] public bool Filterable { get; set; } = true;
        [Parameter] public RenderFragment<object> Template { get; set; }
        [Parameter] public RenderFragment<object> EditorTemplate { get; set; }
    }

    public class GridCommandColumn : GridColumnBase
    {
        [Parameter] public RenderFragment<object> ChildContent { get; set; }
    }

    public class GridCommandButton : ComponentBase
    {
        [CascadingParameter] private IGridHost Grid { get; set; }
        [CascadingParameter] private GridRowContext Row { get; set; }
        [Parameter] public string Command { get; set; }
        [Parameter] public EventCallback<GridCommandEventArgs> OnClick { get; set; }
        [Parameter] public bool ShowInEdit { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        /// <summary>
        /// Icon is accepted but never rendered, and only ChildContent appears in the button.
        /// Telerik draws the icon in the button.
        /// </summary>
        [Parameter] public object Icon { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Row != null && Row.Editing != ShowInEdit) return;
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Class ?? "k-button btn btn-sm btn-light");
            builder.AddAttribute(3, "disabled", !Enabled);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            builder.AddEventStopPropagationAttribute(5, "onclick", true);
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        }

        private async Task Click()
        {
            await OnClick.InvokeAsync(new GridCommandEventArgs { Item = Row?.Item, IsNew = Row?.IsNew ?? false });
            if (Command != null && Grid != null) await Grid.RunCommand(Command, Row);
        }
    }

    public class GridSearchBox : ComponentBase
    {
        [CascadingParameter] private IGridHost Grid { get; set; }
        [Parameter] public int DebounceDelay { get; set; } = 300;
        [Parameter] public string Class { get; set; }
        private CancellationTokenSource pending;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "search");
            builder.AddAttribute(2, "placeholder", "Search...");
            builder.AddAttribute(3, "class", "k-grid-search form-control form-control-sm w-auto " + Class);
            builder.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Input));
            builder.CloseElement();
        }

        private async Task Input(ChangeEventArgs e)
        {
            pending?.Cancel();
            var cts = pending = new CancellationTokenSource();
            try { await Task.Delay(DebounceDelay, cts.Token); } catch (TaskCanceledException) { return; }
            Grid?.Search(e.Value?.ToString());
        }
    }
}
