/*
 * Code-behind for an authorized user-edit page that loads the user view model from the cascaded
 * authentication state on start and forwards base64 image uploads to that view model.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize]
[Route("/user/edit")]
[Layout(typeof(PageLayout))]
public partial class EditUser
{
    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationState { get; set; }

    [Inject]
    private IUserViewModel UserVM { get; set; } = default!;

    [Inject]
    private IStringLocalizer<EditUser> Localizer { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            await UserVM.InitializeViewModel(AuthenticationState);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Redirect sends the browser off to obtain a token, so initialization does not fail
            // when none is available.
            exception.Redirect();
        }
    }

    protected async Task Upload(string imageBase64)
    {
        await UserVM.Upload(imageBase64);
        // Re-render explicitly so changes the view model made during the upload show on the page.
        StateHasChanged();
    }
}
