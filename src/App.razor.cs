/*
 * Builds the application's root render tree in code: a CascadingAuthenticationState wraps a Router
 * that looks for routable components in the assembly containing Program. A matched route goes
 * through AuthorizeRouteView with MainLayout as its default layout. That view shows the page, a
 * placeholder while authorization is pending, or a not-authorized branch. An unmatched URL renders
 * NotFoundPage inside MainLayout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;

namespace BelraNo.Client
{
    public class App : ComponentBase
    {
        /// <summary>
        /// Sequence numbers 0 to 18 are fixed literals because Blazor's diffing matches frames by
        /// them, so each must stay unique and unchanged across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The cascading authentication state must enclose the Router so AuthorizeRouteView and
            // every page below it can receive the current AuthenticationState.
            builder.OpenComponent<CascadingAuthenticationState>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(routerBuilder =>
            {
                routerBuilder.OpenComponent<Router>(2);
                // Only components in the assembly that defines Program are scanned for routes; a
                // page outside it falls through to NotFound.
                routerBuilder.AddAttribute(3, "AppAssembly", typeof(Program).Assembly);
                routerBuilder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
                {
                    foundBuilder.OpenComponent<AuthorizeRouteView>(5);
                    foundBuilder.AddAttribute(6, "RouteData", routeData);
                    foundBuilder.AddAttribute(7, "DefaultLayout", typeof(MainLayout));
                    // Used when the matched page requires authorization that the current user does
                    // not meet.
                    foundBuilder.AddAttribute(8, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
                    {
                        // An anonymous user gets RedirectToLogin, while a signed-in user lacking
                        // rights gets NotAuthorizedPage, so a logged-in user is not sent back to
                        // login.
                        if (!context.User.Identity.IsAuthenticated)
                        {
                            notAuthorizedBuilder.OpenComponent<RedirectToLogin>(9);
                            notAuthorizedBuilder.CloseComponent();
                        }
                        else
                        {
                            notAuthorizedBuilder.OpenComponent<NotAuthorizedPage>(10);
                            notAuthorizedBuilder.CloseComponent();
                        }
                    }));
                    foundBuilder.AddAttribute(11, "Authorizing", (RenderFragment)(authorizingBuilder =>
                    {
                        authorizingBuilder.OpenComponent<Loader>(12);
                        authorizingBuilder.AddAttribute(13, "LoadingText", "Authorizing...");
                        authorizingBuilder.CloseComponent();
                    }));
                    foundBuilder.CloseComponent();
                }));
                routerBuilder.AddAttribute(14, "NotFound", (RenderFragment)(notFoundBuilder =>
                {
                    // NotFound content does not pass through a RouteView, so LayoutView is needed
                    // to wrap it in MainLayout.
                    notFoundBuilder.OpenComponent<LayoutView>(15);
                    notFoundBuilder.AddAttribute(16, "Layout", typeof(MainLayout));
                    notFoundBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(pageBuilder =>
                    {
                        pageBuilder.OpenComponent<NotFoundPage>(18);
                        pageBuilder.CloseComponent();
                    }));
                    notFoundBuilder.CloseComponent();
                }));
                routerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
