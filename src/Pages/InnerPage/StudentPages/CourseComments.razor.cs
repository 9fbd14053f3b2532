/*
 * A Blazor page, built as a hand-written render tree, with a comment form above a paged Telerik
 * list of existing course comments. The form is bound to a private Comment instance. On submit,
 * non-blank text goes to the injected course nodes view model, and the text box is then cleared.
 * The list takes its items from that view model's CourseComments, and an inline style block sizes
 * each item.
 */
using System.Linq.Expressions;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using BelraNo.Client.ViewModels.Interfaces;
using BelraNo.Client.Shared.Layouts;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage.StudentPages;

[Layout(typeof(MainLayout))]
public class CourseComments : ComponentBase
{
    [Inject] private IStringLocalizer<CourseComments> Localizer { get; set; } = null!;
    [Inject] private ICourseNodesViewModel CourseNodesVM { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are literal constants so Blazor's diff can match frames between renders;
    /// replacing them with computed values would break that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddAttribute(1, "Model", commentModel);
        // OnSubmit runs on every submit without validation. Passing this as receiver re-renders
        // the page after SubmitComment finishes, so the cleared text box shows up.
        builder.AddAttribute(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitComment));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(editContext => formBuilder =>
        {
            formBuilder.OpenElement(4, "div");
            formBuilder.AddAttribute(5, "class", "d-flex flex-column");

            formBuilder.OpenComponent<TelerikTextArea>(6);
            formBuilder.AddAttribute(7, "AutoSize", true);
            formBuilder.AddAttribute(8, "Placeholder", Localizer["Feedback"].ToString());
            formBuilder.AddAttribute(9, "class", "w-100 mb-2");
            formBuilder.AddAttribute(10, "Value", commentModel.Text);
            formBuilder.AddAttribute(11, "ValueChanged",
                EventCallback.Factory.Create<string>(this, (string value) => commentModel.Text = value));
            // Value, ValueChanged and ValueExpression together replace @bind-Value; the expression
            // tells the EditForm which model field this input edits.
            Expression<Func<string>> valueExpression = () => commentModel.Text!;
            formBuilder.AddAttribute(12, "ValueExpression", valueExpression);
            formBuilder.CloseComponent();

            formBuilder.AddMarkupContent(13, "\r\n        ");

            formBuilder.OpenElement(14, "div");
            formBuilder.AddAttribute(15, "class", "d-flex");
            formBuilder.OpenElement(16, "button");
            formBuilder.AddAttribute(17, "type", "submit");
            formBuilder.AddAttribute(18, "class", "btn btn-primary");
            formBuilder.AddContent(19, (string)Localizer["Submit"]);
            formBuilder.CloseElement();
            formBuilder.CloseElement();

            formBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(20, "\r\n\r\n");

        builder.OpenComponent<TelerikListView<CourseCommentsDto>>(21);
        // The list's data is read from the view model each time this page renders.
        builder.AddAttribute(22, "Data", CourseNodesVM.CourseComments);
        builder.AddAttribute(23, "Height", "700px");
        builder.AddAttribute(24, "Pageable", true);
        builder.AddAttribute(25, "HeaderTemplate", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenElement(26, "h2");
            headerBuilder.AddContent(27, (string)Localizer["History"]);
            headerBuilder.CloseElement();
        }));
        builder.AddAttribute(28, "Template", (RenderFragment<CourseCommentsDto>)(item => itemBuilder =>
        {
            itemBuilder.OpenElement(29, "div");
            itemBuilder.AddAttribute(30, "class", "listview-item");
            itemBuilder.OpenElement(31, "h5");
            itemBuilder.AddContent(32, item.Comment);
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();
            itemBuilder.AddMarkupContent(33, "\r\n        <br>");
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(34, "\r\n\r\n\r\n\r\n");
        // Emitted on every render; the listview-item rule styles the div each list item template
        // opens.
        builder.AddMarkupContent(35, "<style>\r\n    .listview-item {\r\n        display: inline-block;\r\n        margin: 10px;\r\n        width: 600px;\r\n        border: 1px solid black;\r\n        border-radius: 10px;\r\n        padding: 10px;\r\n    }\r\n</style>");
    }

    private async Task SubmitComment()
    {
        // Blank input is ignored: for text "   ", nothing is sent and the spaces stay in the box.
        if (!string.IsNullOrWhiteSpace(commentModel.Text))
        {
            await CourseNodesVM.AddCourseComment(commentModel.Text);
            // Cleared only after AddCourseComment completes; if that call throws, the typed text
            // stays.
            commentModel.Text = string.Empty;
        }
    }

    /// <summary>
    /// One instance for the page's lifetime, used both as the form's Model and as the text area's
    /// value source.
    /// </summary>
    private Comment commentModel = new();

    public class Comment
    {
        public string? Text { get; set; }
        public DateTime Timestamp { get; set; }
    }

}
