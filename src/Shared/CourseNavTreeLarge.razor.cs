/*
 * Renders a course tree overview and a modal showing the selected node's content, and reports node
 * changes to the parent. Initialization builds the course service and picks the lowest node id as
 * the first selection and the parentless node as the tree root. It then reads the user id from a
 * claim, loads visited nodes from the user course API and restores a visit counter from browser
 * local storage. On a tree click, the callback reads the clicked node from the tree model's static
 * selected field and reports the content being left through changedContent. It then bumps and
 * stores the counter and re-renders with the new selection.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using BelraNo.Client.Shared.Classes;
using Telerik.Blazor.Components;
using static System.Net.WebRequestMethods;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components.Authorization;
using Marvin.Models.Constants;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace BelraNo.Client.Shared;

public class CourseNavTreeLarge : ComponentBase
{
    private static readonly ILogger _logger = Log.ForContext<CourseNavTreeLargeModel>();

    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationState { get; set; }
    /// <summary>
    /// Kept as a string and parsed with int.Parse only for the visited-content request, so it must
    /// hold a number.
    /// </summary>
    [Parameter]
    public string courseId { get; set; } = "0";
    [Parameter]
    public Dictionary<int, CourseNodeDto> contentDict { get; set; }
    [Parameter]
    public CourseContentService _courseService { get; set; }
    /// <summary>
    /// Receives, in order: next node id (-1 when closing), current node id, current content id,
    /// current content variant as int, and that content's estimated view time.
    /// </summary>
    [Parameter]
    public Action<int, int, int, int, int> changedContent { get; set; }
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    [Inject]
    private ILocalStorageService localStorage { get; set; }
    [Inject]
    private IStringLocalizer<CourseNavTreeLarge> Localizer { get; set; }
    [Inject]
    private ICourseApi ICourseApi { get; set; }
    [Inject]
    private IUserCourseApi IUserCourseApi { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IConfiguration Configuration { get; set; }

    private CourseNavTreeLargeModel Root;

    public Dictionary<ContentType, string> typeDict = new Dictionary<ContentType, string>();
    /// <summary>
    /// Starts empty and stays so if loading visited content fails. Whichever list it holds is
    /// passed to the tree.
    /// </summary>
    public List<int> visited = new List<int>();

    private CourseNodeDto SelectedContentNode;
    /// <summary>
    /// Position of the selected node in the course service's CourseNodeStack. It is null when Find
    /// does not locate the id.
    /// </summary>
    private LinkedListNode<int> SelectedItemNode;
    public CourseNodeDto RootContent;
    private CourseNodesItemView contentBoxRef;
    private List<string> contentTypes = new List<string>();
    public int userId;
    /// <summary>
    /// Counts node changes and closes. It is persisted under the local storage key nodesVisited, so
    /// the count carries across page loads.
    /// </summary>
    private int nodesVisited = 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border-radius bg-light p-3 p-xl-4 p-xxl-5 mb-4 shadow");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "my-2");
        builder.OpenElement(4, "h1");
        builder.AddContent(5, Localizer["Tree Overview"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "treeview");
        builder.OpenComponent<CourseNavTreeLargeModel>(9);
        builder.AddComponentParameter(10, "thisContent", RootContent);
        // The Action takes no argument, so the clicked node is read from the static
        // CourseNavTreeLargeModel.selected at call time. The tree must set that field before
        // invoking nodeClick.
        builder.AddComponentParameter(11, "nodeClick", new Action(() => changeNode(CourseNavTreeLargeModel.selected.thisContent.CourseNodeId)));
        builder.AddComponentParameter(12, "contentDict", contentDict);
        // SelectedContentNode must be non-null here. OnInitializedAsync assigns it before its
        // first await, which is the earliest point at which Blazor can render.
        builder.AddComponentParameter(13, "currentNode", SelectedContentNode.CourseNodeId.ToString());
        builder.AddComponentParameter(14, "courseId", courseId);
        builder.AddComponentParameter(15, "userId", userId);
        builder.AddComponentParameter(16, "visited", visited);
        // Root and contentBoxRef are only filled once a render has created the child components,
        // so both are null before the first render completes.
        builder.AddComponentReferenceCapture(17, value => Root = (CourseNavTreeLargeModel)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n");

        // Bootstrap modal whose header shows the selected node's title and whose close button
        // dismisses it through data-bs-dismiss.
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "modal fade");
        builder.AddAttribute(21, "id", "treeviewFullModal");
        builder.AddAttribute(22, "tabindex", "-1");
        builder.AddAttribute(23, "aria-labelledby", "exampleModalLabel");
        builder.AddAttribute(24, "aria-hidden", "true");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "modal-dialog modal-xl modal-fullscreen-xl-down modal-dialog-scrollable");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "modal-content");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "modal-header");
        builder.OpenElement(31, "h5");
        builder.AddAttribute(32, "class", "modal-title");
        builder.AddAttribute(33, "id", "exampleModalLabel");
        builder.AddContent(34, SelectedContentNode.Title);
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n                <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"></button>");
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n            ");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "modal-body");
        builder.OpenComponent<CourseNodesItemView>(39);
        builder.AddComponentParameter(40, "userId", userId.ToString());
        builder.AddComponentParameter(41, "courseId", courseId);
        builder.AddComponentParameter(42, "nodeId", SelectedContentNode.CourseNodeId.ToString());
        builder.AddComponentParameter(43, "IdContentDict", contentDict);
        // callChangedContent reads this reference, so a node change works only after the modal's
        // item view has rendered.
        builder.AddComponentReferenceCapture(44, value => contentBoxRef = (CourseNodesItemView)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Initialize the course service
        _courseService = new CourseContentService(contentDict, true, false);

        // Initialize contentTypes
        contentTypes = Enum.GetNames(typeof(ContentType)).ToList();

        // The initial selection is the smallest node id, e.g. keys {12, 7, 30} select 7. An empty
        // dictionary makes Min throw.
        int currentNodeId = contentDict.Keys.Min();
        SelectedContentNode = contentDict[currentNodeId];

        typeDict.Add(ContentType.Text, "Text");
        typeDict.Add(ContentType.Goal, "Goal");
        typeDict.Add(ContentType.Quiz, "Quiz");
        typeDict.Add(ContentType.OpenQuestion, "Open Question");
        // The root is the first entry whose Parent is null in dictionary enumeration order. If no
        // such entry exists, RootContent stays null.
        foreach (var entry in contentDict)
        {
            if (entry.Value.Parent == null)
            {
                RootContent = entry.Value;
                break;
            }
        }

        // Get userId
        var authState = await AuthenticationState;
        // The extension_MarvinUserId claim must exist and hold an integer. Otherwise this line
        // throws and the rest of initialization is skipped.
        userId = int.Parse(authState.User.Claims.FirstOrDefault(c => c.Type == "extension_MarvinUserId")!.Value);

        // Get already visited node
        try
        {
            // A failure is logged and swallowed, leaving visited unchanged so the tree still
            // renders.
            visited = await IUserCourseApi.GetVisitedContent(userId, int.Parse(courseId));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Could not get visited content.");
        }

        nodesVisited = await localStorage.GetItemAsync<int>("nodesVisited");
    }

    /// <summary>
    /// Reports -1 as the next node id to signal closing and updates the counter as changeNode does,
    /// but leaves the selection unchanged.
    /// </summary>
    private void CloseContent()
    {
        callChangedContent(-1);
        nodesVisited++;
        localStorage.SetItemAsync("nodesVisited", nodesVisited);
        StateHasChanged();
    }

    /// <summary>
    /// callChangedContent runs first so it reads the item view while that view still shows the node
    /// being left. Only afterwards is the selection switched.
    /// </summary>
    private void changeNode(int nextNodeId)
    {
        callChangedContent(nextNodeId);
        nodesVisited++;
        localStorage.SetItemAsync("nodesVisited", nodesVisited);
        // Update selected content node
        SelectedContentNode = contentDict[nextNodeId];
        SelectedItemNode = _courseService.CourseNodeStack.Find(nextNodeId);

        StateHasChanged();
    }

    /// <summary>
    /// Reads the item view's current node and its ContentDtos entry at contentIndex. contentIndex
    /// must be a valid index into that list, and changedContent must be set.
    /// </summary>
    private void callChangedContent(int nextNodeId)
    {
        int currentNodeId = contentBoxRef.currentNode.CourseNodeId;
        int currentContentId = contentBoxRef.currentNode.ContentDtos[contentBoxRef.contentIndex].ContentId;
        int currentContentVariant = (int)contentBoxRef.currentNode.ContentDtos[contentBoxRef.contentIndex].ContentVariant;
        int ViewTime = contentBoxRef.currentNode.ContentDtos[contentBoxRef.contentIndex].EstimatedViewTime;
        changedContent(nextNodeId, currentNodeId, currentContentId, currentContentVariant, ViewTime);
    }
}
