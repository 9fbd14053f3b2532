/*
 * Loads a course's published nodes into a bindable list for a course overview page and builds the
 * localized navigation links shown beside it. A page calls InitializeViewModel first. It reads the
 * role claim, builds the links, checks that the course exists, fetches the published nodes and
 * turns each one into a display row with a count of published variants and a manage route. Later
 * route changes go through ParametersSetViewModel, which reloads only when the course id differs
 * from the stored one. Both paths share the stored group id and role through createCourseNavLinks.
 */
using APIServices.Interfaces;
using APIServices.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using BelraNo.Client.ViewModels.Interfaces;
using System.Security.Claims;
using Telerik.Blazor.Components;
using Serilog;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class CourseOverviewViewModel : ObservableObject, ICourseOverviewViewModel
    {
        private readonly ICourseApi _courseApi;
        private readonly ICourseNodeApi _courseNodeApi;
        private readonly NavigationManager _navigationManager;
        private readonly IStringLocalizer<CourseOverView> _localizer;
        /// <summary>
        /// Static, so all instances share one logger, tagged with this class as its source context.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<CourseOverviewViewModel>();

        private bool _isLoading;

        /// <summary>
        /// Replaced on each load by the dictionary of published nodes. Only its values are used to
        /// build CourseNodes.
        /// </summary>
        public Dictionary<int, CourseNodeDto> courseContents { get; set; } = new Dictionary<int, CourseNodeDto>();
        private List<CourseNodesDisplay> _courseNodes = new List<CourseNodesDisplay>();
        private string _courseId;
        private string _groupId;
        /// <summary>
        /// Set from the role claim during initialization and reused by ParametersSetViewModel. It
        /// keeps the enum's default value when the claim is missing or unparseable, because
        /// Enum.TryParse writes the default on failure.
        /// </summary>
        private UserRole userRole;

        private string _error;

        public CourseOverviewViewModel(ICourseApi courseApi, ICourseNodeApi courseNodeApi, 
            NavigationManager navigationManager, IStringLocalizer<CourseOverView> localizer)
        {
            _courseApi = courseApi;
            _courseNodeApi = courseNodeApi;
            _navigationManager = navigationManager;
            _localizer = localizer;
        }

        public Dictionary<string, string> NavLinks { get; set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public TelerikNotification NotificationToast { get; set; }

        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        public List<CourseNodesDisplay> CourseNodes
        {
            get { return _courseNodes; }
            // SetProperty compares lists by reference, so adding to or clearing the same list
            // raises no change notification.
            set { SetProperty(ref _courseNodes, value); }
        }

        /// <summary>
        /// Navigates to the given route, such as a row's ManageRoute.
        /// </summary>
        public void goToManage(string route)
        {
            _navigationManager.NavigateTo(route);
        }

        /// <summary>
        /// Only checks that the course exists and does not keep it. A missing course sets Error,
        /// but the caller still goes on to load the nodes.
        /// </summary>
        private async Task setupCourse(int courseId)
        {
            var course = await _courseApi.GetCourse(courseId);
            if (course is null)
            {
                Error = "Course Not Found.";
                _logger.Information("Error: Client/ViewModels/CourseViewModel.cs; Function: InitializeViewModel(); 'Course is null'");
            }
        }
        /// <summary>
        /// Keys are localized labels and values are routes. A node id of "0" becomes empty, so
        /// course "5", node "0" and group "7" give the Chapters link "/course/5/node//7". The
        /// routes read the _groupId field, so it must be set before this runs. Two labels that
        /// localize to the same text would throw on a duplicate key.
        /// </summary>
        void createCourseNavLinks(string courseId, string nodeId, UserRole userRole)
        {
            if (nodeId == "0")
            {
                nodeId = "";
            }
            NavLinks = new Dictionary<string, string>
            {
                { _localizer["Statistics"], "/courses/" + courseId + "/statistics/" + _groupId },
                { _localizer["Chapters"], $"/course/{courseId}/node/{nodeId}/{_groupId}" },
                { _localizer["Sections overview"], "/course/" + courseId + "/sections-overview/" + _groupId },
            };
            // Relies on the numeric order of UserRole values. Faculty and every higher role get
            // the two extra links.
            if (userRole >= UserRole.Faculty)
            {
                NavLinks.Add((_localizer["Node Overview"]), "/course/" + courseId + "/overview/" + _groupId);
                NavLinks.Add((_localizer["Tree View"]), "/course/" + courseId + "/tree-view/node/" + _groupId);
            }
        }

        public async Task InitializeViewModel(string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState)
        {
            IsLoading = true;
            // An error of an earlier course does not carry over to this one.
            Error = null;
            _courseId = courseId;
            _groupId = groupId;

            // Yields null when the user has no role claim. Enum.TryParse then fails and userRole
            // keeps its default value.
            var claim = (await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value;
            Enum.TryParse(claim, true, out userRole);

            try
            {
                // The links are built before any parsing or API call, so they are present even
                // when loading fails.
                createCourseNavLinks(courseId, nodeId, userRole);
                // Roles below Faculty are sent to "/user", but the method keeps going and still
                // loads the course nodes.
                if (userRole < UserRole.Faculty)
                {
                    _navigationManager.NavigateTo("/user");
                }
                // A non-numeric courseId throws here; the catch logs it and sets Error.
                int courseIdInt = int.Parse(courseId);
                await setupCourse(courseIdInt);
                courseContents = await _courseNodeApi.GetPublishedCourseNodes(courseIdInt);

                var courseNodes = courseContents.Values.ToList();
                // The list is emptied first, so calling this again for another course drops the
                // earlier course's entries.
                CourseNodes.Clear();
                foreach (var node in courseNodes)
                {
                    // NumberOfPublished counts distinct ContentVariant values among published
                    // contents. For example, published contents with variants A, A and B give 2.
                    // For course 5 and node 12, ManageRoute is "/course/5/manage/node/12".
                    CourseNodes.Add(new CourseNodesDisplay
                    {
                        CourseNodeId = node.CourseNodeId,
                        Title = node.Title,
                        ContentDtos = node.ContentDtos,
                        CreateTime = node.CreateTime,
                        LastUpdateTime = node.LastUpdateTime,
                        NodeHierarchyId = node.NodeHierarchyId,
                        NumberOfPublished = node.ContentDtos.Where(x => x.PublishStatus == PublishStatusValues.Published).Select(x => x.ContentVariant).Distinct().Count(),
                        ManageRoute = $"/course/{courseIdInt}/manage/node/{node.CourseNodeId}"
                    });

                }
                // A new list instance makes SetProperty see a change and notify the view. The
                // in-place Clear and Add above raise no notification.
                CourseNodes = new List<CourseNodesDisplay>(CourseNodes);
                IsLoading = false;

            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to load course");
                Error = "Something went wrong";
                IsLoading = false;
            }
        }
        /// <summary>
        /// A full reload happens only when the course id changes; group or node changes only
        /// rebuild the links, with the new group.
        /// </summary>
        public async Task ParametersSetViewModel(string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState)
        {
            // On the first call _courseId is null, so any course id triggers a full
            // initialization.
            if (courseId != _courseId)
            {
                await InitializeViewModel(courseId, groupId, nodeId, authenticationState);
            }
            _groupId = groupId;
            // After a reload the links are built a second time, now with the just-stored group id.
            createCourseNavLinks(courseId, nodeId, userRole);
        }
    }

}
