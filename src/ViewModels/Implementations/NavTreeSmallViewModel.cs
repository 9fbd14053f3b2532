/*
 * Builds and maintains the flat list of tree items for a compact course navigation tree, from a
 * dictionary of course nodes keyed by id. InitializedViewModel stores the callbacks and data,
 * flattens the node hierarchy into ContentItems, selects the current node and marks every item as
 * expanded. ParametersSetViewModel later only moves the selection and expands the path from the
 * selected item up to the top level. Both rely on _courseContents and _contentItems, so
 * InitializedViewModel must run before the other methods. Navigation and menu toggling are handed
 * to callbacks supplied by the caller.
 */
using APIServices.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using BelraNo.Client.ViewModels.Interfaces;
using System.Linq;
using System.Security.Claims;
using TreeItem = APIServices.Models.TreeItem;

namespace BelraNo.Client.ViewModels.Implementations;

public partial class NavTreeSmallViewModel(IJSRuntime JSRuntime) : ObservableObject, INavTreeSmallViewModel
{
    protected IJSRuntime JsRuntime = JSRuntime;
    private int _currentNodeId;
    private string? _error;
    private TreeItem? _selectedItem;
    /// <summary>
    /// Typed as object so any item list can be assigned; InitializedViewModel and extendedTreeItems
    /// each replace it wholesale.
    /// </summary>
    public IEnumerable<object> ExpandedItems { get; set; } = new List<TreeItem>();
    private List<TreeItem> _contentItems = new();
    private Dictionary<int, CourseNodeDto>? _courseContents;
    private List<int>? _visited;

    public Action<int> NavigateToNode { get; set; }
    public EventCallback OnToggleNavNodesMenuButton { get; set; }
    /// <summary>
    /// Forwards to the callback supplied at initialization; a default EventCallback has no delegate
    /// and does nothing when invoked.
    /// </summary>
    public async Task ToggleNavNodesMenu()
    {
        await OnToggleNavNodesMenuButton.InvokeAsync();
    }

    public string? Error
    {
        get => _error;
        set => SetProperty(ref _error, value);
    }

    public TreeItem? SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    public List<TreeItem> ContentItems
    {
        get => _contentItems;
        set => SetProperty(ref _contentItems, value);
    }
    public Dictionary<int, CourseNodeDto>? CourseContents
    {
        get => _courseContents;
        set => SetProperty(ref _courseContents, value);
    }

    public List<int>? Visited
    {
        get => _visited;
        set => SetProperty(ref _visited, value);
    }


    /// <summary>
    /// Treats the first entry the dictionary enumerates as the root and emits only its descendants,
    /// not the root itself. Each direct child of the root gets Parent set to null on the shared
    /// DTO, so its tree item has no parent id and sits at the top level.
    /// </summary>
    private List<TreeItem> getTreeViewData()
    {
        var returnValue = new List<TreeItem>();
        var rootContent = _courseContents.FirstOrDefault().Value;
        if (rootContent is null)
        {
            // Sets the backing field directly, so no property-change notification is raised here.
            _error = "No Root content found.";
            return new List<TreeItem>();
        }

        foreach (var child in rootContent!.Children)
        {
            _courseContents[child].Parent = null;
            returnValue.AddRange(rec_getTreeViewData(_courseContents[child], 1));
        }

        return returnValue;
    }

    /// <summary>
    /// Returns the subtree in post-order, with all descendants first and the node itself last.
    /// Depth is 1 for root children, and items below depth 3 start expanded: with root→A→B→C, A (1)
    /// and B (2) are expanded and C (3) is not.
    /// </summary>
    private List<TreeItem> rec_getTreeViewData(CourseNodeDto courseContent, int depth)
    {
        var returnValue = new List<TreeItem>();
        var haschild = false;
        foreach (var child in courseContent.Children)
        {
            returnValue.AddRange(rec_getTreeViewData(_courseContents[child], depth + 1));
            haschild = true;
        }

        returnValue.Add(Content2TreeItem(courseContent, haschild, depth < 3));
        return returnValue;
    }

