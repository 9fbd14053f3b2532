/*
 * Renders the fixed top navigation bar once the signed-in user's details are loaded.
 * OnInitializedAsync fetches user info from the cache, reads the role claim from the cascaded
 * authentication state and substitutes a placeholder profile image when none is set. Until
 * userInfo is set, BuildRenderTree shows the Loader. The bar holds the logo, a Webcam component
 * shown only for the default role value, the collapsible NavLinks list, an account dropdown with
 * settings and sign-out, and the LanguageButton.
 */
namespace BelraNo.Client.Shared.Site
{
    using System.Security.Claims;
    using Marvin.Models.Constants;
    using Marvin.Models.Dtos;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Serilog;
    using BelraNo.Client.Services;
    using APIServices.Implementations;

    public class NavBarMain : ComponentBase
    {
        [CascadingParameter]
        Task<AuthenticationState> AuthenticationState { get; set; } = default!;

        [Parameter]
        public Dictionary<string, string> NavLinks { get; set; }

        /// <summary>
        /// Null until OnInitializedAsync assigns it; BuildRenderTree uses that to switch between
        /// the loader and the bar.
        /// </summary>
        private UserInfoDto userInfo;
        public bool Expanded { get; set; } = true;
        public bool cameraOn { get; set; } = true;
        bool IsShow { get; set; } = false;

        [Inject]
        private UserInfoCache userInfoCache { get; set; } = default!;

