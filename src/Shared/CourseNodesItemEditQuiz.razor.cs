/*
 * Edits a multiple-choice quiz node by rendering a form over state held in an injected quiz edit
 * view model. OnParametersSet hands the content and save parameters to the view model. From then
 * on, every read and write in the render tree goes through QuizEditVM.content.Quiz rather than the
 * parameter itself. UI events only forward to view-model methods: AI generation, submit, toggling
 * multiple answers, and marking, editing, removing or adding options. Validate lets code holding a
 * reference to this component run the view model's submit logic and read its validity flag.
 */
using System.Linq.Expressions;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Shared;

public class CourseNodesItemEditQuiz : ComponentBase
{
    /// <summary>
    /// The render tree does not read this directly; it reaches the form only after SetParameters
    /// passes it to the view model.
    /// </summary>
    [Parameter] public ContentDto content { get; set; }
    /// <summary>
    /// Passed to the view model together with content; this component never invokes it itself.
    /// </summary>
    [Parameter] public EventCallback save { get; set; }

    /// <summary>
    /// The tree reads QuizEditVM.content, which depends on OnParametersSet having run
    /// SetParameters; in the Blazor lifecycle that happens before the first render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "container");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-sm-5");
        builder.OpenComponent<TelerikTextArea>(7);
        builder.AddComponentParameter(8, "Placeholder", "Describe Node Content");
        builder.AddComponentParameter(9, "Value", QuizEditVM.NodeGeneratePrompt);
        builder.AddComponentParameter(10, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => QuizEditVM.NodeGeneratePrompt = value));
        builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<string>>)(() => QuizEditVM.NodeGeneratePrompt));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n            ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col-sm-2");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "class", "btn btn-dark px-3");
        // Generation is delegated to the view model. Because the callback's receiver is this
        // component, it re-renders after the handler completes.
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QuizEditVM.GenerateWithAi()));
        builder.AddContent(19, Localizer["Fill with AI"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n\r\n");

        builder.OpenComponent<EditForm>(21);
        // The form's model is the view model's quiz, so DataAnnotations on the quiz type drive the
        // validator and summary below.
        builder.AddComponentParameter(22, "Model", QuizEditVM.content.Quiz);
        // OnValidSubmit fires only when validation passes; Validate below calls OnSubmit directly
        // without going through the form.
        builder.AddComponentParameter(23, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, QuizEditVM.OnSubmit));
        builder.AddAttribute(24, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(25);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(26, "\r\n    ");
            formBuilder.OpenComponent<ValidationSummary>(27);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(28, "\r\n    ");

            formBuilder.OpenElement(29, "div");
            formBuilder.AddAttribute(30, "class", "mb-3");
            formBuilder.OpenElement(31, "label");
            formBuilder.AddAttribute(32, "class", "form-label");
            formBuilder.AddContent(33, Localizer["Question"].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(34, "\r\n        ");
            formBuilder.OpenComponent<TelerikTextBox>(35);
            formBuilder.AddComponentParameter(36, "class", "form-control");
            formBuilder.AddComponentParameter(37, "Width", "100%");
            formBuilder.AddComponentParameter(38, "Value", QuizEditVM.content.Quiz.Question);
            formBuilder.AddComponentParameter(39, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => QuizEditVM.content.Quiz.Question = value));
            formBuilder.AddComponentParameter(40, "ValueExpression", (Expression<Func<string>>)(() => QuizEditVM.content.Quiz.Question));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(41, "\r\n        ");
            formBuilder.OpenComponent<ValidationMessage<string>>(42);
            // For uses the same expression as the text box's ValueExpression, which ties the
            // message to that field.
            formBuilder.AddComponentParameter(43, "For", (Expression<Func<string>>)(() => QuizEditVM.content.Quiz.Question));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(44, "\r\n    ");

            formBuilder.OpenElement(45, "div");
            formBuilder.AddAttribute(46, "class", "mb-3");
            formBuilder.OpenElement(47, "label");
            formBuilder.AddAttribute(48, "class", "form-label");
            formBuilder.AddContent(49, Localizer["Question Explanation"].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(50, "\r\n        ");
            formBuilder.OpenComponent<TelerikTextArea>(51);
            formBuilder.AddComponentParameter(52, "AutoSize", true);
            formBuilder.AddComponentParameter(53, "Width", "100%");
            formBuilder.AddComponentParameter(54, "Value", QuizEditVM.content.Quiz.QuestionDiscussion);
            formBuilder.AddComponentParameter(55, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => QuizEditVM.content.Quiz.QuestionDiscussion = value));
            formBuilder.AddComponentParameter(56, "ValueExpression", (Expression<Func<string>>)(() => QuizEditVM.content.Quiz.QuestionDiscussion));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(57, "\r\n        ");
            formBuilder.OpenComponent<ValidationMessage<string>>(58);
            formBuilder.AddComponentParameter(59, "For", (Expression<Func<string>>)(() => QuizEditVM.content.Quiz.QuestionDiscussion));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(60, "\r\n\r\n    ");

            formBuilder.OpenElement(61, "div");
            formBuilder.AddAttribute(62, "class", "input-group mb-3");
            formBuilder.OpenElement(63, "div");
            formBuilder.AddAttribute(64, "class", "input-group-text");
            formBuilder.OpenElement(65, "input");
            formBuilder.AddAttribute(66, "id", "multipleChoice");
            formBuilder.AddAttribute(67, "type", "checkbox");
            // Both value and checked follow multipleChoice; Blazor renders a true bool attribute
            // and leaves out a false one.
            formBuilder.AddAttribute(68, "value", QuizEditVM.multipleChoice);
            // ToggleMultipleChoice receives the ChangeEventArgs. When multipleChoice changes, the
            // re-render switches every option's correct-marker between checkbox and radio.
            formBuilder.AddAttribute(69, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, QuizEditVM.ToggleMultipleChoice));
            formBuilder.AddAttribute(70, "checked", QuizEditVM.multipleChoice);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(71, "\r\n            ");
            formBuilder.OpenElement(72, "label");
            formBuilder.AddAttribute(73, "class", "ms-2");
            formBuilder.AddAttribute(74, "for", "multipleChoice");
            formBuilder.AddContent(75, Localizer["Multiple Answers"].Value);
            formBuilder.AddContent(76, ": ");
            formBuilder.CloseElement();
            formBuilder.CloseElement();
            formBuilder.CloseElement();

            // The same sequence numbers repeat on each pass of the loop, so between renders the
            // renderer matches option blocks by their position.
            foreach (var option in QuizEditVM.content.Quiz.Options)
            {
                // Copied once for the label and the option-N ids. Each foreach pass has its own
                // option variable, so every handler below acts on the option of its own pass.
                var optionNum = option.OptionNum;

                formBuilder.OpenElement(77, "div");
                formBuilder.AddAttribute(78, "class", "col-auto flex-grow-1");
                formBuilder.OpenElement(79, "label");
                formBuilder.AddAttribute(80, "class", "form-label");
                formBuilder.AddContent(81, Localizer["Possible Answer"].Value);
                formBuilder.AddContent(82, " ");
                formBuilder.AddContent(83, optionNum);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(84, "\r\n            ");

                formBuilder.OpenElement(85, "div");
                formBuilder.AddAttribute(86, "class", "input-group mb-3");
                formBuilder.OpenElement(87, "div");
                formBuilder.AddAttribute(88, "class", "input-group-text");
                formBuilder.OpenElement(89, "input");
                formBuilder.AddAttribute(90, "class", "form-check-input mt-0");
                // All option inputs share the name correct, so in radio mode the browser lets only
                // one be checked at a time. In checkbox mode several can be checked. In both
                // modes, the checked state shown after each render comes from option.IsCorrect as
                // set through SetAsCorrect.
                formBuilder.AddAttribute(91, "type", QuizEditVM.multipleChoice ? "checkbox" : "radio");
                formBuilder.AddAttribute(92, "name", "correct");
                formBuilder.AddAttribute(93, "value", option.IsCorrect);
                formBuilder.AddAttribute(94, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, _ => QuizEditVM.SetAsCorrect(option)));
                formBuilder.AddAttribute(95, "checked", option.IsCorrect);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(96, "\r\n                ");

                formBuilder.OpenElement(97, "div");
                formBuilder.AddAttribute(98, "class", "form-floating flex-grow-1");
                formBuilder.OpenElement(99, "input");
                // Pairs the input with the floating label below; for example, OptionNum 3 gives
                // the id option-3 on both elements.
                formBuilder.AddAttribute(100, "id", $"option-{optionNum}");
                formBuilder.AddAttribute(101, "type", "text");
                formBuilder.AddAttribute(102, "value", option.OptionText);
                formBuilder.AddAttribute(103, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, change => QuizEditVM.SetOptionText(option, change.Value.ToString())));
                formBuilder.AddAttribute(104, "class", "form-control");
                formBuilder.AddAttribute(105, "placeholder", Localizer["Enter Answer"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(106, "\r\n                    ");
                formBuilder.OpenElement(107, "label");
                formBuilder.AddAttribute(108, "for", $"option-{optionNum}");
                formBuilder.AddContent(109, Localizer["Enter Answer"].Value);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(110, "\r\n                ");

                formBuilder.OpenElement(111, "button");
                formBuilder.AddAttribute(112, "type", "button");
                formBuilder.AddAttribute(113, "class", "btn btn-sm btn-danger");
                formBuilder.AddAttribute(114, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, _ => QuizEditVM.RemoveOption(option)));
                formBuilder.AddMarkupContent(115, "<i class=\"fas fa-trash-alt\"></i>");
                formBuilder.AddContent(116, Localizer["Remove"].Value);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }

            formBuilder.AddMarkupContent(117, "<br>\r\n    ");
            formBuilder.OpenElement(118, "button");
            formBuilder.AddAttribute(119, "type", "button");
            formBuilder.AddAttribute(120, "class", "btn btn-sm btn-dark mb-3");
            formBuilder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QuizEditVM.AddOption));
            // Disabled only when there are more than 20 options. At 20, 20 > 20 is false, so one
            // more can be added; at 21 the button is disabled.
            formBuilder.AddAttribute(122, "disabled", QuizEditVM.content.Quiz.Options.Count > 20);
            formBuilder.AddMarkupContent(123, "<i class=\"fas fa-plus\"></i>");
            formBuilder.AddContent(124, Localizer["Add Answer"].Value);
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(125, "\r\n");

        builder.OpenComponent<TelerikNotification>(126);
        builder.AddComponentParameter(127, "Class", "telerik-notification");
        // Hands the rendered notification instance to the view model. The reference is assigned
        // after the component renders, not while BuildRenderTree runs.
        builder.AddComponentReferenceCapture(128, component => QuizEditVM.NotificationToast = (TelerikNotification)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs the view model's submit logic directly, then reads isValidForm. The call is not
    /// awaited, so the result reflects only what OnSubmit has set by the time it returns control.
    /// </summary>
    public bool Validate()
    {
        QuizEditVM.OnSubmit();
        return QuizEditVM.isValidForm;
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter update, so the view model holds the latest content and save
        // before each following render.
        QuizEditVM.SetParameters(content, save);
        base.OnParametersSet();
    }

    /// <summary>
    /// All quiz state shown and edited here lives in this view model, including multipleChoice and
    /// isValidForm.
    /// </summary>
    [Inject] private IQuizEditViewModel QuizEditVM { get; set; }
    [Inject] private IStringLocalizer<CourseNodesItemEditQuiz> Localizer { get; set; }
}
