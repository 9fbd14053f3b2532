/*
 * Shows graded question answers in a paged, sortable, resizable and reorderable Telerik grid,
 * where each cell is a link to the grader review route for that answer, built from the answer id
 * plus the courseId and groupId parameters. Only the Grade and Feedback columns stay editable.
 * When the grid reports an update, UpdateHandler first passes the event to the parent's OnUpdate
 * callback and then copies the edited values into the matching item of Data.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BelraNo.Client.Shared.Layouts;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage;

[Layout(typeof(MainLayout))]
public class QuestionAnswer : ComponentBase
{
    [Parameter] public string groupId { get; set; }
    [Parameter] public string courseId { get; set; }

    [Parameter]
    public List<QuestionAnswerStringsDto> Data{ get; set; }

    [Parameter] public EventCallback<GridCommandEventArgs> OnUpdate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikGrid<QuestionAnswerStringsDto>>(0);
        builder.AddAttribute(1, "Data", Data);
        builder.AddAttribute(2, "Pageable", true);
        builder.AddAttribute(3, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, UpdateHandler));
        builder.AddAttribute(4, "PageSize", 50);
        builder.AddAttribute(5, "Sortable", true);
        builder.AddAttribute(6, "Resizable", true);
        builder.AddAttribute(7, "Reorderable", true);
        builder.AddAttribute(8, "GridColumns", (RenderFragment)(columns =>
        {
            AddLinkColumn(columns, 9, "UserName", "User Name", false, "15%", answer => answer.UserName);
            AddLinkColumn(columns, 10, "QuestionTitle", "Question Title", false, null, answer => answer.QuestionTitle);
            AddLinkColumn(columns, 11, "Answer", "Answer", false, null, answer => answer.Answer);
            AddLinkColumn(columns, 12, "Grade", "Grade", true, null, answer => answer.Grade);
            AddLinkColumn(columns, 13, "Feedback", "Feedback", true, null, answer => answer.Feedback);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps each column in its own region so the inner sequence numbers 0 to 5 can repeat for
    /// every column. Attributes 2 and 4 are skipped when not needed, so the remaining attributes
    /// keep fixed sequences. The content delegate picks the property shown as link text, while
    /// Field still drives sorting and editing.
    /// </summary>
    private void AddLinkColumn(RenderTreeBuilder builder, int sequence, string field, string title, bool editable, string width, Func<QuestionAnswerStringsDto, object> content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<GridColumn>(0);
        builder.AddAttribute(1, "Field", field);
        if (!editable)
        {
            builder.AddAttribute(2, "Editable", false);
        }
        builder.AddAttribute(3, "Title", title);
        if (width != null)
        {
            builder.AddAttribute(4, "Width", width);
        }
        builder.AddAttribute(5, "Template", (RenderFragment<object>)(context => link =>
        {
            var answer = context as QuestionAnswerStringsDto;
            link.OpenElement(0, "a");
            // For an answer with id 7, courseId c1 and groupId g2, this gives
            // /graderreview/7/c1/g2/true.
            link.AddAttribute(1, "href", "/graderreview/" + answer.QuestionAnswersId + "/" + courseId + "/" + groupId + "/true");
            link.AddContent(2, content(answer));
            link.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private async Task UpdateHandler(GridCommandEventArgs args)
    {
        await OnUpdate.InvokeAsync(args);
        var editedAnswer = (QuestionAnswerStringsDto)args.Item;
        // First throws if the edited id is not found in Data.
        var answer = Data.Where(qa => qa.QuestionAnswersId == editedAnswer.QuestionAnswersId).First();
        answer.Feedback = editedAnswer.Feedback;
        // A grade outside 0 to 100, such as 150, leaves the old grade in place while the feedback
        // is still copied.
        if (editedAnswer.Grade >= 0 && editedAnswer.Grade <= 100)
        {
            answer.Grade = editedAnswer.Grade;
        }

    }

    protected override async Task OnInitializedAsync()
    {
    }
}
