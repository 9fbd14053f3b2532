/*
 * Shows a course's nodes in a paged, sortable, groupable grid, where each expanded row opens a
 * nested grid of that node's content variants and each variant row expands into a
 * CourseContentView. The page holds no data of its own. The two lifecycle hooks hand the route's
 * courseId, the optional groupId, CourseNodesVM.CurrentNodeId and the cascaded authentication
 * state to OverviewVM, and BuildRenderTree then reads OverviewVM's NavLinks, Error, IsLoading and
 * CourseNodes. Rendering goes in a fixed order: the nav bar, then an error heading or a loader
 * that each end the render, and only then the grid. The static TypeInference helpers open the
 * Telerik grids and pass each parameter together with the sequence number supplied by the caller.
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
#line 51 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
using APIServices.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
using System.Linq;

#line default
#line hidden
#nullable disable
#nullable restore
#line 53 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
using Telerik.Blazor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 54 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
using Telerik.Blazor.Components;

#line default
#line hidden
#nullable disable
#nullable restore
#line 55 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
using Telerik.DataSource;

#line default
#line hidden
#nullable disable
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [global::Microsoft.AspNetCore.Components.LayoutAttribute(typeof(CourseLayout))]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/course/{courseId}/overview/{groupId}")]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/course/{courseId}/overview")]
    public partial class CourseOverView : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the page from OverviewVM on every render. Each frame has a fixed sequence number,
        /// and the renderer uses those numbers to match frames between renders, so they must stay
        /// constant and unique at each call site. The early returns mean the nav bar is the only
        /// part that can appear alongside an error or a loader. Error is checked before IsLoading,
        /// so a view model that reports an error while still flagged as loading shows the error
        /// rather than the loader.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // When NavLinks is null the nav bar is left out, but rendering goes on, so the error,
            // loader or grid below still appears.
            if (OverviewVM.NavLinks != null)
            {
                __builder.OpenComponent<global::BelraNo.Client.Shared.Site.NavBarMain>(0);
                __builder.AddComponentParameter(1, "NavLinks", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.Dictionary<string, string>>(OverviewVM.NavLinks));
                __builder.CloseComponent();
            }
            // The error text is placed as plain content in an h2. Returning here skips the grid,
            // so CourseNodes is never read once the view model reports a failure.
            if (OverviewVM.Error != null)
            {
                __builder.OpenElement(2, "h2");
                __builder.AddContent(3, OverviewVM.Error);
                __builder.CloseElement();
                return;
            }
            // While loading, the loader shows the localized "Loading overview" text. The return
            // keeps the grid from binding to data that is only partly loaded.
            if (OverviewVM.IsLoading)
            {
                __builder.OpenComponent<global::BelraNo.Client.Shared.Site.Loader>(4);
                __builder.AddComponentParameter(5, "LoadingText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Loading overview"]));
                __builder.CloseComponent();
                return;
            }
            // Opens three nested divs: the shadowed card, the table-responsive wrapper and the tbl
            // div. All three are closed in reverse order by the three CloseElement calls at the
            // end of the method.
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "border-radius bg-light p-3 p-xl-4 p-xxl-5 mb-4 shadow");
            __builder.OpenElement(8, "h1");
            __builder.AddContent(9, Localizer["Course Overview"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n        ");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "table-responsive");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "tbl");
            // Outer grid over CourseNodesDisplay. The arguments come in pairs of sequence number
            // and value: Data is OverviewVM.CourseNodes, then Groupable, Sortable and Pageable are
            // true, PageSize is 50, FilterMode is FilterMenu and Resizable is true. After those
            // come the toolbar fragment, the column fragment and the detail template. For example,
            // 120 nodes would give three pages holding 50, 50 and 20 rows.
            global::__Blazor.BelraNo.Client.Pages.InnerPage.StudentPages.CourseOverView.TypeInference.CreateTelerikGrid_0<global::APIServices.Models.CourseNodesDisplay>(__builder, 15, 16, OverviewVM.CourseNodes, 17, true, 18, true, 19, true, 20, 50, 21, global::Telerik.Blazor.GridFilterMode.FilterMenu, 22, true, 23, (__builder2) => {
                // The Telerik toolbar spacer fills the free toolbar width, which places the search
                // box after it at the far end of the toolbar.
                __builder2.AddMarkupContent(24, "<span class=\"k-toolbar-spacer\"></span>\r\n                        ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridSearchBox>(25);
                // The search waits for 200 milliseconds without typing before it filters, so a
                // fast typist does not trigger a filter pass on every keystroke.
                __builder2.AddComponentParameter(26, "DebounceDelay", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(200));
                __builder2.CloseComponent();
            }
            , 27, (__builder2) => {
                // Each column binds to a CourseNodesDisplay property by its name as a string. If a
                // property is renamed, the matching Field string here has to change as well, or
                // the column no longer binds.
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(28);
                __builder2.AddComponentParameter(29, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("NodeHierarchyId"));
                __builder2.AddComponentParameter(30, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Hierarchy Id"]));
                __builder2.AddComponentParameter(31, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(32, "\r\n                        ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(33);
                __builder2.AddComponentParameter(34, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CourseNodeId"));
                __builder2.AddComponentParameter(35, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Id"]));
                __builder2.AddComponentParameter(36, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(37, "\r\n                        ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(38);
                // The Title column is the only outer column that does not set Editable, so it
                // keeps the grid's default for that parameter.
                __builder2.AddComponentParameter(39, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("Title"));
                __builder2.AddComponentParameter(40, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Title"]));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(41, "\r\n                        ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(42);
                __builder2.AddComponentParameter(43, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CreateTime"));
                __builder2.AddComponentParameter(44, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Created"]));
                __builder2.AddComponentParameter(45, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(46, "\r\n                        ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(47);
                __builder2.AddComponentParameter(48, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("LastUpdateTime"));
                __builder2.AddComponentParameter(49, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Updated"]));
                __builder2.AddComponentParameter(50, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(51, "\r\n                        ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(52);
                __builder2.AddComponentParameter(53, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("NumberOfPublished"));
                __builder2.AddComponentParameter(54, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Number of published variants"]));
                __builder2.AddComponentParameter(55, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(56, "\r\n                        ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(57);
                // Sorting, grouping and filtering are switched off because the cell shows a button
                // and not the route text that the field holds.
                __builder2.AddComponentParameter(58, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("ManageRoute"));
                __builder2.AddComponentParameter(59, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Manage node"]));
                __builder2.AddComponentParameter(60, "Sortable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.AddComponentParameter(61, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.AddComponentParameter(62, "Groupable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                __builder2.AddComponentParameter(63, "Filterable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                // The template's context is passed as object and cast with as to
                // CourseNodesDisplay. The row's route is copied into a local so that each row's
                // click handler captures its own route string.
                __builder2.AddAttribute(64, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder3) => {
                    string routeString = (context as global::APIServices.Models.CourseNodesDisplay).ManageRoute;
                    __builder3.OpenElement(65, "button");
                    __builder3.AddAttribute(66, "class", "btn btn-sm btn-light");
                    // The callback is created with this as its receiver, so the page re-renders
                    // after goToManage runs. The navigation itself is left to the view model.
                    __builder3.AddAttribute(67, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OverviewVM.goToManage(routeString)));
                    __builder3.AddContent(68, Localizer["Manage"]);
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
            }
            , 69, (courseNodeItem) => (__builder2) => {
                // Detail template for an expanded outer row. It builds a nested grid over that
                // node's ContentDtos with sorting, grouping, paging and the filter menu turned on.
                // No PageSize is passed, so the nested grid uses the Telerik default page size.
                global::__Blazor.BelraNo.Client.Pages.InnerPage.StudentPages.CourseOverView.TypeInference.CreateTelerikGrid_1<global::Marvin.Models.Dtos.ContentDto>(__builder2, 70, 71, courseNodeItem.ContentDtos, 72, true, 73, true, 74, true, 75, global::Telerik.Blazor.GridFilterMode.FilterMenu, 76, (__builder3) => {
                    __builder3.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(77);
                    __builder3.AddComponentParameter(78, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("ContentType"));
                    __builder3.AddComponentParameter(79, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Content type"]));
                    __builder3.AddComponentParameter(80, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(81, "\r\n                                ");
                    __builder3.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(82);
                    __builder3.AddComponentParameter(83, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("ContentVariant"));
                    __builder3.AddComponentParameter(84, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Variant"]));
                    __builder3.AddComponentParameter(85, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(86, "\r\n                                ");
                    __builder3.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(87);
                    __builder3.AddComponentParameter(88, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("PublishStatus"));
                    __builder3.AddComponentParameter(89, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Publish state"]));
                    __builder3.AddComponentParameter(90, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(91, "\r\n                                ");
                    __builder3.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(92);
                    __builder3.AddComponentParameter(93, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CreateTime"));
                    __builder3.AddComponentParameter(94, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Created"]));
                    __builder3.AddComponentParameter(95, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    // The cell shows CreateTime as two-digit day and month, a four-digit year and
                    // 24-hour time with seconds. Sorting and filtering still work on the
                    // underlying CreateTime value, not on this text.
                    __builder3.AddAttribute(96, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder4) => {
                        __builder4.AddContent(97, (context as global::Marvin.Models.Dtos.ContentDto).CreateTime.ToString("dd/MM/yyyy HH:mm:ss"));
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(98, "\r\n                                ");
                    __builder3.OpenComponent<global::Telerik.Blazor.Components.GridColumn>(99);
                    __builder3.AddComponentParameter(100, "Field", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("LastUpdateTime"));
                    __builder3.AddComponentParameter(101, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Localizer["Updated"]));
                    __builder3.AddComponentParameter(102, "Editable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    // Uses the same day-month-year and 24-hour format for LastUpdateTime, so the
                    // two date columns line up when compared side by side.
                    __builder3.AddAttribute(103, "Template", (global::Microsoft.AspNetCore.Components.RenderFragment<object>)((context) => (__builder4) => {
                        __builder4.AddContent(104, (context as global::Marvin.Models.Dtos.ContentDto).LastUpdateTime.ToString("dd/MM/yyyy HH:mm:ss"));
                    }
                    ));
                    __builder3.CloseComponent();
                }
                , 105, (courseContent) => (__builder3) => {
                    // Each expanded content row renders CourseContentView and passes that row's
                    // ContentDto to it as currentContent.
                    __builder3.OpenComponent<global::BelraNo.Client.Shared.CourseContentView>(106);
                    __builder3.AddComponentParameter(107, "currentContent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Marvin.Models.Dtos.ContentDto>(courseContent));
                    __builder3.CloseComponent();
                }
                );
            }
            );
            // The three CloseElement calls close the tbl div, the table-responsive div and the
            // card div, in that order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 149 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
              /// <summary>
              /// Comes from an enclosing cascading authentication provider. It may be null and is
              /// passed to the view model as it is, without being awaited here.
              /// </summary>
              [CascadingParameter]
    Task<AuthenticationState>? AuthenticationState { get; set; }

    /// <summary>
    /// Filled from the route. groupId is only set by the longer route; on the
    /// "/course/{courseId}/overview" route it stays null.
    /// </summary>
    [Parameter] public string? courseId { get; set; }
    [Parameter] public string? groupId { get; set; }

    /// <summary>
    /// Get data from api and load them into the viewmodel
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Runs once when the component is first created. If no access token can be obtained,
        // Redirect sends the browser into the authentication flow, and any other exception
        // propagates.
        try
        {
            // Initialize the view with content from the request endpoint.
            await OverviewVM.InitializeViewModel(courseId, groupId, CourseNodesVM.CurrentNodeId.ToString(), AuthenticationState);
        }
        catch (Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException exception)
        {
            exception.Redirect();
        }
    }

    /// <summary>
    /// Get content from api based on parameters set changed from url
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Runs after OnInitializedAsync and again each time the route parameters change on the
        // same page instance, for example when only groupId changes, so the view model reloads for
        // the new values. This call has no try/catch, so a missing-token exception raised here
        // propagates. CurrentNodeId is read again on each call.
        await OverviewVM.ParametersSetViewModel(courseId, groupId, CourseNodesVM.CurrentNodeId.ToString(), AuthenticationState);
    }
#line default
#line hidden
#nullable disable
        /// <summary>
        /// CourseNodesVM is used only for its CurrentNodeId, which is passed as a string to both
        /// view-model calls.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ICourseNodesViewModel CourseNodesVM { get; set; } = default!;
        /// <summary>
        /// OverviewVM owns all of the page's state, and every render reads from it.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ICourseOverviewViewModel OverviewVM { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IStringLocalizer<CourseOverView> Localizer { get; set; } = default!;
    }
}
namespace __Blazor.BelraNo.Client.Pages.InnerPage.StudentPages.CourseOverView
{
    #line hidden
    /// <summary>
    /// Static helpers that open a TelerikGrid for the item type the caller gives. Each parameter is
    /// paired with its own sequence number, which lets the same helper serve call sites that use
    /// different numbering.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Used for the outer course-node grid. It takes ten parameters, and Data is typed as
        /// object so any collection can be passed.
        /// </summary>
        public static void CreateTelerikGrid_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, object 
#nullable restore
#line 139 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
            Data

#line default
#line hidden
#nullable disable
, int __seq1, bool 
#nullable restore
#line 142 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                Groupable

#line default
#line hidden
#nullable disable
, int __seq2, bool 
#nullable restore
#line 142 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                  Sortable

#line default
#line hidden
#nullable disable
, int __seq3, bool 
#nullable restore
#line 142 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                                       Pageable

#line default
#line hidden
#nullable disable
, int __seq4, int 
#nullable restore
#line 142 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                                                    PageSize

#line default
#line hidden
#nullable disable
, int __seq5, global::Telerik.Blazor.GridFilterMode 
#nullable restore
#line 142 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                                                                                 FilterMode

#line default
#line hidden
#nullable disable
, int __seq6, bool 
#nullable restore
#line 142 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                                                                                                Resizable

#line default
#line hidden
#nullable disable
, int __seq7, global::Microsoft.AspNetCore.Components.RenderFragment 
#nullable restore
#line 144 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                        GridToolBarTemplate

#line default
#line hidden
#nullable disable
, int __seq8, global::Microsoft.AspNetCore.Components.RenderFragment 
#nullable restore
#line 150 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                      GridColumns

#line default
#line hidden
#nullable disable
, int __seq9, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> 
#nullable restore
#line 215 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                 DetailTemplate

#line default
#line hidden
#nullable disable
)
        {
            // Opens the grid and adds the parameters in the order they appear in the signature.
            // Each one uses the sequence number passed with it, so that number has to stay the
            // same from one render to the next.
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikGrid<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", Data);
            __builder.AddComponentParameter(__seq1, "Groupable", Groupable);
            __builder.AddComponentParameter(__seq2, "Sortable", Sortable);
            __builder.AddComponentParameter(__seq3, "Pageable", Pageable);
            __builder.AddComponentParameter(__seq4, "PageSize", PageSize);
            __builder.AddComponentParameter(__seq5, "FilterMode", FilterMode);
            __builder.AddComponentParameter(__seq6, "Resizable", Resizable);
            __builder.AddComponentParameter(__seq7, "GridToolBarTemplate", GridToolBarTemplate);
            __builder.AddComponentParameter(__seq8, "GridColumns", GridColumns);
            __builder.AddComponentParameter(__seq9, "DetailTemplate", DetailTemplate);
            // Closing the component here means nothing more can be added to this grid's frame
            // after this point.
            __builder.CloseComponent();
        }
        /// <summary>
        /// Used for the nested content grid. Unlike the outer helper it takes seven parameters and
        /// passes no PageSize, Resizable or toolbar template.
        /// </summary>
        public static void CreateTelerikGrid_1<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, object 
#nullable restore
#line 44 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                    Data

#line default
#line hidden
#nullable disable
, int __seq1, bool 
#nullable restore
#line 46 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                        Sortable

#line default
#line hidden
#nullable disable
, int __seq2, bool 
#nullable restore
#line 47 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                    Groupable

#line default
#line hidden
#nullable disable
, int __seq3, bool 
#nullable restore
#line 47 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                                Pageable

#line default
#line hidden
#nullable disable
, int __seq4, global::Telerik.Blazor.GridFilterMode 
#nullable restore
#line 47 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                                                    FilterMode

#line default
#line hidden
#nullable disable
, int __seq5, global::Microsoft.AspNetCore.Components.RenderFragment 
#nullable restore
#line 49 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                       GridColumns

#line default
#line hidden
#nullable disable
, int __seq6, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> 
#nullable restore
#line 80 "/app/Client/Pages/InnerPage/StudentPages/CourseOverView.razor"
                                       DetailTemplate

#line default
#line hidden
#nullable disable
)
        {
            // Opens the nested grid with the same pattern as the outer helper, only with fewer
            // parameters.
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikGrid<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", Data);
            __builder.AddComponentParameter(__seq1, "Sortable", Sortable);
            __builder.AddComponentParameter(__seq2, "Groupable", Groupable);
            __builder.AddComponentParameter(__seq3, "Pageable", Pageable);
            __builder.AddComponentParameter(__seq4, "FilterMode", FilterMode);
            __builder.AddComponentParameter(__seq5, "GridColumns", GridColumns);
            __builder.AddComponentParameter(__seq6, "DetailTemplate", DetailTemplate);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
