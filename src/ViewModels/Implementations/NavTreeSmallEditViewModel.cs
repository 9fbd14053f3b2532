/*
 * Keeps a flat list of tree items in step with a dictionary of course nodes keyed by id, and edits
 * both together as the user adds, deletes, drags or fills nodes with generated text.
 * InitializeViewModel must run first: it stores the dictionary, course id and callbacks from the
 * hosting component, builds the context menus, and flattens the dictionary into the item list
 * starting from its first entry. Context-menu commands go through clickHandler to addNode,
 * deleteNode or updateNode, which call the node API at once. Drag-and-drop moves only change local
 * state and clear TreeUnchanged until saveChangesToTree sends the whole arrangement. Several edits
 * end with RefreshTree, which swaps in a new list reference.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using APIServices.Models;
using AutoMapper;
using Blazored.LocalStorage;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Classes;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Implementations;

/// <summary>
/// Each injected service is copied into a field below, and the observable properties raise change
/// notifications through ObservableObject's SetProperty.
/// </summary>
public class NavTreeSmallEditViewModel(
    IJSRuntime jSRuntime,
    ICourseNodeApi courseNodeApi,
    IMapper mapper,
    IStringLocalizer<CourseNavTreeSmallEdit> localizer,
    ICourseApi courseAPI,
    NavigationManager navigationManager)
    : ObservableObject, INavTreeSmallEditViewModel
{
    protected IJSRuntime JsRuntime = jSRuntime;

    private readonly ICourseApi _courseAPI = courseAPI;

    private readonly ICourseNodeApi _courseNodeApi = courseNodeApi;

    private readonly IMapper _mapper = mapper;

    private readonly IStringLocalizer<CourseNavTreeSmallEdit> _localizer = localizer;

    private readonly NavigationManager _navigationManager = navigationManager;
    /// <summary>
    /// Built in post-order by rec_getTreeViewData, so a node's descendants come before it. Later
    /// inserts place items relative to a sibling or the parent.
    /// </summary>
    private List<TreeItem> _contentItems = [];

    private string _error;

    private bool _isLoading;

    /// <summary>
    /// moveNode sets it false. saveChangesToTree skips the request while it is true and resets it
    /// before sending.
    /// </summary>
    private bool _treeUnchanged = true;

    /// <summary>
    /// Starts true, but InitializeViewModel writes false to the field directly, without a change
    /// notification.
    /// </summary>
    private bool _showAISettingsPopup = true;

    private AiSettings _aiSettings;
    private TreeItem _selectedItem;
    private string _courseGeneratePrompt;
    /// <summary>
    /// InitializeViewModel stores the caller's dictionary itself, not a copy, so edits to node DTOs
    /// and Children lists here also change the host's dictionary. Children holds child ids in
    /// order, and PreviousSiblingId and NextSiblingId link siblings, with 0 meaning none.
    /// </summary>
    private Dictionary<int, CourseNodeDto> _courseContents;
    private List<int> _visited;

    /// <summary>
    /// Set by showContextMenu before the menu opens. Every command in clickHandler, and deleteNode,
    /// acts on this item rather than on SelectedItem.
    /// </summary>
    public TreeItem LastClickedItem { get; set; } = new();
    /// <summary>
    /// Either the item list itself, meaning everything is expanded, or an empty list, as set by
    /// extendedTreeItems, InitializeViewModel and GenerateWithAI.
    /// </summary>
    public IEnumerable<object> ExpandedItems { get; set; } = new List<TreeItem>();
    /// <summary>
    /// Supplied by the host in InitializeViewModel. Invoking it before then throws, because the
    /// delegate is still null.
    /// </summary>
    public Action<int> NavigateToNode { get; set; }
    /// <summary>
    /// Parsed with int.Parse for every API call, so a non-numeric id throws FormatException.
    /// ParametersSetViewModel compares it to decide whether to rebuild.
    /// </summary>
    public string _courseId { get; set; }
    public int _currentNodeId { get; set; }
    public EventCallback OnToggleNavNodesMenuButton { get; set; }
    public EventCallback<(string message, string type)> _showNotificationToast { get; set; }

    public async Task ToggleNavNodesMenu()
    {
        await OnToggleNavNodesMenuButton.InvokeAsync();
    }

    public string Error
    {
        get => _error;
        set => SetProperty(ref _error, value);
    }


    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    public bool TreeUnchanged
    {
        get => _treeUnchanged;
        set => SetProperty(ref _treeUnchanged, value);
    }

    public AiSettings AiSettings
    {
        get => _aiSettings;
        set => SetProperty(ref _aiSettings, value);
    }

    public bool ShowAISettingsPopup
    {
        get => _showAISettingsPopup;
        set => SetProperty(ref _showAISettingsPopup, value);
    }

    public TreeItem SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    public string CourseGeneratePrompt
    {
        get => _courseGeneratePrompt;
        set => SetProperty(ref _courseGeneratePrompt, value);
    }

    public List<TreeItem> ContentItems
    {
        get => _contentItems;
        set => SetProperty(ref _contentItems, value);
    }

    public Dictionary<int, CourseNodeDto> CourseContents
    {
        get => _courseContents;
        set => SetProperty(ref _courseContents, value);
    }

    public List<int> Visited
    {
        get => _visited;
        set => SetProperty(ref _visited, value);
    }

    /// <summary>
    /// Unlike the properties above, these three raise no change notification when set.
    /// </summary>
    public string ConfirmText { get; set; }
    public string ConfirmTitle { get; set; }
    public bool ConfirmWindow { get; set; }
    /// <summary>
    /// Static, so all instances share it, and each InitializeViewModel call replaces it for every
    /// instance with texts from that instance's localizer.
    /// </summary>
    public static List<ContextMenuItem> NewNodePositionMenu { get; set; }
    public List<ContextMenuItem> EditNodeCommandsMenu { get; set; }

    /// <summary>
    /// showContextMenu calls ShowAsync on it, so it must be assigned before the first right-click.
    /// </summary>
    public TelerikContextMenu<ContextMenuItem> ContextMenu { get; set; }

    // Add an EventCallback for when the course contents change:
    public EventCallback<Dictionary<int, CourseNodeDto>> CourseContentsChanged { get; set; }

    /// <summary>
    /// Records the item before opening the menu so the chosen command applies to it. The menu opens
    /// at the pointer's viewport coordinates.
    /// </summary>
    public async Task showContextMenu(MouseEventArgs e, TreeItem item)
    {
        LastClickedItem = item;
        await ContextMenu.ShowAsync(e.ClientX, e.ClientY);
    }

    /// <summary>
    /// Dispatches on the chosen menu item's CommandName. A name that matches none of these branches
    /// does nothing.
    /// </summary>
    public async Task clickHandler(ContextMenuItem item)
    {
        if (item.CommandName == "delete")
        {
            // Only leaves may be deleted. HasChildren is read from the tree item, so addNode,
            // deleteNode and moveNode must keep it current.
            if (LastClickedItem.HasChildren)
            {
                await _showNotificationToast.InvokeAsync(
                    (_localizer["Cannot delete node with children"], "error"));
            }
            else
            {
                // Deletion waits for confirmation: this only opens the dialog, and deleteNode runs
                // later against the same LastClickedItem.
                ConfirmText = "You are about to delete " + LastClickedItem.Text + ", are you sure?";
                openConfirmWindow();
            }
        }
        else if (item.CommandName == "newChild")
        {
            await addNode(LastClickedItem.Id);
        }
        else if (item.CommandName == "createWithAI")
        {
            var id = LastClickedItem.Id;
            // Text is generated from the node title and becomes the node's content through
            // updateNode. The tree list itself is not touched.
            var generatedText = await _courseAPI.GenerateNodeContent(LastClickedItem.Text, ContentType.Text);
            await updateNode(id, generatedText);
        }
        else if (item.CommandName == "newSiblingBefore")
        {
            // A null or 0 parent id marks the root, which gets no siblings.
            if (LastClickedItem.ParentIdValue == 0 || LastClickedItem.ParentIdValue is null)
            {
                await _showNotificationToast.InvokeAsync((_localizer["Cannot create node on root"], "error"));
            }
            else
            {
                // The new node goes between the previous sibling and the clicked one. For siblings
                // 4, 7, 9 clicked at 7 this calls addNode(parent, 4, 7). At the first sibling the
                // previous id is 0, and addNode then inserts before 7 instead.
                var prevSiblingId = getPreviousSiblingId(LastClickedItem.Id);
                await addNode(LastClickedItem.ParentIdValue.Value, prevSiblingId,
                    LastClickedItem.Id);
            }
        }
        else if (item.CommandName == "newSiblingAfter")
        {
            if (LastClickedItem.ParentIdValue == 0 || LastClickedItem.ParentIdValue is null)
            {
                await _showNotificationToast.InvokeAsync(
                    (_localizer["Cannot create node on root"], "error"));
            }
            else
            {
                // For siblings 4, 7, 9 clicked at 7 this calls addNode(parent, 7, 9). At the last
                // sibling the next id is 0, but the nonzero previous id still puts the node right
                // after the clicked one.
                var nextSiblingId = getNextSiblingId(LastClickedItem.Id);
                await addNode(LastClickedItem.ParentIdValue.Value, LastClickedItem.Id,
                    nextSiblingId);
            }
        }
    }

    public void openConfirmWindow()
    {
        ConfirmWindow = true;
    }

    public void closeConfirmWindow()
    {
        ConfirmWindow = false;
    }

    /// <summary>
    /// Selection is not changed here. ParametersSetViewModel sets SelectedItem from the current
    /// node id it is given.
    /// </summary>
    public void selectNode(int nextNodeId)
    {
        NavigateToNode(nextNodeId);
    }

    /// <summary>
    /// Rebuilds the item for an edited node from its DTO, keeping its list position and
    /// HasChildren. Title, parent and published state are recomputed, and Expanded becomes true.
    /// The node id must be in the list, because a failed Find leaves treeItem null.
    /// </summary>
    public void changeNode(CourseNodeDto changedNode)
    {
        var treeItem = _contentItems.Find(node => node.Id == changedNode.CourseNodeId);
        var treeItemNew = Content2TreeItem(changedNode, treeItem.HasChildren);
        // The index is taken before Remove so the new item lands in the same slot.
        var index = _contentItems.IndexOf(treeItem);
        _contentItems.Remove(treeItem);
        _contentItems.Insert(index, treeItemNew);
        RefreshTree();
    }

    /// <summary>
    /// async void, so callers cannot await it, and an exception from the request does not reach
    /// them.
    /// </summary>
    public async void saveChangesToTree()
    {
        if (_treeUnchanged)
        {
            return;
        }

        // The flag is reset before the await, so a second call during the request returns early
        // instead of sending again.
        _treeUnchanged = true;
        var nodeInputModels = new Dictionary<int, CourseNodeInputModel>();
        // Every node still in the tree is mapped to an input model and sent in one request, keyed
        // by node id, so the server receives the complete order and not just a diff. A deleted
        // node is not sent back.
        foreach (var (id, node) in _courseContents)
        {
            if (_contentItems.Exists(x => x.Id == id))
                nodeInputModels.Add(id, _mapper.Map<CourseNodeInputModel>(node));
        }

        await _courseNodeApi.RearrangeCourseNodes(int.Parse(_courseId), nodeInputModels);
    }

    /// <summary>
    /// Copies into a new List so the reference changes, while the item objects stay shared. It
    /// writes the field, so no change notification is raised.
    /// </summary>
    private void RefreshTree()
    {
        _contentItems = new List<TreeItem>(_contentItems);
    }

    /// <summary>
    /// Siblings are the items with the same parent id, in list order. Returns 0 for the last
    /// sibling or an only child; with siblings 4, 7, 9, the next of 7 is 9 and the next of 9 is 0.
    /// The id must be in the list, or currentItem is null and the lookup throws.
    /// </summary>
    private int getNextSiblingId(int id)
    {
        var currentItem = _contentItems.Find(x => x.Id == id);
        var siblings = _contentItems.Where(a => a.ParentIdValue == currentItem.ParentIdValue).ToList();
        if (siblings.Count > 1)
        {
            var currentItemIndex = siblings.IndexOf(currentItem);
            if (currentItemIndex < siblings.Count - 1)
            {
                return siblings[currentItemIndex + 1].Id;
            }
        }

        return 0;
    }

    /// <summary>
    /// Same scan in the other direction: with siblings 4, 7, 9, the previous of 7 is 4, and the
    /// previous of 4 is 0.
    /// </summary>
    private int getPreviousSiblingId(int id)
    {
        var currentItem = _contentItems.Find(y => y.Id == id);
        var siblings = _contentItems.Where(b => b.ParentIdValue == currentItem.ParentIdValue).ToList();
        if (siblings.Count > 1)
        {
            var currentItemIndex = siblings.IndexOf(currentItem);
            if (currentItemIndex != 0)
            {
                return siblings[currentItemIndex - 1].Id;
            }
        }

        return 0;
    }

    /// <summary>
    /// The first enumerated dictionary entry is taken as the root. Nodes not reachable from it
    /// through Children lists are left out of the tree.
    /// </summary>
    private List<TreeItem> getTreeViewData()
    {
        var retVal = new List<TreeItem>();
        var rootContent = _courseContents.FirstOrDefault().Value;

        // An empty dictionary yields an empty list and sets the error field directly, without a
        // notification.
        if (rootContent is null)
        {
            _error = "No Root content found.";
            return new List<TreeItem>();
        }

        retVal.AddRange(rec_getTreeViewData(rootContent));

        return retVal;
    }

    /// <summary>
    /// Post-order: each child's subtree is appended before the node itself. For root 1 with
    /// children 2 and 3, where 2 has child 4, the list is 4, 2, 3, 1. A child id missing from the
    /// dictionary throws KeyNotFoundException.
    /// </summary>
    private List<TreeItem> rec_getTreeViewData(CourseNodeDto courseContent)
    {
        var retVal = new List<TreeItem>();
        var with_children = false;
        foreach (var child in courseContent.Children)
        {
            retVal.AddRange(rec_getTreeViewData(_courseContents[child]));
            with_children = true;
        }

        retVal.Add(Content2TreeItem(courseContent, with_children));
        return retVal;
    }

    /// <summary>
    /// The folder icon marks a node with children and the exe icon a leaf; the other methods flip
    /// both fields together. A node counts as published if any of its contents has Published
    /// status.
    /// </summary>
    private TreeItem Content2TreeItem(CourseNodeDto content, bool hasChildren)
    {
        return new TreeItem
        {
            Id = content.CourseNodeId,
            Text = content.Title,
            ParentIdValue = content.Parent,
            HasChildren = hasChildren,
            Icon = hasChildren ? "folder" : "exe",
            Expanded = true,
            isPublished = content.ContentDtos.Exists(x => x.PublishStatus == PublishStatusValues.Published)
        };
    }

    /// <summary>
    /// Expanding assigns the item list itself, so every current item counts as expanded. Collapsing
    /// assigns an empty list.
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

        RefreshTree();
    }

    /// <summary>
    /// The node is created on the server first, then mirrored locally in both the flat list and the
    /// parent's Children. The slot comes from whichever sibling id is nonzero, the previous one
    /// taking precedence.
    /// </summary>
    public async Task addNode(int parentId, int prevSiblingId = 0, int nextSiblingId = 0)
    {
        var newNodeInputModel = new CourseNodeInputModel
        {
            Title = _localizer["Title!"],
            Finished = false,
            Parent = parentId,
            PreviousSiblingId = prevSiblingId,
            NextSiblingId = nextSiblingId
        };
        // The server response supplies the new id, while the local item's title comes from the
        // input model.
        var newNode = await _courseNodeApi.AddCourseNode(int.Parse(_courseId), newNodeInputModel);

        var newNodeTreeItem = new TreeItem
        {
            Id = newNode.CourseNodeId,
            Text = newNodeInputModel.Title,
            ParentIdValue = parentId,
            HasChildren = false,
            Icon = "exe",
            Expanded = false
        };

        // The parent must be in the list, or Find returns null and this throws. It is marked as a
        // folder even if it was a leaf.
        var parent = _contentItems.Find(a => a.Id == parentId);
        parent.HasChildren = true;
        parent.Icon = "folder";

        // Inserts after the previous sibling in both lists: Children [4, 7, 9] with prev 7 and new
        // id 12 becomes [4, 7, 12, 9].
        if (prevSiblingId != 0)
        {
            _contentItems.Insert(_contentItems.IndexOf(_contentItems.Find(a => a.Id == prevSiblingId)) + 1,
                newNodeTreeItem);
            _courseContents[parentId].Children.Insert(_courseContents[parentId].Children.IndexOf(prevSiblingId) + 1,
                newNode.CourseNodeId);
        }
        else if (nextSiblingId != 0)
        {
            // Inserts at the next sibling's index, pushing it one place right: Children [4, 7]
            // with next 4 becomes [12, 4, 7].
            _contentItems.Insert(_contentItems.IndexOf(_contentItems.Find(a => a.Id == nextSiblingId)), newNodeTreeItem);
            _courseContents[parentId].Children.Insert(_courseContents[parentId].Children.IndexOf(nextSiblingId),
                newNode.CourseNodeId);
        }
        else if (_contentItems.Exists(a => a.ParentIdValue == parentId))
        {
            // With no sibling ids but existing children, the node goes after the last child item
            // in the list and at the end of Children.
            var lastChildItem = _contentItems.LastOrDefault(a => a.ParentIdValue == parentId);
            _contentItems.Insert(_contentItems.IndexOf(lastChildItem) + 1, newNodeTreeItem);
            _courseContents[parent.Id].Children.Add(newNode.CourseNodeId);
        }
        else
        {
            // A first child is placed directly after its parent in the list.
            _contentItems.Insert(_contentItems.IndexOf(parent) + 1, newNodeTreeItem);
            _courseContents[parent.Id].Children.Add(newNode.CourseNodeId);
        }

        newNodeInputModel.NextSiblingId = 0;
        newNodeInputModel.PreviousSiblingId = 0;
        // Add throws if the id is already a key. The DTO joins the dictionary after its parent's
        // Children already names it.
        _courseContents.Add(newNode.CourseNodeId, newNode);

        // Notify the parent component that _courseContents has changed:
        await CourseContentsChanged.InvokeAsync(_courseContents);

        // Navigating to the new node lets the host make it the current node.
        NavigateToNode(newNode.CourseNodeId);
    }

    /// <summary>
    /// Runs after the confirm dialog opened by clickHandler. Only a successful server delete
    /// changes the list and dictionary, and the dialog closes and the tree refreshes in both cases.
    /// </summary>
    public async Task deleteNode()
    {
        var success = await _courseNodeApi.DeleteCourseNode(int.Parse(_courseId), LastClickedItem.Id);
        if (success)
        {
            // If the deleted node is selected, navigation moves to its previous sibling, or to its
            // parent when it was the first child. This is worked out before removal, so the
            // sibling scan still finds the node; with siblings 4, 7, deleting 7 goes to 4.
            if (SelectedItem.Id == LastClickedItem.Id)
            {
                var prevSiblingId = getPreviousSiblingId(LastClickedItem.Id);
                if (prevSiblingId == 0)
                {
                    prevSiblingId = (int)SelectedItem.ParentIdValue;
                }

                selectNode(prevSiblingId);
            }

            // If the stored item is not found, IndexOf gives -1 and RemoveAt throws
            // ArgumentOutOfRangeException.
            _contentItems.RemoveAt(_contentItems.IndexOf(LastClickedItem));

            // When no item names the old parent any more, the parent becomes a leaf.
            if (!_contentItems.Where(a => a.ParentIdValue == LastClickedItem.ParentIdValue).Any())
            {
                var parentItem = _contentItems.Find(a => a.Id == LastClickedItem.ParentIdValue);
                parentItem.HasChildren = false;
                parentItem.Icon = "exe";
            }

            _courseContents[(int)LastClickedItem.ParentIdValue].Children.Remove(LastClickedItem.Id);
            // Links that pointed at the deleted node now skip it, so a later save does not name it.
            var deletedNode = _courseContents[LastClickedItem.Id];
            foreach (var node in _courseContents.Values)
            {
                // For the chain 4 -> 7 -> 9, deleting 7 sets 4's next to 9 and 9's previous to 4.
                if (node.PreviousSiblingId == deletedNode.CourseNodeId) node.PreviousSiblingId = deletedNode.PreviousSiblingId;
                if (node.NextSiblingId == deletedNode.CourseNodeId) node.NextSiblingId = deletedNode.NextSiblingId;
            }
            await _showNotificationToast.InvokeAsync((_localizer["Node successfully deleted"], "success"));
        }
        else
        {
            await _showNotificationToast.InvokeAsync((_localizer["Unexpected error while deleting node"], "error"));
        }

        closeConfirmWindow();

        RefreshTree();
    }

    /// <summary>
    /// Locally the content list is reset to hold only the content the server returns from
    /// AddCourseNodeContent, in the course's default culture and with Working status.
    /// </summary>
    public async Task updateNode(int nodeId, string text)
    {
        // The list is cleared before either await, so if a call throws, the local node is left
        // with no content.
        _courseContents[nodeId].ContentDtos = new List<ContentDto>();
        _courseContents[nodeId].ContentDtos.Add(await _courseNodeApi.AddCourseNodeContent(int.Parse(_courseId), nodeId,
            await _courseAPI.GetDefaultCulture(int.Parse(_courseId)), new ContentInputModel
            {
                ContentType = ContentType.Text,
                PublishStatus = PublishStatusValues.Working,
                ContentVariant = ContentVariantValues.Course,
                ContentString = text
            }));
    }

    /// <summary>
    /// Handles a tree drop in local state only. It checks the drop, takes the node out of its old
    /// parent's Children, and places it before, after or as the last child of the destination, then
    /// relinks sibling ids and folder icons. Nothing is sent to the server; TreeUnchanged goes
    /// false for saveChangesToTree. It is async void, and only the refusal paths await.
    /// </summary>
    public async void moveNode(TreeViewDropEventArgs args)
    {
        // Both items must be TreeItem instances, or as yields null and the first member access
        // throws.
        var droppedItem = args.Item as TreeItem;
        var destinationItem = args.DestinationItem as TreeItem;

        var oldParentId = droppedItem.ParentIdValue;
        // Starts equal to the old parent, and each drop-position branch sets the real new parent.
        var newParentId = droppedItem.ParentIdValue;
        var newPrevSiblingId = 0;
        var newNextSiblingId = 0;
        var oldPrevSiblingId = 0;
        var oldNextSiblingId = 0;

        // Walks from the destination up to the root; if the dragged node appears as an ancestor,
        // the destination is inside its subtree. Dragging 2 onto 4, whose parent is 2, is refused
        // on the first step.
        var possibleDescendantItem = destinationItem;
        while (possibleDescendantItem.ParentIdValue != null)
        {
            if (droppedItem.Id == possibleDescendantItem.ParentIdValue)
            {
                await _showNotificationToast.InvokeAsync(
                    (_localizer["Cannot move node to within itself"], "error"));
                return;
            }

            possibleDescendantItem = _contentItems.Find(x => x.Id == possibleDescendantItem.ParentIdValue);
        }

        // The ancestor walk only checks parents, so a drop onto the node itself is caught
        // separately here.
        if (droppedItem.Id == destinationItem.Id)
        {
            await _showNotificationToast.InvokeAsync((_localizer["Cannot move node to itself"], "error"));
            return;
        }

        // Dropping over the current parent is refused, while dropping before or after the parent
        // is allowed.
        if (droppedItem.ParentIdValue == destinationItem.Id && args.DropPosition == TreeViewDropPosition.Over)
        {
            await _showNotificationToast.InvokeAsync(
                (_localizer["Node already child of parent"], "error"));
            return;
        }

        // Only a drop before or after the root is refused; a drop over it makes a child of the root.
        if (destinationItem.ParentIdValue == null && args.DropPosition != TreeViewDropPosition.Over)
        {
            await _showNotificationToast.InvokeAsync(
                (_localizer["Cannot move node to root"], "error"));
            return;
        }

        // All refusals return before this point. Removing the node from the old Children first
        // keeps the destination index right: in [4, 7, 9], dragging 4 after 9 gives [7, 9] and
        // then [7, 9, 4].
        _courseContents[(int)oldParentId].Children.Remove(droppedItem.Id);
        var nodeToMove = _courseContents[droppedItem.Id];
        // The old links are captured before they are overwritten below, so the old neighbours can
        // be joined afterwards.
        oldPrevSiblingId = nodeToMove.PreviousSiblingId;
        oldNextSiblingId = nodeToMove.NextSiblingId;
        if (args.DropPosition == TreeViewDropPosition.Before)
        {
            newParentId = destinationItem.ParentIdValue;
            // The dragged item leaves the list first, so a drop next to its own neighbour does not
            // find the dragged item itself as the new neighbour.
            _contentItems.Remove(droppedItem);
            newPrevSiblingId = getPreviousSiblingId(destinationItem.Id);
            newNextSiblingId = destinationItem.Id;
            droppedItem.ParentIdValue = destinationItem.ParentIdValue;
            // Inserting at the destination's index places the node right before it in the list.
            _contentItems.Insert(_contentItems.IndexOf(_contentItems.Find(a => a.Id == destinationItem.Id)),
                droppedItem);
            _courseContents[(int)droppedItem.ParentIdValue].Children.Insert(
                _courseContents[(int)droppedItem.ParentIdValue].Children.IndexOf(destinationItem.Id), droppedItem.Id);
        }
        else if (args.DropPosition == TreeViewDropPosition.After)
        {
            newParentId = destinationItem.ParentIdValue;
            _contentItems.Remove(droppedItem);
            newPrevSiblingId = destinationItem.Id;
            // The next sibling is also found after removal, so dragging 4 after 7 among 4, 7, 9
            // gives neighbours 7 and 9.
            newNextSiblingId = getNextSiblingId(destinationItem.Id);
            droppedItem.ParentIdValue = destinationItem.ParentIdValue;
            _contentItems.Insert(
                _contentItems.IndexOf(_contentItems.Find(a => a.Id == destinationItem.Id)) + 1,
                droppedItem);
            _courseContents[(int)droppedItem.ParentIdValue].Children.Insert(
                _courseContents[(int)droppedItem.ParentIdValue].Children.IndexOf(destinationItem.Id) + 1,
                droppedItem.Id);
        }
        else if (args.DropPosition == TreeViewDropPosition.Over)
        {
            // The node becomes the last child: it goes after the last child item in the list and
            // to the end of Children, with that child as its previous sibling and no next.
            if (_contentItems.Exists(a => a.ParentIdValue == destinationItem.Id))
            {
                var lastChildItem = _contentItems.FindLast(a => a.ParentIdValue == destinationItem.Id);
                newParentId = destinationItem.Id;
                newPrevSiblingId = lastChildItem.Id;
                _contentItems.Remove(droppedItem);
                droppedItem.ParentIdValue = destinationItem.Id;
                _contentItems.Insert(
                    _contentItems.IndexOf(lastChildItem) + 1,
                    droppedItem);
                _courseContents[destinationItem.Id].Children.Add(droppedItem.Id);
            }
            else
            {
                // A leaf destination gets the node as its only child, placed right after it, with
                // no sibling ids.
                newParentId = destinationItem.Id;
                _contentItems.Remove(droppedItem);
                droppedItem.ParentIdValue = destinationItem.Id;
                _contentItems.Insert(
                    _contentItems.IndexOf(destinationItem) + 1,
                    droppedItem);
                _courseContents[destinationItem.Id].Children.Add(droppedItem.Id);
            }

            _contentItems[_contentItems.IndexOf(destinationItem)].Expanded = true;
        }

        nodeToMove.Parent = newParentId;
        nodeToMove.PreviousSiblingId = newPrevSiblingId;
        nodeToMove.NextSiblingId = newNextSiblingId;
        _courseContents.Remove(droppedItem.Id);
        _courseContents.Add(droppedItem.Id, nodeToMove);

        // The old neighbours are relinked first, then the new ones, so a new neighbour that was
        // also an old one ends up pointing at x. For old chain 3 -> x -> 5 the old pair becomes
        // 3 -> 5, and x is spliced between its new neighbours.
        if (oldPrevSiblingId != 0)
        {
            _courseContents[oldPrevSiblingId].NextSiblingId = oldNextSiblingId;
        }

        if (oldNextSiblingId != 0)
        {
            _courseContents[oldNextSiblingId].PreviousSiblingId = oldPrevSiblingId;
        }

        if (newPrevSiblingId != 0)
        {
            _courseContents[newPrevSiblingId].NextSiblingId = droppedItem.Id;
        }

        if (newNextSiblingId != 0)
        {
            _courseContents[newNextSiblingId].PreviousSiblingId = droppedItem.Id;
        }

        // The new parent is marked as a folder. When the node stays under the same parent, this
        // changes nothing.
        var target = _contentItems.Find(x => x.Id == nodeToMove.Parent);
        target.HasChildren = true;
        target.Icon = "folder";

        // oldParentId was read before any branch changed droppedItem.ParentIdValue, so this checks
        // whether the old parent still has children.
        if (!_contentItems.Where(a => a.ParentIdValue == oldParentId).Any())
        {
            var old_parent = _contentItems.Find(a => a.Id == oldParentId);
            old_parent.HasChildren = false;
            old_parent.Icon = "exe";
        }

        // The field is written without a notification, and the new order persists only when
        // saveChangesToTree runs.
        _treeUnchanged = false;
        RefreshTree();
    }

    /// <summary>
    /// Replaces the whole outline. It asks the course API for an outline from the typed prompt or
    /// the course short description, deletes the old nodes, then creates each generated node with
    /// its text as Working content. The list and dictionary are rebuilt from the server responses,
    /// ending with navigation into the new outline.
    /// </summary>
    public async Task GenerateWithAI()
    {
        // The course is fetched only when the prompt is null.
        var classPrompt = _courseGeneratePrompt ?? (await _courseAPI.GetCourse(int.Parse(_courseId))).ShortDescription;

        var courseFormat = await _courseAPI.GenerateCourse(classPrompt);

        // Every existing node is deleted on the server one at a time before the generated outline
        // is built. Deleting the root takes the whole tree, so the later deletes may find their
        // node gone; only a refused root stops the rebuild, with the old outline left in place.
        foreach (var node in _courseContents)
        {
            if (!await _courseNodeApi.DeleteCourseNode(int.Parse(_courseId), node.Key) && node.Value.Parent == null)
            {
                await _showNotificationToast.InvokeAsync((_localizer["Unexpected error while deleting node"], "error"));
                return;
            }
        }

        _contentItems = new List<TreeItem>();
        _courseContents = new Dictionary<int, CourseNodeDto>();
        // Maps each generated node's Id to the id the server assigns, so children can name their
        // parent. Parents must come before their children in Nodes, or the lookup throws
        // KeyNotFoundException.
        var dictionaryParentId = new Dictionary<int?, int>();

        foreach (var node in courseFormat.Nodes)
        {
            var newNodeInputModel = new CourseNodeInputModel
            {
                Title = node.Title,
                Finished = false,
                Parent = !dictionaryParentId.Any() ? null : dictionaryParentId[node.ParentIdValue],
                NextSiblingId = 0,
                PreviousSiblingId = 0
            };

            var newNodeDto = await _courseNodeApi.AddCourseNode(int.Parse(_courseId), newNodeInputModel);
            var newContent = new ContentInputModel
            {
                ContentType = ContentType.Text,
                PublishStatus = PublishStatusValues.Working,
                ContentVariant = ContentVariantValues.Course,
                ContentString = node.Text
            };

            // The default culture is fetched again for every node.
            var culture = await _courseAPI.GetDefaultCulture(int.Parse(_courseId));

            newNodeDto.ContentDtos.Add(await _courseNodeApi.AddCourseNodeContent(int.Parse(_courseId),
                newNodeDto.CourseNodeId, culture, newContent));

            // A repeated generated Id makes this Add throw ArgumentException.
            dictionaryParentId.Add(node.Id, newNodeDto.CourseNodeId);
            _courseContents.Add(newNodeDto.CourseNodeId, newNodeDto);
            // Items are appended in generation order with parents first, and each starts as a
            // leaf.
            _contentItems.Add(new TreeItem
            {
                Id = newNodeDto.CourseNodeId,
                Text = newNodeDto.Title,
                ParentIdValue = newNodeDto.Parent,
                HasChildren = false,
                Icon = "exe",
                Expanded = true,
                isPublished = newNodeDto.ContentDtos.Exists(x => x.PublishStatus == PublishStatusValues.Published)
            });

            // A parent is marked as a folder when its first child arrives. First throws if no item
            // has that id.
            if (newNodeDto.Parent != null)
            {
                var item = _contentItems.Where(item => item.Id == newNodeDto.Parent).First();
                item.HasChildren = true;
                item.Icon = "folder";
            }
        }

        ExpandedItems = _contentItems;

        // The path uses the server id mapped from generated Id 1, so the outline must contain a
        // node with Id 1 or the indexer throws.
        _navigationManager.NavigateTo($"/course/{_courseId}/manage/node/{dictionaryParentId[1]}", false);
    }

    /// <summary>
    /// Stores the host's inputs and builds the menus and tree, so it must run before any other
    /// member. SelectedItem becomes the item matching the current node id, or null if none does.
    /// The fields are written directly, so no change notifications are raised.
    /// </summary>
    public async Task InitializeViewModel(
        int currentNodeId,
        Dictionary<int, CourseNodeDto> courseContents,
        string courseId,
        Action<int> navigateToNode,
        EventCallback onToggleNavNodesMenuButton,
        EventCallback<(string message, string type)> showNotificationToast,
        EventCallback<Dictionary<int, CourseNodeDto>> courseContentsChanged
    )
    {
        _currentNodeId = currentNodeId;
        _courseContents = courseContents;
        _courseId = courseId;
        NavigateToNode = navigateToNode;
        OnToggleNavNodesMenuButton = onToggleNavNodesMenuButton;
        _showNotificationToast = showNotificationToast;
        CourseContentsChanged = courseContentsChanged;

        // clickHandler matches on CommandName, so these names must equal the strings tested there.
        NewNodePositionMenu = new List<ContextMenuItem>
        {
            new()
            {
                Text = _localizer["Before"],
                Icon = "file-add",
                CommandName = "newSiblingBefore"
            },
            new()
            {
                Text = _localizer["After"],
                Icon = "file-add",
                CommandName = "newSiblingAfter"
            },
            new()
            {
                Text = _localizer["Child"],
                Icon = "file-add",
                CommandName = "newChild"
            }
        };

        EditNodeCommandsMenu = new List<ContextMenuItem>
        {
            new()
            {
                // The empty CommandName makes this entry only a holder for the position submenu;
                // choosing it reaches no branch in clickHandler.
                Text = _localizer["New Node"],
                Icon = "file-add",
                CommandName = "",
                Items = NewNodePositionMenu
            },
            new()
            {
                Text = _localizer["Delete"],
                Icon = "delete",
                CommandName = "delete"
            },
            new()
            {
                Text = _localizer["Fill With AI"],
                Icon = "delete",
                CommandName = "createWithAI"
            }
        };

        // This runs after _courseContents is set, because getTreeViewData reads it.
        _contentItems = getTreeViewData();

        _selectedItem =
            _contentItems.Find(
                x => x.Id == _currentNodeId);

        ExpandedItems = _contentItems;

        _showAISettingsPopup = false;

        _aiSettings = new AiSettings();

        // Task.Delay(0) returns a completed task, so the method finishes synchronously.
        await Task.Delay(0);
    }

    /// <summary>
    /// A different course id triggers a full rebuild. For the same course only the selection and
    /// its expansion are updated, so a new dictionary or new callbacks passed for that course are
    /// not picked up.
    /// </summary>
    public async Task ParametersSetViewModel(
        int currentNodeId,
        Dictionary<int, CourseNodeDto> courseContents,
        string courseId,
        Action<int> navigateToNode,
        EventCallback onToggleNavNodesMenuButton,
        EventCallback<(string message, string type)> showNotificationToast,
        EventCallback<Dictionary<int, CourseNodeDto>> courseContentsChanged
    )
    {
        // On the first call _courseId is still null, so any non-null course id triggers
        // initialization.
        if (_courseId != courseId)
        {
            await InitializeViewModel(
                currentNodeId,
                courseContents,
                courseId,
                navigateToNode,
                onToggleNavNodesMenuButton,
                showNotificationToast,
                courseContentsChanged
            );
        }

        _currentNodeId = currentNodeId;
        _selectedItem =
            _contentItems.Find(
                x => x.Id == _currentNodeId);

        // The selected node is shown expanded only if it has children. The current node id is not
        // in the tree while Generate With AI moves from the deleted outline to the new one.
        if (_selectedItem != null)
            _contentItems[_contentItems.IndexOf(_selectedItem)].Expanded =
                _contentItems[_contentItems.IndexOf(_selectedItem)].HasChildren;

        // Swaps the list reference so the expansion change is picked up.
        RefreshTree();
    }
}
