/*
 * Hosts the remote sign-in and sign-out flow at /authentication/{action} by passing the route
 * segment to RemoteAuthenticatorView. That view runs the step the segment names. Each in-progress
 * step shows a Loader with localized text. Login failure, logout failure and logout success
 * navigate to the site root from inside their render fragments. A successful login rewrites the
 * return URL and navigates to /user. Initialization awaits a 100 ms delay before completing.
 */
#region Using Directives

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Site;
using Telerik.Blazor;
using Telerik.Blazor.Components;
#endregion

namespace BelraNo.Client.Pages
{
    [Route("/authentication/{action}")]
    public class Authentication : ComponentBase
    {
        /// <summary>
        /// Bound from the {action} route segment, for example "login" or "logout-callback";
        /// RemoteAuthenticatorView chooses its step from this value.
        /// </summary>
        [Parameter] public string? Action { get; set; }

        [Inject] private IStringLocalizer<Authentication> Localizer { get; set; } = default!;

        [Inject] private NavigationManager Navigation { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RemoteAuthenticatorView>(0);
            builder.AddAttribute(1, "Action", Action);
            // Creating the callback with this as receiver makes this component re-render after
            // OnLogInSucceeded returns.
            builder.AddAttribute(2, "OnLogInSucceeded", EventCallback.Factory.Create<RemoteAuthenticationState>(this, OnLogInSucceeded));
            builder.AddAttribute(3, "LoggingIn", (RenderFragment)(loaderBuilder =>
            {
                loaderBuilder.OpenComponent<Loader>(4);
                // Localizer keys are the English text, so a key with no resource entry is
                // displayed as the key itself.
                loaderBuilder.AddAttribute(5, "LoadingText", (string)Localizer["Redirecting"]);
                loaderBuilder.CloseComponent();
            }));
            builder.AddAttribute(6, "CompletingLoggingIn", (RenderFragment)(loaderBuilder =>
            {
                loaderBuilder.OpenComponent<Loader>(7);
                loaderBuilder.AddAttribute(8, "LoadingText", (string)Localizer["Logging in"]);
                loaderBuilder.CloseComponent();
            }));
            // This fragment emits no markup; rendering it calls NavigateTo with an empty relative
            // URI, which resolves to the app's base address.
            builder.AddAttribute(9, "LogInFailed", (RenderFragment<string>)(context => failedBuilder =>
            {
                Navigation.NavigateTo("");
            }));
            builder.AddAttribute(10, "LogOut", (RenderFragment)(loaderBuilder =>
            {
                loaderBuilder.OpenComponent<Loader>(11);
                loaderBuilder.AddAttribute(12, "LoadingText", (string)Localizer["Logging out"]);
                loaderBuilder.CloseComponent();
            }));
            builder.AddAttribute(13, "CompletingLogOut", (RenderFragment)(loaderBuilder =>
            {
                loaderBuilder.OpenComponent<Loader>(14);
                loaderBuilder.AddAttribute(15, "LoadingText", (string)Localizer["Completing log out"]);
                loaderBuilder.CloseComponent();
            }));
            builder.AddAttribute(16, "LogOutFailed", (RenderFragment<string>)(context => failedBuilder =>
            {
                Navigation.NavigateTo("");
            }));
            builder.AddAttribute(17, "LogOutSucceeded", (RenderFragment)(succeededBuilder =>
            {
                Navigation.NavigateTo("");
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await DelayAsync();
        }

        private static async Task DelayAsync() => await Task.Delay(100);

        /// <summary>
        /// Overwriting ReturnUrl and navigating straight to /user means a successful login always
        /// lands on /user, whatever page started the login.
        /// </summary>
        public void OnLogInSucceeded(RemoteAuthenticationState state)
        {
            state.ReturnUrl = "/user";
            Navigation.NavigateTo("/user");
        }
    }
}
