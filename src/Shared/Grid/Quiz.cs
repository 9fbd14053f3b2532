/*
 * Blazor component that renders quiz options as checkboxes or radio buttons and writes the user's
 * choices into the UserSelect flags of the option objects it was given. Every click goes through
 * HandleInput, which updates the flags and then raises DataChanged with the same list, so the
 * parent receives the changed options. Once IsCompleted is set, the inputs are disabled and the
 * options are coloured by correctness.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static BelraNo.Client.Shared.Grid.QuizType;

namespace BelraNo.Client.Shared.Grid
{
    public class Quiz : ComponentBase
    {
        #region Parameters

        [Parameter]
        public List<QuizOptionDto> Data { get; set; }
        [Parameter]
        public QuizType Type { get; set; }
        [Parameter]
        public bool IsCompleted { get; set; }
        [Parameter]
        public EventCallback<List<QuizOptionDto>> DataChanged { get; set; }

        #endregion

        /// <summary>
        /// A random per-instance suffix keeps the radio name unique, so two quizzes on one page do
        /// not share a browser radio group.
        /// </summary>
        private readonly string radioGroup = "quizRadioGroup" + Guid.NewGuid();

        private async Task HandleInput(QuizOptionDto option)
        {
            // For radio, every other option is cleared (compared by reference) before the chosen
            // one is set, so exactly one stays selected. For any other type the clicked option is
            // simply toggled.
            if (Type == Radio)
            {
                foreach (var otherOption in Data)
                {
                    if(otherOption!=option)
                        otherOption.UserSelect = false;
                }
                option.UserSelect = true;
            }
            else
            {
                option.UserSelect = !option.UserSelect;
            }
            await DataChanged.InvokeAsync(Data);
        }

        private string OptionCssClass(QuizOptionDto option)
        {
            // Only options that are completed and either picked or correct get a state: a correct
            // option gets success and a wrong picked one gets danger. For example, a wrong option
            // the user did not pick stays plain.
            var state = IsCompleted && (option.UserSelect || option.IsCorrect)
                ? (option.IsCorrect ? "alert alert-success" : "alert alert-danger")
                : "";
            return "an-option my-2 d-flex " + state;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Any type other than Checkbox is rendered as radio buttons.
            if (Type == Checkbox)
            {
                foreach (var option in Data)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", OptionCssClass(option));
                    builder.OpenElement(2, "label");
                    builder.AddAttribute(3, "class", "lbl-checkbox");
                    builder.OpenElement(4, "input");
                    builder.AddAttribute(5, "class", "btn-checkbox");
                    builder.AddAttribute(6, "type", "checkbox");
                    builder.AddAttribute(7, "checked", option.UserSelect);
                    builder.AddAttribute(8, "disabled", IsCompleted);
                    // The lambda captures this iteration's option, so each input toggles its own
                    // entry.
                    builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => HandleInput(option)));
                    builder.CloseElement();
                    builder.AddContent(10, " ");
                    builder.AddContent(11, option.OptionText);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                foreach (var option in Data)
                {
                    // The radio sequence numbers start at 12 so they never collide with the
                    // checkbox branch's numbers.
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", OptionCssClass(option));
                    builder.OpenElement(14, "label");
                    builder.AddAttribute(15, "class", "lbl-radio");
                    builder.OpenElement(16, "input");
                    builder.AddAttribute(17, "class", "btn-radio");
                    builder.AddAttribute(18, "type", "radio");
                    builder.AddAttribute(19, "checked", option.UserSelect);
                    builder.AddAttribute(20, "name", radioGroup);
                    builder.AddAttribute(21, "disabled", IsCompleted);
                    builder.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, () => HandleInput(option)));
                    builder.CloseElement();
                    builder.AddContent(23, " ");
                    builder.AddContent(24, option.OptionText);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }

    }
}
