/*
 * Defines the view model for a course navigation tree. It builds the tree from string route
 * values, including currentCourseNode, and keeps a node map, a root, the selected node and its
 * linked-list position. Visited node ids and a modal flag are part of its state, and
 * navigateToNode moves to another node by its int id.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using BelraNo.Client.Shared;

namespace BelraNo.Client.ViewModels.Interfaces;

public interface ICourseTreeViewViewModel
{
    CourseNodesItemView ContentBoxRef { get; set; }
    Dictionary<string, string> NavLinks { get; set; }
    Dictionary<int, CourseNodeDto> CourseContents { get; set; }
    bool IsLoading { get; set; }
    CourseNavTreeLargeModel Root { get; set; }
    CourseNodeDto RootContent { get; set; }
    CourseNodeDto SelectedContentNode { get; set; }
    LinkedListNode<int> SelectedItemNode { get; set; }
    int userId { get; set; }
    List<int> Visited { get; set; }
    bool ShowModal { get; set; }

    void closeModal();
    Task InitializeViewModel(string courseId, string groupId, string nodeId, string currentCourseNode, Task<AuthenticationState> authenticationState);
    Task ParametersSetViewModel(string courseId, string groupId, string nodeId, string currentCourseNode, Task<AuthenticationState> authenticationState);
    void navigateToNode(int nextNodeId);
}
