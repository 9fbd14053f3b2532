/*
 * Edits a free-text question node and can fill it in from an AI prompt. The render tree has two
 * parts: a prompt text area with a button, and an EditForm whose three text areas write straight
 * into the content parameter's TextQuestion. The button runs GenerateWithAi, which sends the
 * prompt to ICourseApi, parses the JSON reply and overwrites the same three TextQuestion fields.
 * The next render then shows the generated text in the form.
 */
using System.Linq.Expressions;
using APIServices.Interfaces;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Shared;

public class CourseNodesItemEditQuestion : ComponentBase
{
    /// <summary>
    /// Edited in place: the form writes into this object's TextQuestion, so the parent sees changes
    /// without a callback. Both content and its TextQuestion must be non-null before the first
    /// render, because the form reads content.TextQuestion fields directly.
    /// </summary>
    [Parameter] public ContentDto content { get; set; }
    /// <summary>
    /// Starts as null and changes only through the prompt text area's ValueChanged handler;
    /// GenerateWithAi reads it as the prompt.
    /// </summary>
    private string NodeGeneratePrompt { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders; keep
    /// them constant when editing the tree.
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
        builder.AddComponentParameter(9, "Value", NodeGeneratePrompt);
        // Two-way binding: the callback stores the typed text, and because it is created with this
        // as receiver, the component re-renders after each change.
        builder.AddComponentParameter(10, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => NodeGeneratePrompt = value));
        builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<string>>)(() => NodeGeneratePrompt));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n            ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col-sm-2");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "class", "btn btn-dark px-3");
        // The handler's receiver is this component, so once GenerateWithAi completes the component
        // re-renders and the form shows the filled fields.
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GenerateWithAi()));
        builder.AddContent(19, Localizer["Fill with AI"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n\r\n");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "form-group mb-3");
        builder.OpenComponent<EditForm>(23);
        builder.AddComponentParameter(24, "Model", content);
        // The submit handler does nothing; edits are already applied to content as they are typed.
        builder.AddComponentParameter(25, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, () => { }));
        builder.AddAttribute(26, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenElement(27, "label");
            formBuilder.AddAttribute(28, "class", "form-label");
            formBuilder.AddContent(29, Localizer["Text above question (optional)"].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(30, "\r\n        ");
            formBuilder.OpenComponent<TelerikTextArea>(31);
            formBuilder.AddComponentParameter(32, "AutoSize", true);
            formBuilder.AddComponentParameter(33, "Width", "100%");
            formBuilder.AddComponentParameter(34, "Value", content.TextQuestion.Text);
            formBuilder.AddComponentParameter(35, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => content.TextQuestion.Text = value));
            // Each text area gets Value, ValueChanged and ValueExpression; the expression
            // identifies the bound field within the form's EditContext.
            formBuilder.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => content.TextQuestion.Text));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(37, "\r\n        ");

            formBuilder.OpenElement(38, "label");
            formBuilder.AddAttribute(39, "class", "form-label");
            formBuilder.AddContent(40, Localizer["Please type the question:"].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(41, "\r\n        ");
            formBuilder.OpenComponent<TelerikTextArea>(42);
            formBuilder.AddComponentParameter(43, "AutoSize", true);
            formBuilder.AddComponentParameter(44, "Width", "100%");
            formBuilder.AddComponentParameter(45, "Value", content.TextQuestion.Question);
            formBuilder.AddComponentParameter(46, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => content.TextQuestion.Question = value));
            formBuilder.AddComponentParameter(47, "ValueExpression", (Expression<Func<string>>)(() => content.TextQuestion.Question));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(48, "\r\n        ");

            formBuilder.OpenElement(49, "label");
            formBuilder.AddAttribute(50, "class", "form-label");
            formBuilder.AddContent(51, Localizer["Please type an explanation to the question: (optional)"].Value);
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(52, "\r\n        ");
            formBuilder.OpenComponent<TelerikTextArea>(53);
            formBuilder.AddComponentParameter(54, "AutoSize", true);
            formBuilder.AddComponentParameter(55, "Width", "100%");
            formBuilder.AddComponentParameter(56, "Value", content.TextQuestion.Explanation);
            formBuilder.AddComponentParameter(57, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => content.TextQuestion.Explanation = value));
            formBuilder.AddComponentParameter(58, "ValueExpression", (Expression<Func<string>>)(() => content.TextQuestion.Explanation));
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    public async Task GenerateWithAi()
    {
        // Sends the current prompt with ContentType.Question; the reply is read as a JSON string.
        var result = await ICourseApi.GenerateNodeContent(NodeGeneratePrompt, ContentType.Question);
        // Json.NET matches property names case-insensitively by default, so a reply with
        // textAboveQuestion, question and explanation keys fills all three properties; any missing
        // key leaves its property null.
        var question = JsonConvert.DeserializeObject<Question>(result);

        // Generated values replace whatever was in the form: TextAboveQuestion goes to Text,
        // question to Question and Explanation to Explanation.
        content.TextQuestion.Text = question.TextAboveQuestion;
        content.TextQuestion.Question = question.question;
        content.TextQuestion.Explanation = question.Explanation;
    }

    [Inject] private ICourseApi ICourseApi { get; set; }
    [Inject] private IStringLocalizer<CourseNodesItemEditQuestion> Localizer { get; set; }

    /// <summary>
    /// Shape of the AI reply, used only for deserialization inside GenerateWithAi.
    /// </summary>
    private class Question
    {
        public string TextAboveQuestion { get; set; }
        public string question { get; set; }
        public string Explanation { get; set; }
    }
}
