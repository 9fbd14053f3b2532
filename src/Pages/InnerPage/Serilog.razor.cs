/*
 * Authorized page at /serilog that lets a user query recent log entries through the injected
 * ISerilogViewModel and shows them in a paged Telerik grid. The render tree lays out a page title,
 * the main nav bar, and a row holding the side bar and a content column. The column holds a
 * toolbar with a log count box, a minimum severity drop-down and a Query button, followed by the
 * grid. Both inputs write straight into view-model properties, the button passes those current
 * values to GetRecentAzureLogs, and the grid reads LogEntries from the same view model.
 * OnInitializedAsync sets the title and prepares the view model.
 */
using System.Linq.Expressions;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize]
[Layout(typeof(BigPageLayout))]
[Route("/serilog")]
public class Serilog : ComponentBase
{
    /// <summary>
    /// Filled from the localizer in OnInitializedAsync and shown through PageTitle.
    /// </summary>
    private string title;

    // Retrieving strings from resx file using the injected IStringLocalizer Service

    #region Injections
    [Inject] 
    private IStringLocalizer<Serilog> Localizer { get; set; }
    
    /// <summary>
    /// Holds the page state: the two filter values, the severity options and the fetched
    /// LogEntries, so each render reads the current values from it.
    /// </summary>
    [Inject] 
    private ISerilogViewModel SerilogVM { get; set; }


    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(pageTitle => pageTitle.AddContent(2, title)));
        builder.CloseComponent();

        builder.OpenComponent<NavBarMain>(3);
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");
        builder.OpenComponent<SideBar>(6);
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col w-100");
        builder.OpenElement(9, "h1");
        builder.AddContent(10, Localizer["Most Recent Serilog Entries From Azure"].Value);
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "id", "serilog-grid");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "d-flex flex-row gap-4 k-toolbar k-grid-toolbar mb-3 border-0");
        builder.AddAttribute(15, "role", "presentation");

        builder.OpenElement(16, "label");
        builder.AddAttribute(17, "for", "amountOfLogs");
        builder.AddAttribute(18, "class", "form-check-label");
        builder.AddContent(19, Localizer["Amount of logs"].Value);
        builder.CloseElement();

        // Value, ValueChanged and ValueExpression together are the hand-written form of two-way
        // binding. The callback's receiver is this component, so setting AmountOfLogs re-renders
        // the page with the new value.
        Expression<Func<int>> amountOfLogsExpression = () => SerilogVM.AmountOfLogs;
        builder.OpenComponent<TelerikNumericTextBox<int>>(20);
        builder.AddAttribute(21, "Id", "amountOfLogs");
        builder.AddAttribute(22, "Value", SerilogVM.AmountOfLogs);
        builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SerilogVM.AmountOfLogs = value));
        builder.AddAttribute(24, "ValueExpression", amountOfLogsExpression);
        builder.CloseComponent();

        builder.OpenElement(25, "label");
        builder.AddAttribute(26, "for", "minimumSeverityLevel");
        builder.AddAttribute(27, "class", "form-check-label");
        builder.AddContent(28, Localizer["Minimum severity level"].Value);
        builder.CloseElement();

        Expression<Func<int>> severityLevelExpression = () => SerilogVM.SeverityLevel;
        builder.OpenComponent<TelerikDropDownList<int, int>>(29);
        builder.AddAttribute(30, "Id", "minimumSeverityLevel");
        builder.AddAttribute(31, "Data", SerilogVM.SeverityLevelOptions);
        builder.AddAttribute(32, "Value", SerilogVM.SeverityLevel);
        builder.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SerilogVM.SeverityLevel = value));
        builder.AddAttribute(34, "ValueExpression", severityLevelExpression);
        builder.CloseComponent();

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", "btn btn-sm btn-secondary");
        // Because the callback's receiver is this component, the page re-renders once the query
        // finishes, which lets the grid below pick up the new LogEntries.
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            await SerilogVM.GetRecentAzureLogs(SerilogVM.AmountOfLogs, SerilogVM.SeverityLevel);
        }));
        builder.AddMarkupContent(38, "<i class=\"fas fa-search\"></i>");
        builder.AddContent(39, Localizer["Query"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<TelerikGrid<AzureLogInformationDto>>(40);
        builder.AddAttribute(41, "Data", SerilogVM.LogEntries);
        builder.AddAttribute(42, "Pageable", true);
        builder.AddAttribute(43, "GridColumns", (RenderFragment)(columns =>
        {
            AddColumn(columns, 44, "TimestampUTC", "UTC Timestamp", null);
            AddColumn(columns, 45, "Message", "Message", "40%");
            AddColumn(columns, 46, "SeverityLevel", "Severity", "5%");
            AddColumn(columns, 47, "ClientCountryOrRegion", "Country", null);
            AddColumn(columns, 48, "ClientCity", "City", null);
            AddColumn(columns, 49, "ClientIP", "IP Address", null);
            AddColumn(columns, 50, "ClientType", "Device Type", null);
            AddColumn(columns, 51, "DeviceName", "Device Name", null);
        }));
        builder.CloseComponent();

        // These close the serilog-grid div, the content column and the row, in reverse order of
        // opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static because it uses no instance state. The region gives each column its own sequence
    /// space, and a null width leaves the grid to size that column.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, int sequence, string field, string title, string width)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<GridColumn>(0);
        builder.AddAttribute(1, "Field", field);
        builder.AddAttribute(2, "Title", title);
        if (width != null)
        {
            builder.AddAttribute(3, "Width", width);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        // Set before the await so the render that happens while initialization is still pending
        // already has a title.
        title = Localizer["Serilog"];
        try
        {
            await SerilogVM.InitializeViewModel();
        }
        catch (AccessTokenNotAvailableException e)
        {
            // Redirect navigates to the sign-in flow so that an access token can be obtained.
            e.Redirect();
        }
    }
    
    protected override void OnParametersSet()
    {
    }
}
