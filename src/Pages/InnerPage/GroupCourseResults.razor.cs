using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.ViewModels.Interfaces;
using Microsoft.Extensions.Localization;
using Telerik.Blazor.Components;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize]
[Layout(typeof(BigPageLayout))]
public partial class GroupCourseResults
{
    [Parameter] public string? groupId { get; set; }
    [Parameter] public string? courseId { get; set; }

    private string title;

    [Inject] private IGroupCourseResultsViewModel GroupCourseResultsViewModel { get; set; }
    [Inject] private IStringLocalizer<GroupCourseResults> Localizer { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        try
        {
            // Runs for each group and course the page is given, also when the router reuses this
            // instance. int.Parse throws if either route value is null or not a whole number; only
            // a missing access token is caught here, so any other failure from parsing or loading
            // propagates.
            await GroupCourseResultsViewModel.InitializeViewModel(int.Parse(groupId), int.Parse(courseId));
        }
        catch (AccessTokenNotAvailableException ex)
        {
            // Redirect sends the user to sign in again instead of showing an empty page.
            ex.Redirect();
        }
    }

    protected override void OnParametersSet()
    {
        // Set on every parameter change, so a new group or course recomputes the heading.
        title = Localizer["Group Course Results"];
    }

    private Task UpdateHandler(GridCommandEventArgs args)
    {
        // The cast assumes every grid row is a QuestionAnswerStringsDto.
        return GroupCourseResultsViewModel.UpdateHandler((QuestionAnswerStringsDto)args.Item);
    }
}
