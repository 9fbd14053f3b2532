// Stand-in for Telerik UI for Blazor: TelerikCircularGauge and its child components (a CSS ring plus the center label).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    public class TelerikCircularGauge : ComponentBase
    {
        [Parameter] public string Width { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public string Class { get; set; }
        /// <summary>
        /// Transitions is accepted but never read, so the ring changes without animation. Telerik
        /// animates the pointer when it is true.
        /// </summary>
        [Parameter] public bool? Transitions { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        internal readonly GaugeCenterLabelTemplateContext Context = new();
        internal double Min, Max = 100;

        internal void Changed() => StateHasChanged();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var pointer = Context.Pointers.FirstOrDefault();
            var percent = Max > Min && pointer?.Value != null ? Math.Clamp((pointer.Value.Value - Min) / (Max - Min) * 100, 0, 100) : 0;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "k-gauge d-inline-flex align-items-center justify-content-center rounded-circle " + Class);
            builder.AddAttribute(2, "style", $"width:{Width};height:{Height};background:conic-gradient({pointer?.Color ?? "#0d6efd"} {Reflect.Css(percent)}%, #e9ecef 0)");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex align-items-center justify-content-center rounded-circle bg-white");
            builder.AddAttribute(5, "style", "width:80%;height:80%");
            builder.OpenComponent<CascadingValue<TelerikCircularGauge>>(6);
            builder.AddComponentParameter(7, "Value", this);
            builder.AddComponentParameter(8, "IsFixed", true);
            builder.AddComponentParameter(9, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    public abstract class GaugePart : ComponentBase
    {
        [CascadingParameter] internal TelerikCircularGauge Gauge { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    public class CircularGaugeScales : GaugePart { }
    public class CircularGaugePointers : GaugePart { }

    public class CircularGaugeScale : GaugePart
    {
        [Parameter] public double? Min { get; set; }
        [Parameter] public double? Max { get; set; }
        /// <summary>
        /// StartAngle and Reverse are accepted but never read, so the ring always fills clockwise
        /// from the top. Telerik's scale uses them to place and turn the arc.
        /// </summary>
        [Parameter] public double? StartAngle { get; set; }
        [Parameter] public bool? Reverse { get; set; }

        protected override void OnParametersSet()
        {
            if (Gauge == null || (Gauge.Min == (Min ?? 0) && Gauge.Max == (Max ?? 100))) return;
            (Gauge.Min, Gauge.Max) = (Min ?? 0, Max ?? 100);
            Gauge.Changed();
        }
    }

    public class CircularGaugePointer : GaugePart
    {
        [Parameter] public double? Value { get; set; }
        [Parameter] public string Color { get; set; }
        /// <summary>
        /// Size is ignored in this stub. Telerik uses it to size the pointer.
        /// </summary>
        [Parameter] public double? Size { get; set; }
        private readonly GaugePointer pointer = new();

        protected override void OnInitialized() => Gauge?.Context.Pointers.Add(pointer);

        protected override void OnParametersSet()
        {
            if (Gauge == null || (pointer.Value == Value && pointer.Color == Color)) return;
            (pointer.Value, pointer.Color) = (Value, Color);
            Gauge.Changed();
        }
    }

    /// <summary>Renders its template once a pointer has registered, so Pointers[0] exists.</summary>
    public class CircularGaugeCenterLabel : GaugePart
    {
        [Parameter] public RenderFragment<GaugeCenterLabelTemplateContext> Template { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Template != null && Gauge?.Context.Pointers.Count > 0) builder.AddContent(0, Template(Gauge.Context));
        }
    }
}
