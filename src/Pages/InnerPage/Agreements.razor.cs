using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using Marvin.Models.Dtos;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared.Grid;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize]
[Route("/agreements")]
[Layout(typeof(BigPageLayout))]
public partial class Agreements
{
    /// <summary>
    /// Supplied by a cascading authentication state higher up.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }

    [Inject] private IUserViewModel UserVM { get; set; }

    [Inject] private IAgreementViewModel AgreementVM { get; set; }

    [Inject] private IStringLocalizer<Agreements> Localizer { get; set; }

    private string title;

    // This is the entry point for the component. It is called after the component is constructed.
    // It sets the title of the page, and calls the ViewModel to initialize with the user's auth state.
    // Then it redirects if no access token is available.
    protected override async Task OnInitializedAsync()
    {
        // Stored as the localized text, and the markup localizes it again for the heading.
        title = Localizer["Agreements"];
        try
        {
            // Passes the cascaded task itself, not its result, so the view model decides when to
            // await the auth state.
            await AgreementVM.InitializeViewModel(AuthenticationState);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Sends the browser off to sign in; the view model is left uninitialized, so the page
            // renders without agreement data.
            exception.Redirect();
        }
    }

    // Unused.
    protected override void OnParametersSet()
    {

    }
}
