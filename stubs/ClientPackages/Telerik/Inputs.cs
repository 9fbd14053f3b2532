// Stand-in for Telerik UI for Blazor: value inputs (TextBox, TextArea, NumericTextBox, CheckBox, TimePicker, Slider).
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    /// <summary>Value / ValueChanged / ValueExpression; the own Value is updated on input so @ref readers see it.</summary>
    public abstract class TelerikInputBase<TValue> : ComponentBase
    {
        [CascadingParameter] private EditContext EditContext { get; set; }
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;

        protected string Style => Width == null ? null : "width:" + Width;

        protected async Task Change(TValue value)
        {
            Value = value;
            await ValueChanged.InvokeAsync(value);
            if (EditContext != null && ValueExpression != null) EditContext.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
        }

        protected void Input(RenderTreeBuilder b, string element, string type, string cssClass, string value, string eventName, Func<string, TValue> parse, string placeholder = null)
        {
            b.OpenElement(0, element);
            b.AddAttribute(1, "id", Id);
            b.AddAttribute(2, "type", type);
            b.AddAttribute(3, "class", cssClass + " " + Class);
            b.AddAttribute(4, "style", Style);
            b.AddAttribute(5, "placeholder", placeholder);
            b.AddAttribute(6, "disabled", !Enabled);
            b.AddAttribute(7, "value", value);
            b.AddAttribute(8, eventName, EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
            {
                TValue parsed;
                try { parsed = parse(e.Value?.ToString()); } catch (Exception) { return; }
                await Change(parsed);
            }));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        }
    }

    public class TelerikTextBox : TelerikInputBase<string>
    {
        [Parameter] public string Placeholder { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder b) => Input(b, "input", "text", "k-textbox form-control", Value, "oninput", s => s, Placeholder);
    }

    public class TelerikTextArea : TelerikInputBase<string>
    {
        [Parameter] public string Placeholder { get; set; }
        /// <summary>
        /// AutoSize is never read, so the box keeps its size. In Telerik it makes the textarea grow
        /// with its content.
        /// </summary>
        [Parameter] public bool AutoSize { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder b) => Input(b, "textarea", null, "k-textarea form-control", Value, "oninput", s => s, Placeholder);
    }

    public class TelerikNumericTextBox<T> : TelerikInputBase<T>
    {
        protected override void BuildRenderTree(RenderTreeBuilder b) =>
            Input(b, "input", "number", "k-numerictextbox form-control", Convert.ToString(Value, CultureInfo.InvariantCulture), "onchange", s => (T)Reflect.Convert(s, typeof(T)));
    }

    public class TelerikCheckBox<TValue> : TelerikInputBase<TValue>
    {
        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "id", Id);
            b.AddAttribute(2, "type", "checkbox");
            b.AddAttribute(3, "class", "k-checkbox form-check-input " + Class);
            b.AddAttribute(4, "disabled", !Enabled);
            b.AddAttribute(5, "checked", Value is true);
            b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Change((TValue)(object)(e.Value is true))));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
        }
    }

    /// <summary>Time of day of a DateTime value, edited as HH:mm.</summary>
    public class TelerikTimePicker<T> : TelerikInputBase<T>
    {
        /// <summary>
        /// Format and Min are not used: this stub always shows HH:mm and accepts any time. Telerik
        /// displays the value by Format and limits the choice to Min.
        /// </summary>
        [Parameter] public string Format { get; set; }
        [Parameter] public T Min { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            var value = Value is DateTime d ? d : default;
            Input(b, "input", "time", "k-timepicker form-control", value.ToString("HH:mm", CultureInfo.InvariantCulture), "onchange",
                // The browser reports a time input's value with seconds (HH:mm:ss), so both forms are read.
                s => (T)(object)value.Date.Add(TimeSpan.Parse(s ?? "", CultureInfo.InvariantCulture)));
        }
    }

    public class TelerikSlider<TValue> : TelerikInputBase<TValue>
    {
        [Parameter] public TValue Min { get; set; }
        [Parameter] public TValue Max { get; set; }
        [Parameter] public TValue SmallStep { get; set; }
        /// <summary>
        /// LargeStep is ignored in this stub. Telerik uses it for the slider's tick marks.
        /// </summary>
        [Parameter] public TValue LargeStep { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "k-slider d-flex align-items-center gap-2");
            b.OpenElement(2, "input");
            b.AddAttribute(3, "type", "range");
            b.AddAttribute(4, "class", "form-range " + Class);
            b.AddAttribute(5, "min", Convert.ToString(Min, CultureInfo.InvariantCulture));
            b.AddAttribute(6, "max", Convert.ToString(Max, CultureInfo.InvariantCulture));
            b.AddAttribute(7, "step", Convert.ToString(SmallStep, CultureInfo.InvariantCulture));
            b.AddAttribute(8, "value", Convert.ToString(Value, CultureInfo.InvariantCulture));
            b.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Change((TValue)Reflect.Convert(e.Value?.ToString(), typeof(TValue)))));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.AddContent(10, Value);
            b.CloseElement();
        }
    }
}
