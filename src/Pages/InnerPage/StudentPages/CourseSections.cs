/*
 * Shows a course's sections as a row of cards. Each card holds the first content string of the
 * section's node, a View button that asks the view model to go to the first node in that section
 * and, for users who are not students, the node's last update time. The lifecycle hooks pass the
 * route's courseId, the optional groupId, CourseNodesVM.CurrentNodeId and the authentication state
 * to CourseSectionsVM, and BuildRenderTree renders from that view model's state alone. The render
 * order is nav bar, loader, error alert, a not-found message when sections is null, a loader again
 * when the list is empty, and then the cards.
 */
#pragma warning disable 1591

namespace BelraNo.Client.Pages.InnerPage.StudentPages
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
#nullable restore
#line 1 "/app/Client/_Imports.razor"
using System.Net.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/app/Client/_Imports.razor"
using System.Net.Http.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Components.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Components.Forms;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Components.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Components.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Components.Web.Virtualization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Components.WebAssembly.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/app/Client/_Imports.razor"
using Microsoft.JSInterop;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/app/Client/_Imports.razor"
using BelraNo.Client;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "/app/Client/_Imports.razor"
using BelraNo.Client.Shared;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "/app/Client/_Imports.razor"
using BelraNo.Client.Shared.Layouts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.WebUtilities;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "/app/Client/_Imports.razor"
using System.Security.Cryptography;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "/app/Client/_Imports.razor"
using System.Security.Claims;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "/app/Client/_Imports.razor"
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "/app/Client/_Imports.razor"
using System.ComponentModel.DataAnnotations;

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "/app/Client/_Imports.razor"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "/app/Client/_Imports.razor"
using Newtonsoft.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "/app/Client/_Imports.razor"
using System.IO.Compression;

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "/app/Client/_Imports.razor"
using Cropper.Blazor.Components;

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "/app/Client/_Imports.razor"
using Cropper.Blazor.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "/app/Client/_Imports.razor"
using Cropper.Blazor.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 39 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "/app/Client/_Imports.razor"
using Microsoft.Extensions.Localization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 43 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 46 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "/app/Client/_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 48 "/app/Client/_Imports.razor"
using BelraNo.Client.ViewModels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "/app/Client/_Imports.razor"
using BelraNo.Client.ViewModels.Interfaces;

#line default
#line hidden
#nullable disable
#nullable restore
#line 50 "/app/Client/_Imports.razor"
using APIServices.Interfaces;

#line default
#line hidden
#nullable disable
#nullable restore
#line 51 "/app/Client/Pages/InnerPage/StudentPages/CourseSections.razor"
using APIServices.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "/app/Client/Pages/InnerPage/StudentPages/CourseSections.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 53 "/app/Client/Pages/InnerPage/StudentPages/CourseSections.razor"