        [Inject]
        private IStringLocalizer<NavBarMain> Localizer { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Stays at the enum's default when the role claim is missing or does not parse, which is
        /// the value that turns on the Webcam block.
        /// </summary>
        private UserRole userRole;

        /// <summary>
        /// Holds an instance created here until the reference capture in BuildRenderTree replaces
        /// it with the one the renderer creates.
        /// </summary>
        public Webcam camera = new Webcam();

        /// <summary>
        /// Serilog logger tagged with this type as its source context.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<NavBarMain>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returns right after the loader, so nothing below reads userInfo while it is still
            // null.
            if (userInfo == null)
            {
                builder.OpenComponent<Loader>(0);
                builder.AddComponentParameter(1, "LoadingText", Localizer["Loading navbar"].Value);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fixed-top");
            builder.OpenElement(4, "nav");
            builder.AddAttribute(5, "class", "navbar navbar-expand-sm navbar-light bg-light rounded-bottom shadow");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "container-fluid col align-self-center");
            builder.AddMarkupContent(8, "<div class=\"nav-btn\"><a href=\"/\"><img src=\"/images/MarvinLogo.png\" alt=\"meltevo-logo\" height=\"53px\" width=\"80px\"></a></div>");

            // Matches when the claim was missing or unparsed, and also when it named the enum
            // member with the default value.
            if (userRole == default(UserRole))
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "navbar-nav");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "nav-item");
                builder.OpenComponent<Webcam>(13);
                // The Webcam receives this component instance as its parentComponent parameter.
                builder.AddComponentParameter(14, "parentComponent", this);
                // After the Webcam is created, the capture overwrites camera with the live
                // instance.
                builder.AddComponentReferenceCapture(15, value => camera = (Webcam)value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "d-flex justify-content-start");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "d-flex flex-xs-row flex-sm-column align-self-center");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "d-flex flex-column");
            builder.AddMarkupContent(22, "<button class=\"navbar-toggler align-self-start\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#navbarDropdown\" aria-controls=\"navbarDropdown\" aria-expanded=\"false\" aria-label=\"Toggle navigation\"><span class=\"navbar-toggler-icon\"></span></button>\r\n                            ");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "collapse navbar-collapse");
            builder.AddAttribute(25, "id", "navbarDropdown");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "navbar-nav");
            // Each entry becomes a NavLink with Prefix matching, so the link is marked active for
            // its href and for deeper paths, e.g. "reports" also matches "reports/list".
            if (NavLinks != null)
            {
                foreach (var navLink in NavLinks)
                {
                    builder.OpenComponent<NavLink>(28);
                    builder.AddComponentParameter(29, "class", "nav-link text-end");
                    builder.AddComponentParameter(30, "href", navLink.Value);
                    builder.AddComponentParameter(31, "Match", NavLinkMatch.Prefix);
                    // Link text comes from the dictionary key; the lambda captures this
                    // iteration's own navLink.
                    builder.AddAttribute(32, "ChildContent", new RenderFragment(linkBuilder => linkBuilder.AddContent(33, navLink.Key)));
                    builder.CloseComponent();
                }
            }
            // Closes navbar-nav, the collapse panel and two flex columns; the
            // justify-content-start wrapper stays open for the account area and the language
            // button.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n\r\n                    ");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "navbar-main col align-self-center mx-3");
            builder.AddAttribute(37, "id", "navbarSupportedContent");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "d-flex flex-row justify-content-end align-self-center");

            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "btn nav-btn rounded-circle shadow p-0 border-0 dropdown-toggle");
            builder.AddAttribute(43, "id", "navbarScrollingDropdown");
            builder.AddAttribute(44, "data-bs-toggle", "dropdown");
            builder.AddAttribute(45, "aria-expanded", "false");
            builder.AddAttribute(46, "aria-label", "Account");
            builder.OpenElement(47, "img");
            builder.AddAttribute(48, "alt", "profile picture");
            builder.AddAttribute(49, "class", "rounded-circle img-fluid profile-img-small");
            // OnInitializedAsync replaces a null image with a placeholder path, so src is set
            // here.
            builder.AddAttribute(50, "src", userInfo.ProfileImage);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n                            ");

            builder.OpenElement(52, "ul");
            builder.AddAttribute(53, "class", "dropdown-menu dropdown-menu-end bg-dark shadow p-3");
            builder.AddAttribute(54, "aria-labelledby", "navbarScrollingDropdown");

            builder.OpenElement(55, "li");
            builder.OpenElement(56, "a");
            // A relative href resolves against the page's base address.
            builder.AddAttribute(57, "href", "user/edit");
            builder.AddAttribute(58, "class", "btn btn-light text-center w-100 mb-2 shadow");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "mx-auto");
            builder.AddContent(61, Localizer["Settings"].Value);
            builder.AddMarkupContent(62, "<i class=\"fas fa-cog ms-2\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n                                ");

            builder.OpenElement(64, "li");
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "class", "btn btn-light d-flex w-100 shadow mb-2");
            // Calls BeginLogout, which starts the remote sign-out flow.
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginLogout));
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "mx-auto");
            builder.AddContent(70, Localizer["Sign Out"].Value);
            builder.AddMarkupContent(71, "<i class=\"fas fa-sign-out-alt ms-2\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the dropdown list, the flex row and the navbar-main column.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                    ");

            // Rendered with no Class parameter, so only its fixed classes apply.
            builder.OpenComponent<LanguageButton>(73);
            builder.CloseComponent();

            // Closes the justify-content-start wrapper, then the container, the nav and the
            // fixed-top div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void setExpanded()
        {
            cameraOn = false;
            if (!cameraOn)
            {
                Expanded = !Expanded;
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // If GetUserInfo returns null, the null-forgiving access to ProfileImage below throws
            // a NullReferenceException.
            userInfo = await userInfoCache.GetUserInfo();

            var user = (await AuthenticationState).User;
            // Takes the first claim of type extension_MarvinRole and parses it into UserRole,
            // ignoring case, so "admin" matches a member spelled Admin. A missing claim gives
            // null, TryParse fails and userRole is set to the default, and the returned bool is
            // not checked.
            Enum.TryParse(user.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value, true, out userRole);

            if (userInfo!.ProfileImage == null)
            {
                // Falls back to a placeholder so the image src in the dropdown is never null.
                userInfo.ProfileImage = "images/profile-placeholder.png";
            }
        }

        private async Task BeginLogout(MouseEventArgs args)
        {
            // The relative path resolves against the base address before the logout flow starts.
            Navigation.NavigateToLogout("authentication/logout");
        }
    }
}
