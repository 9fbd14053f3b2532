/*
 * Builds the list of a course's top-level sections for a sections page, after checking that the
 * signed-in user may access the course. It also keeps navigation links and a route to open a
 * section's node. InitializeViewModel reads the user id and role claims, builds the links and asks
 * the access API. Only when access is allowed does it fetch the published nodes, find the node
 * without a parent and turn each of that node's children into a SectionItem with an empty chapter
 * list. Exceptions are logged, and IsLoading is cleared either way. ParametersSetViewModel reuses
 * the stored course id and role on later route changes.
 */
using APIServices.Interfaces;
using APIServices.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using BelraNo.Client.ViewModels.Interfaces;
using System.Security.Claims;
using Serilog;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class CourseSectionsViewModel : ObservableObject, ICourseSectionsViewModel
    {
        private readonly ICourseNodeApi _courseNodeApi;
        private readonly IUserCourseApi _userCourseApi;
        private readonly NavigationManager _navigationManager;
        private readonly IStringLocalizer<CourseSections> _localizer;
        private static readonly ILogger _logger = Log.ForContext<CourseSectionsViewModel>();

        private string _courseId;
        private string _groupId;
        private string _nodeId;
        /// <summary>
        /// Parsed from the user id claim on each initialization and sent to the access check.
        /// </summary>
        private int userId;
        private bool _isLoading;
        public CourseSectionsViewModel(ICourseNodeApi courseNodeApi, IUserCourseApi userCourseApi, 
            NavigationManager navigationManager, IStringLocalizer<CourseSections> localizer)
        {
            _courseNodeApi = courseNodeApi;
            _userCourseApi = userCourseApi;
            _navigationManager = navigationManager;
            _localizer = localizer;
        }
        public Dictionary<string, string> NavLinks { get; set; }
        /// <summary>
        /// Holds the role parsed at initialization. ParametersSetViewModel passes it on when the
        /// links are rebuilt.
        /// </summary>
        public UserRole userRole { get; set; }
        public Dictionary<int, CourseNodeDto> courseNodesDict { get; set; }
        /// <summary>
        /// Null until the first load that passes the access check. Each such load replaces it with
        /// a new list.
        /// </summary>
        public List<SectionItem> sections { get; set; }

        private string _error;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }
        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }
        /// <summary>
        /// Uses the stored course and group ids. For example, course "5", node "12" and group "7"
        /// give "/course/5/node/12/7".
        /// </summary>
        public void navigateToFirstNodeInSection(string nodeId)
        {
            string route = $"/course/{_courseId}/node/{nodeId}/{_groupId}";
            _navigationManager.NavigateTo(route);
        }

        /// <summary>
        /// Same links as the overview page. Node id "0" becomes empty, and Faculty and higher roles
        /// get two more entries. _groupId must be set before this is called.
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
            _error = null;

            try
            {
                _courseId = courseId;
                _groupId = groupId;
                _nodeId = nodeId;
                // A missing user id claim passes null to int.Parse, which throws. The catch then
                // logs it and nothing is loaded.
                userId = int.Parse((await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId")?.Value);

                var claim = (await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value;
                // The local userRole shadows the property. On a failed parse it holds the enum's
                // default, which is then copied into the property.
                Enum.TryParse(claim, true, out UserRole userRole);
                this.userRole = userRole;
                createCourseNavLinks(courseId, _nodeId, this.userRole);
                (bool allowed, string error) = await _userCourseApi.GetUserAllowedAccess(userId, int.Parse(_courseId), _groupId != null ? int.Parse(_groupId) : null);
                if (!allowed)
                {
                    // The API's reason is kept as the error, and sections are left as they were.
                    _error = error;
                }
                else
                {
                    sections = new();
                    courseNodesDict = await _courseNodeApi.GetPublishedCourseNodes(int.Parse(courseId));

                    // The root is the first node with no parent. Without one, sections stays an
                    // empty list.
                    var courseRoot = courseNodesDict.Values.FirstOrDefault(x => x.Parent == null);
                    if (courseRoot != null)
                    {
                        foreach (int childId in courseRoot.Children)
                        {
                            // A child id missing from the dictionary throws KeyNotFoundException,
                            // which ends the loop. Sections then keeps only the items added before
                            // it.
                            CourseNodeDto child = courseNodesDict[childId];
                            SectionItem sectionItem = new()
                            {
                                Title = child.Title,
                                Node = child,
                                Chapters = new List<ChapterItem>()
                            };
                            sections.Add(sectionItem);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to load sections");
            }
            // Runs after the try and the catch, so loading always ends, even after an exception.
            IsLoading = false;
        }
        public async Task ParametersSetViewModel(string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState)
        {
            // Only a course change reloads; a new group or node id only rebuilds the links and the
            // route to a section's first node.
            if (_courseId != courseId)
            {
                await InitializeViewModel(courseId, groupId, nodeId, authenticationState);
            }
            // Stored after any reload so that later links and navigateToFirstNodeInSection use the
            // new group and node.
            _groupId = groupId;
            _nodeId = nodeId;
            createCourseNavLinks(courseId, _nodeId, userRole);
        }
    }

}
