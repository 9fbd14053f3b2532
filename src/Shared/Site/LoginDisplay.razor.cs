/*
 * Shows a single button whose action depends on whether the user is signed in. A
 * CascadingAuthenticationState supplies state to an AuthorizeView. The view renders either the
 * Authorized fragment, a button that routes to the user page, or the NotAuthorized fragment, a
 * button that starts the login flow. Both texts come from a localizer typed to Index, so they
 * share that component's resources.
 */
namespace BelraNo.Client.Shared.Site
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

    public class LoginDisplay : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingAuthenticationState>(0);
            // The AuthorizeView sits inside ChildContent so that it receives the state cascaded by
            // the wrapper.
            builder.AddAttribute(1, "ChildContent", new RenderFragment(stateBuilder =>
            {
                stateBuilder.OpenComponent<AuthorizeView>(2);
                // The context argument is the resolved AuthenticationState; neither fragment reads
                // it.
                stateBuilder.AddAttribute(3, "Authorized", new RenderFragment<AuthenticationState>(context => authorizedBuilder =>
                {
                    authorizedBuilder.OpenElement(4, "button");
                    authorizedBuilder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToUser));
                    authorizedBuilder.AddAttribute(6, "class", "btn btn-secondary btn-lg text-white fw-bold");
                    authorizedBuilder.AddContent(7, Localizer["Start..."].Value);
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.AddMarkupContent(8, "\r\n            ");
                }));
                stateBuilder.AddAttribute(10, "NotAuthorized", new RenderFragment<AuthenticationState>(context => notAuthorizedBuilder =>
                {
                    notAuthorizedBuilder.OpenElement(11, "button");
                    notAuthorizedBuilder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Login));
                    notAuthorizedBuilder.AddAttribute(13, "class", "btn btn-secondary btn-lg text-white fw-bold");
                    notAuthorizedBuilder.AddContent(14, Localizer["ENTER"].Value);
                    notAuthorizedBuilder.CloseElement();
                }));
                stateBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BeginLogOut()
        {
            Navigation.NavigateToLogout("/authentication/logout");
        }

        private void Login()
        {
            // NavigateToLogin navigates to the given authentication route, which runs the remote
            // sign-in flow.
            Navigation.NavigateToLogin("/authentication/login");
        }

        private void NavigateToUser()
        {
            //Navigate to user page. Not a reload.
            Navigation.NavigateTo("/user", false, false);
        }

        [Inject]
        private IStringLocalizer<Index> Localizer { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
    }
}
