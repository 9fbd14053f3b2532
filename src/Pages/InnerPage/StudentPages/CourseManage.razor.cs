/*
 * Code-behind for a Blazor page that manages a course node, reached by a route with or without a
 * node id. It hands the route values and authentication state to the injected view model on first
 * load and again whenever parameters change. It then sets the page title from the node's name when
 * the node id parses as an integer. A flag switches the left navigation menu's CSS class.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.ViewModels;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;



namespace BelraNo.Client.Pages.InnerPage.StudentPages
{
    [Authorize]
    [Route("/course/{courseId}/manage/node/{nodeId}")]
    [Route("/course/{courseId}/manage/node/")]
    [Layout(typeof(CourseLayout))]
    public partial class CourseManage
    {
        [Inject] private IManageCourseViewModel ManageCourseVM { get; set; }
        [Inject] private IStringLocalizer<CourseManage> Localizer { get; set; }

        [CascadingParameter] public Task<AuthenticationState> AuthenticationState { get; set; }

        [Parameter] public string courseId { get; set; }
        [Parameter] public string nodeId { get; set; }
        /// <summary>
        /// Starts collapsed: true yields an empty class, false yields "show".
        /// </summary>
        bool collapseNavLeftMenu = true;
        private string title = "";

        private string NavLeftMenuCssClass
        {
            get
            {
                return this.collapseNavLeftMenu ? "" : "show";
            }
        }

        protected void ToggleNavLeftMenuButton()
        {
            this.collapseNavLeftMenu = !this.collapseNavLeftMenu;
            return;
        }

        protected async override Task OnInitializedAsync()
        {
            try
            {
                await ManageCourseVM.InitializeViewModel(courseId, nodeId, AuthenticationState);
            }
            catch (AccessTokenNotAvailableException ex)
            {
                // Redirect sends the user to sign in when no access token is available; execution
                // then continues to the title lookup below.
                ex.Redirect();
            }
            // On the route without a node id, nodeId is null, so TryParse fails and the title
            // stays empty.
            if (int.TryParse(nodeId, out var parsedNodeId))
                title = await ManageCourseVM.GetNodeName(parsedNodeId);
        }

        protected override async Task OnParametersSetAsync()
        {
            await ManageCourseVM.ParametersSetViewModel(courseId, nodeId, AuthenticationState);
            // A missing or non-numeric nodeId, such as "abc", leaves the title from the previous
            // node unchanged.
            if (int.TryParse(nodeId, out var parsedNodeId))
                title = await ManageCourseVM.GetNodeName(parsedNodeId);
        }
    }
}
