/*
 * Renders the side user card and a navigation menu filtered by role. On initialization it fetches
 * the current user's info from userInfoCache and reads the role from the extension_MarvinRole
 * claim of the cascaded authentication state. Until both awaits finish, isLoading makes the render
 * show only a Loader. After that the render builds the profile card and, for a role above None, a
 * nav list whose links depend on comparisons against UserRole values. showNavbar switches between
 * that list and a small button that brings it back, and each click re-renders the component.
 */
using APIServices.Implementations;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BelraNo.Client.Shared.Site;

public class SideBar : ComponentBase
{
    [Inject] private UserInfoCache userInfoCache { get; set; }
    [Inject] private IStringLocalizer<SideBar> Localizer { get; set; }
    /// <summary>
    /// Must be cascaded from an ancestor, because OnInitializedAsync awaits it to read the role
    /// claim.
    /// </summary>
    [CascadingParameter] public Task<AuthenticationState> AuthenticationState { get; set; }
    private UserInfoDto? UserInfo;
    private UserRole userRole;
    private bool isLoading;
    /// <summary>
    /// Starts true so the menu is expanded on first display, and only the two click handlers change
    /// it.
    /// </summary>
    private bool showNavbar = true; 

    protected override async Task OnInitializedAsync()
    {
        // Blazor renders once while the first await is still pending, so this flag keeps
        // BuildRenderTree from reading UserInfo before it is assigned.
        isLoading = true;
        UserInfo = await this.userInfoCache.GetUserInfo();
        // Parses the claim value without regard to case. When the claim is absent, null is passed,
        // parsing fails and userRole is set to the enum's default value.
        Enum.TryParse(
            (await this.AuthenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value,
            true, out this.userRole);
        isLoading = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isLoading)
        {
            builder.OpenComponent<Loader>(0);
            builder.AddComponentParameter(1, "LoadingText", "Hmmm");
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-sm-12 col-md-2 col-lg-3 px-2 side-nav");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "user-card d-flex flex-column justify-content-between p-3 mb-2 bg-light rounded");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "p-0 mb-3 align-self-center");
        builder.OpenElement(8, "img");
        builder.AddAttribute(9, "alt", "profile picture");
        builder.AddAttribute(10, "class", "profile-picture rounded-circle img-fluid shadow");
        builder.AddAttribute(11, "src", UserInfo.ProfileImage);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(13, "h3");
        builder.AddAttribute(14, "class", "mx-4 my-2 align-self-center text-center");
        builder.AddContent(15, UserInfo.DisplayName);
        builder.CloseElement();
        builder.OpenElement(17, "h3");
        builder.AddAttribute(18, "class", "mx-4 my-2 align-self-center text-center");
        builder.AddContent(19, UserInfo.OrganizationName);
        builder.CloseElement();
        builder.OpenElement(21, "h5");
        builder.AddAttribute(22, "class", "mx-4 my-2 align-self-center text-center");
        // Renders the role's enum name rather than a localized label.
        builder.AddContent(23, userRole);
        builder.CloseElement();
        builder.CloseElement();

        // Role checks use the numeric order of UserRole, so a >= test admits that role and every
        // role with a higher value, while the == tests used for Serilog and Test admit SuperAdmin
        // only.
        if (showNavbar && userRole > UserRole.None)
        {
            builder.OpenElement(24, "nav");
            builder.AddAttribute(25, "id", "navbarSupportedContent");
            builder.AddAttribute(26, "class", "col-md-3 col-lg-3 col-xl-2 d-md-block bg-light rounded-2 sidebar navbar-collapse w-100 " + (showNavbar ? "" : "d-none"));

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "text-end p-3 pb-0");
            // Because the callback targets this component, Blazor re-renders it after the click,
            // and with showNavbar false the else branch draws the show button instead.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => showNavbar = false));
            // If no resource exists for the key, IStringLocalizer returns the key itself, so the
            // English text is shown.
            builder.AddAttribute(30, "title", Localizer["Hide"].Value);
            builder.AddMarkupContent(31, "<i class=\"fas fa-eye-slash\"></i>");
            builder.CloseElement();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "position-sticky p-3");
            builder.OpenElement(35, "ul");
            builder.AddAttribute(36, "class", "nav nav-pills d-flex flex-column sidebar-nav");

            // Each item gets its own fixed and spaced outer sequence number, so the diff still
            // matches items correctly when earlier ones are skipped for the current role.
            if (userRole >= UserRole.Student)
                RenderNavItem(builder, 37, "/user/course/", Localizer["Course Manager"].Value);
            if (userRole >= UserRole.Admin)
                RenderNavItem(builder, 46, "/users/manage", Localizer["Users"].Value);
            if (userRole >= UserRole.Instructor)
                RenderNavItem(builder, 55, "/groups/manage", Localizer["Groups"].Value, hasItemClass: false);
            if (userRole >= UserRole.Admin)
                RenderNavItem(builder, 63, "/organizations/manage", Localizer["Organizations"].Value);
            if (userRole >= UserRole.Admin)
                RenderNavItem(builder, 72, "/agreements", Localizer["Agreements"].Value);
            if (userRole >= UserRole.Admin)
                RenderNavItem(builder, 81, "/CourseUsers", Localizer["Course Enrollments"].Value);
            if (userRole == UserRole.SuperAdmin)
                RenderNavItem(builder, 90, "/serilog", "Serilog");
            if (userRole >= UserRole.Instructor)
                RenderNavItem(builder, 97, "/progressPage", Localizer["Group Progress"].Value);
            if (userRole == UserRole.SuperAdmin)
                RenderNavItem(builder, 106, "/test", "Test");
            if (userRole >= UserRole.Instructor)
                RenderNavItem(builder, 113, "/grader/false", "Grader");
            if (userRole >= UserRole.Instructor)
                RenderNavItem(builder, 120, "/newGroups/manage", "New Groups");
            if (userRole >= UserRole.Instructor)
                RenderNavItem(builder, 127, "/Insights", "Insights");

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (userRole != UserRole.None)
        {
            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => showNavbar = true));
            builder.AddAttribute(136, "class", "p-3 text-end");
            builder.AddAttribute(137, "title", Localizer["Show"].Value);
            builder.AddMarkupContent(138, "<i class=\"fas fa-eye\"></i>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one li holding a NavLink to href with title as its text. NavLink adds its active class
    /// when the current URL matches, and it uses prefix matching by default.
    /// </summary>
    private static void RenderNavItem(RenderTreeBuilder builder, int sequence, string href, string title, bool hasItemClass = true)
    {
        // The region gives the inner sequence numbers 0 to 8 their own scope, so every call can
        // reuse them without clashing with the caller's numbers.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "li");
        // Passing hasItemClass as false leaves the <li> without the nav-item class.
        if (hasItemClass)
            builder.AddAttribute(1, "class", "nav-item");
        builder.OpenComponent<NavLink>(2);
        builder.AddComponentParameter(3, "class", "nav-link");
        builder.AddComponentParameter(4, "href", href);
        // The lambda captures title, so each link renders its own text inside the span.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "span");
            content.AddAttribute(7, "class", "nav-title flex-grow-1");
            content.AddContent(8, title);
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
