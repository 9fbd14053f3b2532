// Stand-in for Telerik UI for Blazor: small components (root, window action, button, avatar, progress bar, tooltip, tab strip tab, drop-down button item, editor custom tool).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Telerik.Blazor.Components
{
    public class TelerikRootComponent : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    public class WindowAction : ComponentBase
    {
        [CascadingParameter] private TelerikWindow Window { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Name == "Close" ? "btn-close" : "btn btn-sm btn-light py-0");
            builder.AddAttribute(3, "title", Name);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            if (Name != "Close") builder.AddContent(5, Name == "Minimize" ? "–" : Name == "Maximize" ? "□" : Name);
            builder.CloseElement();
        }

        // A handler given for a built-in action replaces its built-in behaviour.
        private async Task Click(MouseEventArgs e)
        {
            if (OnClick.HasDelegate) await OnClick.InvokeAsync(e);
            else if (Window != null) await Window.Action(Name);
        }
    }

    public class TelerikButton : ComponentBase
    {
        [Parameter] public string Class { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public string ThemeColor { get; set; }
        [Parameter] public ButtonType ButtonType { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", ButtonType == ButtonType.Submit ? "submit" : ButtonType == ButtonType.Reset ? "reset" : "button");
            builder.AddAttribute(2, "class", "k-button " + (ThemeColor == null ? "" : "btn btn-" + ThemeColor + " ") + Class);
            builder.AddAttribute(3, "title", Title);
            builder.AddAttribute(4, "disabled", !Enabled);
            builder.AddAttribute(5, "onclick", OnClick);
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        }
    }

    public class TelerikAvatar : ComponentBase
    {
        [Parameter] public AvatarType Type { get; set; }
        [Parameter] public string Size { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "k-avatar d-inline-block overflow-hidden rounded-circle");
            builder.AddAttribute(2, "style", Size == "sm" ? "width:1.5rem;height:1.5rem" : Size == "lg" ? "width:3rem;height:3rem" : "width:2rem;height:2rem");
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }
    }

    public class TelerikProgressBar : ComponentBase
    {
        [Parameter] public double Value { get; set; }
        [Parameter] public double Max { get; set; } = 100;
        [Parameter] public string Class { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var percent = Max <= 0 ? 0 : Math.Clamp(Value / Max * 100, 0, 100);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-progressbar progress " + Class);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "progress-bar");
            builder.AddAttribute(4, "style", "width:" + Reflect.Css(percent) + "%");
            builder.CloseElement();
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>Label of the progress bar; only hiding it is used, so it renders nothing.</summary>
    public class ProgressBarLabel : ComponentBase
    {
        [Parameter] public bool Visible { get; set; } = true;
    }

    /// <summary>Shows Template next to the first hovered element matching TargetSelector (native title tooltips need nothing).</summary>
    public class TelerikTooltip : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Parameter] public string TargetSelector { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public TooltipShowEvent ShowOn { get; set; }
        [Parameter] public TooltipPosition Position { get; set; }
        [Parameter] public RenderFragment Template { get; set; }
        private ElementReference element;
        private IJSObjectReference module;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Template == null) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-tooltip bg-dark text-white rounded p-2 small shadow " + Class);
            builder.AddAttribute(2, "style", "display:none;position:fixed;z-index:3000;max-width:320px");
            builder.AddElementReferenceCapture(3, r => element = r);
            builder.AddContent(4, Template);
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender || Template == null) return;
            module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/ClientPackages/telerik.js");
            await module.InvokeVoidAsync("tooltip", element, TargetSelector);
        }

        public async ValueTask DisposeAsync()
        {
            try { if (module != null) await module.DisposeAsync(); } catch (JSDisconnectedException) { }
        }
    }

    public class TabStripTab : ComponentBase, IDisposable
    {
        [CascadingParameter] private TelerikTabStrip TabStrip { get; set; }
        [Parameter] public RenderFragment HeaderTemplate { get; set; }
        [Parameter] public RenderFragment Content { get; set; }

        protected override void OnInitialized() => TabStrip?.Add(this);
        public void Dispose() => TabStrip?.Remove(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (TabStrip?.IsActive(this) != true) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-tabstrip-content");
            builder.AddContent(2, Content);
            builder.CloseElement();
        }
    }

    public class DropDownButtonItem : ComponentBase
    {
        [CascadingParameter] private TelerikDropDownButton Button { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "dropdown-item");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }

        private async Task Click(MouseEventArgs e)
        {
            await OnClick.InvokeAsync(e);
            Button?.Close();
        }
    }
}

namespace Telerik.Blazor.Components.Editor
{
    /// <summary>A custom editor tool; rendered in place inside the editor toolbar.</summary>
    public class EditorCustomTool : ComponentBase
    {
        [Parameter] public string Name { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }
}
