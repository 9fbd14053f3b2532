/*
 * Lists quiz results in a Telerik grid paged 25 rows at a time, with sorting, column resizing and
 * a filter menu. Every column goes through AddColumn with a fixed width. The two percentage
 * columns also get a cell template that prints the value with a trailing percent sign, while the
 * plain columns show the grid's default cell text.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BelraNo.Client.Shared.Layouts;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;

namespace BelraNo.Client.Pages.InnerPage;

[Layout(typeof(MainLayout))]
public class QuizResults : ComponentBase
{
    [Parameter]
    public List<QuizResultsDto> Data { get; set; }
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikGrid<QuizResultsDto>>(0);
        builder.AddAttribute(1, "Data", Data);
        builder.AddAttribute(2, "Pageable", true);
        builder.AddAttribute(3, "PageSize", 25);
        builder.AddAttribute(4, "Sortable", true);
        builder.AddAttribute(5, "FilterMode", GridFilterMode.FilterMenu);
        builder.AddAttribute(6, "Resizable", true);
        builder.AddAttribute(7, "GridColumns", (RenderFragment)(columns =>
        {
            AddColumn(columns, 8, "UserName", "User Name", "15%", null);
            AddColumn(columns, 9, "Correct", "Correct", "11%", null);
            AddColumn(columns, 10, "Wrong", "Wrong", "10%", null);
            AddColumn(columns, 11, "Attempted", "Attempted", "15%", null);
            AddColumn(columns, 12, "TotalQuizzes", "TotalQuizzes", "15%", null);
            AddColumn(columns, 13, "CorrectAttempted", "Correct Attempted %", "20%", result => result.CorrectAttempted);
            AddColumn(columns, 14, "CorrectTotal", "Correct Total %", "17%", result => result.CorrectTotal);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The region lets every column reuse sequences 0 to 4. A null percentage selector adds no
    /// Template attribute, so the cell falls back to the grid's own display of Field.
    /// </summary>
    private void AddColumn(RenderTreeBuilder builder, int sequence, string field, string title, string width, Func<QuizResultsDto, object> percentage)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<GridColumn>(0);
        builder.AddAttribute(1, "Field", field);
        builder.AddAttribute(2, "Title", title);
        builder.AddAttribute(3, "Width", width);
        if (percentage != null)
        {
            builder.AddAttribute(4, "Template", (RenderFragment<object>)(item => cell =>
            {
                var result = item as QuizResultsDto;
                // A CorrectAttempted of 80 renders as "80 %". The template only shapes the cell's
                // text, while sorting and filtering work from Field.
                cell.AddContent(0, percentage(result));
                cell.AddMarkupContent(1, " %");
            }));
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