#line default
#line hidden
#nullable disable
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [global::Microsoft.AspNetCore.Components.LayoutAttribute(typeof(CourseLayout))]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/course/{courseId}/sections-overview/{groupId}")]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/course/{courseId}/sections-overview")]
    public partial class CourseSections : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the page from CourseSectionsVM. IsLoading is checked before Error here, so an
        /// error set while loading is still flagged stays hidden until IsLoading turns false.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // When NavLinks is null the nav bar is left out, but the rest of the page is still
            // rendered.
            if (CourseSectionsVM.NavLinks != null)
            {
                __builder.OpenComponent<global::BelraNo.Client.Shared.Site.NavBarMain>(0);
                __builder.AddComponentParameter(1, "NavLinks", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.Dictionary<string, string>>(CourseSectionsVM.NavLinks));
                __builder.CloseComponent();
            }
            // Returns straight after the loader, so neither the error nor the sections are read
            // while loading.
            if (CourseSectionsVM.IsLoading)
            {
                __builder.OpenComponent<global::BelraNo.Client.Shared.Site.Loader>(2);
                __builder.AddComponentParameter(3, "LoadingText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Loading sections"]));
                __builder.CloseComponent();
                return;
            }
            // The error is shown in a Bootstrap danger alert with an alert role, and the return
            // keeps the cards from rendering.
            if (CourseSectionsVM.Error != null)
            {
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "alert alert-danger");
                __builder.AddAttribute(6, "role", "alert");
                __builder.AddContent(7, CourseSectionsVM.Error);
                __builder.CloseElement();
                return;
            }
            // A null list, as opposed to an empty one, is treated as a course that was not found.
            // This message is fixed text and does not go through the Localizer.
            if (CourseSectionsVM.sections == null)
            {
                __builder.AddMarkupContent(8, "<div class=\"d-flex justify-content-center alert alert-danger\"><p>Error: Could not find course</p></div>");
                return;
            }
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "row");
            // An empty list shows the loader inside the row, so a course with zero sections keeps
            // showing "Loading sections".
            if (CourseSectionsVM.sections.Count == 0)
            {
                __builder.OpenComponent<global::BelraNo.Client.Shared.Site.Loader>(11);
                __builder.AddComponentParameter(12, "LoadingText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Loading sections"]));
                __builder.CloseComponent();
            }
            else
            {
                // Each section gets its own col-sm-4 column, so from the small breakpoint up
                // Bootstrap places three cards in each row.
                foreach (var section in CourseSectionsVM.sections)
                {
                    __builder.OpenElement(13, "div");
                    __builder.AddAttribute(14, "class", "col-sm-4");
                    __builder.OpenElement(15, "div");
                    __builder.AddAttribute(16, "class", "card-group h-100");
                    __builder.OpenElement(17, "div");
                    __builder.AddAttribute(18, "class", "card m-2");
                    __builder.OpenElement(19, "div");
                    __builder.AddAttribute(20, "class", "card-body section-body");
                    __builder.OpenComponent<global::BelraNo.Client.Shared.CourseNodesItemViewText>(21);
                    // Only the first content variant of each section node is shown; a node with
                    // no content yet shows an empty card body.
                    __builder.AddComponentParameter(22, "content", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(section.Node.ContentDtos.FirstOrDefault()?.ContentString ?? ""));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(23, "\r\n                            ");
                    __builder.OpenElement(24, "div");
                    __builder.AddAttribute(25, "class", "card-footer bg-white");
                    __builder.OpenElement(26, "button");
                    __builder.AddAttribute(27, "class", "btn btn-lg btn-secondary text-white py-3 px-5");
                    // C# gives each foreach iteration a fresh section variable, so each button's
                    // lambda keeps its own node id as a string. Created with this as receiver, the
                    // callback also re-renders the page after the view model call.
                    __builder.AddAttribute(28, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => CourseSectionsVM.navigateToFirstNodeInSection(section.Node.CourseNodeId.ToString())));
                    __builder.AddContent(29, Localizer["View"]);
                    __builder.CloseElement();
                    // Students do not see the last-updated line. Every other role does.
                    if (CourseSectionsVM.userRole != global::Marvin.Models.Constants.UserRole.Student)
                    {
                        __builder.OpenElement(30, "small");
                        __builder.AddAttribute(31, "class", "text-muted");
                        __builder.AddContent(32, "Last updated ");
                        // The update time is added as content and shown through its default string
                        // conversion, not in a fixed format.
                        __builder.AddContent(33, section.Node.LastUpdateTime);
                        __builder.CloseElement();
                    }
                    // These four closes end the card footer, the card, the card group and the
                    // column, in that order, matching the elements opened for each section.
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            // Closes the row div, which was opened before the check for an empty list.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 170 "/app/Client/Pages/InnerPage/StudentPages/CourseSections.razor"
              /// <summary>
              /// The cascaded authentication state may be null and is passed to the view model
              /// unchanged.
              /// </summary>
              [CascadingParameter]
    Task<AuthenticationState>? AuthenticationState { get; set; }

    /// <summary>
    /// groupId is only set by the route that ends in "/{groupId}"; otherwise it stays null.
    /// </summary>
    [Parameter] public string? courseId { get; set; }
    [Parameter] public string? groupId { get; set; }
    /// <summary>
    /// Get data from api and load them into the viewmodel
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Runs once when the component is first created. A missing access token triggers a
        // redirect into the authentication flow, and any other exception propagates.
        try
        {
            await CourseSectionsVM.InitializeViewModel(courseId, groupId, CourseNodesVM.CurrentNodeId.ToString(), AuthenticationState);
        }
        catch (Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException exception)
        {
            exception.Redirect();
        }
    }

    /// <summary>
    /// Runs after initialization and on every later parameter change, so the sections reload when
    /// the route changes. Because it has no try/catch, an exception thrown here propagates.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await CourseSectionsVM.ParametersSetViewModel(courseId, groupId, CourseNodesVM.CurrentNodeId.ToString(), AuthenticationState);
    }

#line default
#line hidden
#nullable disable
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IStringLocalizer<CourseSections> Localizer { get; set; } = default!;
        /// <summary>
        /// CourseNodesVM is read here only for CurrentNodeId, which is passed as a string to both
        /// view-model calls.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ICourseNodesViewModel CourseNodesVM { get; set; } = default!;
        /// <summary>
        /// CourseSectionsVM holds the sections, the loading and error state, the user role and the
        /// navigation used by the View buttons.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ICourseSectionsViewModel CourseSectionsVM { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ICourseNodeApi CourseNodeApi { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager NavigationManager { get; set; } = default!;
    }
}
#pragma warning restore 1591
