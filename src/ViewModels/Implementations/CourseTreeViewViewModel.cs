/*
 * Drives a tree view of a course's published nodes, with an optional detail window for one node.
 * InitializeViewModel reads the user and role from the authentication state, builds the navigation
 * links and loads the nodes. It wraps them in a CourseContentService and selects either the
 * route's node, opening the window, or the root. ParametersSetViewModel reloads only when the
 * course id changes and otherwise just moves the selection. closeModal and navigateToNode change
 * the route, so the page calls ParametersSetViewModel again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Serilog;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Classes;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class CourseTreeViewViewModel : ObservableObject, ICourseTreeViewViewModel
    {
        private static readonly ILogger _logger = Log.ForContext<CourseTreeView>();
        private readonly ICourseNodeApi _courseNodeApi;
        private readonly IUserCourseApi _userCourseApi;
        private readonly NavigationManager _navigationManager;
        private readonly IStringLocalizer<CourseTreeView> _localizer;

        /// <summary>
        /// Route values kept as strings. _courseId decides in ParametersSetViewModel whether to
        /// reload, and _groupId is appended to every link.
        /// </summary>
        private string _courseId;
        private string _groupId;
        private bool _isLoading = true;

        private CourseNodeDto _selectedContentNode;
        private LinkedListNode<int> _selectedItemNode;
        /// <summary>
        /// Ids of nodes the user has visited. The list is empty until loaded and keeps its earlier
        /// contents if that load fails.
        /// </summary>
        private List<int> _visited = new List<int>();
        private bool _showModal;

        public Dictionary<int, CourseNodeDto> CourseContents { get; set; } = new Dictionary<int, CourseNodeDto>();

        public CourseTreeViewViewModel(ICourseNodeApi courseNodeApi, IUserCourseApi userCourseApi, NavigationManager navigationManager, IStringLocalizer<CourseTreeView> localizer)
        {
            _courseNodeApi = courseNodeApi;
            _userCourseApi = userCourseApi;
            _navigationManager = navigationManager;
            _localizer = localizer;
        }
    

        public int userId { get; set; }

        public UserRole userRole { get; set; }

        public CourseNavTreeLargeModel Root { get; set; }

        public CourseNodeDto RootContent { get; set; }

        public CourseNodesItemView ContentBoxRef { get; set; }

        /// <summary>
        /// Built from CourseContents in InitializeViewModel. Its CourseNodeStack is searched by
        /// node id to get SelectedItemNode.
        /// </summary>
        private CourseContentService _courseService { get; set; }

        public Dictionary<string, string> NavLinks { get; set; }
        
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        public CourseNodeDto SelectedContentNode
        {
            get => _selectedContentNode;
            set => SetProperty(ref _selectedContentNode, value); // Handles change notification
        }

        public LinkedListNode<int> SelectedItemNode
        {
            get => _selectedItemNode;
            set => SetProperty(ref _selectedItemNode, value);
        }

        public List<int> Visited 
        {
            get => _visited;
            set => SetProperty(ref _visited, value);
        }
        public bool ShowModal
        {
            get => _showModal;
            set => SetProperty(ref _showModal, value);
        }
        /// <summary>
        /// Navigates to the tree view without a node id, so ParametersSetViewModel receives a null
        /// nodeId and closes the window.
        /// </summary>
        public void closeModal()
        {
            _navigationManager.NavigateTo("/course/" + _courseId + "/tree-view/node/" + _groupId,
                false);
        }

        public void navigateToNode(int nextNodeId)
        {
            _navigationManager.NavigateTo($"/course/{_courseId}/tree-view/node/{nextNodeId}/{_groupId}", false);
        }
        
        /// <summary>
        /// Reads _groupId, so callers must set it first. A node id of "0" becomes empty. Example:
        /// course "5" and group "2" give a Chapters link of /course/5/node//2.
        /// </summary>
        private void createCourseNavLinks(string courseId, string nodeId, UserRole userRole)
        {
            if (nodeId == "0")
                nodeId = "";

            NavLinks = new Dictionary<string, string>()
            {
                { _localizer["Statistics"], "/courses/" + courseId + "/statistics/"+_groupId },
                { _localizer["Chapters"], $"/course/{courseId}/node/{nodeId}/{_groupId}" },
                { _localizer["Sections overview"], "/course/" + courseId + "/sections-overview/"+_groupId },
                { _localizer["Tree View"], "/course/" + courseId + "/tree-view/node/"+_groupId },
            };
        }

        public async Task InitializeViewModel(string courseId, string groupId, string nodeId, string currentCourseNode,
            Task<AuthenticationState> authenticationState)
        {
            IsLoading = true;
            try
            {
                _courseId = courseId;
                _groupId = groupId;
                AuthenticationState authState = await authenticationState;
                // Without a user-id claim, int.Parse receives null and throws, which ends in the
                // outer catch.
                userId = int.Parse(authState.User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId")
                    ?.Value);
                Enum.TryParse((await authenticationState).User.Claims
                    .FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value, true, out UserRole role);
                userRole = role;
                createCourseNavLinks(courseId, currentCourseNode, userRole);
                CourseContents = await _courseNodeApi.GetPublishedCourseNodes(int.Parse(courseId));
                _courseService = new CourseContentService(CourseContents, true, false);
                // Takes the first node without a parent as the root. If there is none, RootContent
                // keeps its earlier value.
                foreach (KeyValuePair<int, CourseNodeDto> node in CourseContents.Where(x => x.Value.Parent == null))
                {
                    RootContent = node.Value;
                    break;
                }

                
                if (nodeId != null)
                {
                    // An id missing from CourseContents throws at the lookup below and lands in
                    // the outer catch.
                    var id = int.Parse(nodeId);
                    SelectedContentNode = CourseContents[id];
                    SelectedItemNode = _courseService.CourseNodeStack.Find(id);
                    ShowModal = true;
                }
                else
                {
                    SelectedContentNode = RootContent;
                    SelectedItemNode = _courseService.CourseNodeStack.Find(RootContent.CourseNodeId);
                }

                try
                {
                    // A failure here is only logged, so the rest of the load still finishes.
                    Visited = await _userCourseApi.GetVisitedContent(userId, int.Parse(courseId));
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Could not get visited content.");
                }

                IsLoading = false;
            }
            catch (Exception e)
            {
                // A failure in any earlier step is logged and skips the line that clears
                // IsLoading.
                _logger.Error(e, "Failed to load course");
            }
        }
        
        public async Task ParametersSetViewModel(string courseId, string groupId, string nodeId, string currentCourseNode, Task<AuthenticationState> authenticationState)
        {
            // Only a change of course reloads the data. A change of group alone just updates the
            // selection and the links. A node the course does not publish opens no window.
            if (_courseId != courseId)
            {
                await InitializeViewModel(courseId, groupId, nodeId, currentCourseNode, authenticationState);
            }
            else
            {
                _groupId = groupId;
                if (nodeId != null && CourseContents.ContainsKey(int.Parse(nodeId)))
                {
                    var id = int.Parse(nodeId);
                    SelectedContentNode = CourseContents[id];
                    SelectedItemNode = _courseService.CourseNodeStack.Find(id);
                    ShowModal = true;
                }
                else
                {
                    ShowModal = false;
                }
            }

            // Rebuilt on every call so the links follow the current group and node.
            createCourseNavLinks(courseId, currentCourseNode, userRole);

        }
    }
}