    /// <summary>
    /// Icon is folder for nodes with children and exe otherwise; isPublished is true if any of the
    /// node's contents has Published status.
    /// </summary>
    private TreeItem Content2TreeItem(CourseNodeDto content, bool hasChildren, bool expanded)
    {
        return new TreeItem
        {
            Id = content.CourseNodeId,
            Text = content.Title,
            ParentIdValue = content.Parent,
            HasChildren = hasChildren,
            IsFinished = content.Finished,
            Icon = hasChildren ? "folder" : "exe",
            Expanded = expanded,
            isPublished = content.ContentDtos.Exists(x => x.PublishStatus == Marvin.Models.Constants.PublishStatusValues.Published)
        };
    }

    /// <summary>
    /// Linear scan of _contentItems: if several items share the id the last one wins, and null is
    /// returned when none matches.
    /// </summary>
    private TreeItem getTreeItemById(int nodeId)
    {
        TreeItem retTreeItem = null;
        _contentItems.ForEach(treeItem =>
        {
            if (treeItem.Id == nodeId)
            {
                retTreeItem = treeItem;
            }
        });
        return retTreeItem;
    }


    /// <summary>
    /// true makes every item expanded and false collapses all; either way _contentItems is then
    /// swapped for a new list instance holding the same items.
    /// </summary>
    public void extendedTreeItems(bool extended)
    {
        if (extended)
        {
            ExpandedItems = _contentItems;
        }
        else
        {
            ExpandedItems = new List<TreeItem>();
        }
        _contentItems = new List<TreeItem>(_contentItems);
    }

    /// <summary>
    /// Walks from the item up through ParentIdValue, setting each item's Expanded flag to whether
    /// it has children, so leaves stay unexpanded. Recursion ends at a top-level item, whose parent
    /// was cleared in getTreeViewData.
    /// </summary>
    private void expandToItem(TreeItem item)
    {
        var index = _contentItems.IndexOf(item);
        _contentItems[index].Expanded = _contentItems[index].HasChildren;
        if (item.ParentIdValue is not null)
        {
            expandToItem(_contentItems.Find(tItem => tItem.Id == item.ParentIdValue));
        }
    }

    /// <summary>
    /// Stores every argument, then builds the items before looking up the selection, because
    /// getTreeItemById searches _contentItems.
    /// </summary>
    public async Task InitializedViewModel(Action<int> navigateToNode, Dictionary<int, CourseNodeDto> courseContents,
        int currentNodeId, string? error, List<int>? visited, EventCallback onToggleNavNodesMenuButton)
    {
        NavigateToNode = navigateToNode;
        _courseContents = courseContents;
        _currentNodeId = currentNodeId;
        _error = error;
        _visited = visited;
        OnToggleNavNodesMenuButton = onToggleNavNodesMenuButton;

        _contentItems = getTreeViewData();
        _selectedItem = getTreeItemById(_currentNodeId);
        ExpandedItems = _contentItems;

        // Task.Delay(0) completes at once; the method has no other awaited work.
        await Task.Delay(0);
    }

    /// <summary>
    /// Uses only currentNodeId; the other arguments are ignored and the items built by
    /// InitializedViewModel are reused.
    /// </summary>
    public async Task ParametersSetViewModel(Action<int> navigateToNode, Dictionary<int, CourseNodeDto> courseContents,
        int currentNodeId, string? error, List<int>? Visited, EventCallback OnToggleNavNodesMenuButton)
    {
        _currentNodeId = currentNodeId;
        _selectedItem = getTreeItemById(_currentNodeId);
        expandToItem(_selectedItem!);
        // Gives _contentItems a new list instance with the same items after the Expanded flags
        // have changed.
        _contentItems = new List<TreeItem>(_contentItems);
        await Task.Delay(0);
    }
}
