/*
 * View model for a Blazor page that edits a course's nodes and their content items. Initialization
 * reads the user id from an auth claim, loads every node of the course into a dictionary keyed by
 * node id, and then either redirects to a node route or selects the current node through
 * setCurrentContent. The add, edit and delete operations change the current node's ContentDtos
 * list in place and then rebuild the derived lists, current content and tab indexes. Most of these
 * writes go straight to backing fields, bypassing SetProperty, so they raise no change
 * notifications. The page must assign NotificationToast and CourseNavTreeSmallEditRef before any
 * method that uses them runs.
 */
using System.Collections.ObjectModel;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using BelraNo.Client.Shared;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Implementations;

public class ManageCourseViewModel : ObservableObject, IManageCourseViewModel
{
    /// <summary>
    /// Compared in ParametersSetViewModel to decide whether a route change needs a full
    /// reinitialization or only a node reload.
    /// </summary>
    private string _courseId = default!; // is set in initialization

    /// <summary>
    /// Parsed from the auth claim during initialization; createContentType stores it as
    /// LastUpdateAuthorId on new content.
    /// </summary>
    public int userId { get; set; }

    /// <summary>
    /// Assigned by the page; ShowNotificationToast dereferences it, so any toast before assignment
    /// throws.
    /// </summary>
    public TelerikNotification NotificationToast { get; set; } = default!;
    /// <summary>
    /// Assigned by the page; ChangeNode and EditContent push updated nodes to it so the navigation
    /// tree stays in step.
    /// </summary>
    public CourseNavTreeSmallEdit CourseNavTreeSmallEditRef { get; set; } = default!;

    private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<ManageCourseViewModel>();


    private readonly ICourseNodeApi _courseNodeApi;
    private readonly NavigationManager _navigationManager;
    private readonly IStringLocalizer<CourseManage> _localizer;
    private readonly ICourseApi _courseApi;

    public ManageCourseViewModel(ICourseNodeApi courseNodeApi, NavigationManager navigationManager,
        IStringLocalizer<CourseManage> localizer, ICourseApi courseApi)
    {
        _courseNodeApi = courseNodeApi;
        _navigationManager = navigationManager;
        _localizer = localizer;
        _courseApi = courseApi;
    }

    #region ViewModelItems

    /// <summary>
    /// Variant tab order: a tab index is a position in this list, so VariantB is index 1 while all
    /// three are present. It shrinks to a single entry when the current content is not user-variant
    /// content.
    /// </summary>
    private List<ContentVariantValues> _variants = new()
    {
        ContentVariantValues.VariantA,
        ContentVariantValues.VariantB,
        ContentVariantValues.VariantC,
    };

    public const ContentVariantValues DefaultVar = ContentVariantValues.VariantC;

    /// <summary>
    /// Wraps whatever list _variants refers to when read, so it reflects the later clearing and
    /// replacement of that list.
    /// </summary>
    public ReadOnlyCollection<ContentVariantValues> Variants => _variants.AsReadOnly();

    private string? _error;
    private bool _isLoading;
    private int _currentNodeId;

    public string? Error
    {
        get => _error;
        set => SetProperty(ref _error, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    public int CurrentNodeId
    {
        get => _currentNodeId;
        set => SetProperty(ref _currentNodeId, value);
    }

    private int _activeTabIndex;

    public int ActiveTabIndex
    {
        get => _activeTabIndex;
        set => SetProperty(ref _activeTabIndex, value);
    }

    private int _publishStatusActiveTabIndex;

    public int PublishStatusActiveTabIndex
    {
        get => _publishStatusActiveTabIndex;
        set => SetProperty(ref _publishStatusActiveTabIndex, value);
    }

    private ContentVariantValues _currentVariant;

    public ContentVariantValues CurrentVariant
    {
        get => _currentVariant;
        set => SetProperty(ref _currentVariant, value);
    }

    /// <summary>
    /// Keyed by node id; each value's ContentDtos list is the store that Add, Edit and Delete
    /// change in place.
    /// </summary>
    private Dictionary<int, CourseNodeDto> _courseContents = new();

    public Dictionary<int, CourseNodeDto> CourseContents
    {
        get => _courseContents;
        set => SetProperty(ref _courseContents, value);
    }

    private CourseNodeDto _currentlyEditedNode = new();

    public CourseNodeDto CurrentlyEditedNode
    {
        get => _currentlyEditedNode;
        set => SetProperty(ref _currentlyEditedNode, value);
    }

    /// <summary>
    /// Holds only the draft and published items of _currentVariant, ordered by PublishStatus; the
    /// publish-status tab index is a position in this list.
    /// </summary>
    private List<ContentDto> _currentVariantContentList = default!;

    public List<ContentDto> CurrentVariantContentList
    {
        get => _currentVariantContentList;
        set => SetProperty(ref _currentVariantContentList, value);
    }

    /// <summary>
    /// Copy of the current node's ContentDtos, refreshed by setCurrentContent and
    /// UpdateContentListsAndTabs after each change.
    /// </summary>
    private List<ContentDto> _currentContentList = new();

    public List<ContentDto> CurrentContentList
    {
        get => _currentContentList;
        set => SetProperty(ref _currentContentList, value);
    }

    private ContentDto _currentContent = new();

    public ContentDto CurrentContent
    {
        get => _currentContent;
        set => SetProperty(ref _currentContent, value);
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Searches the _currentContentList copy, so it only sees node changes after that list has been
    /// rebuilt.
    /// </summary>
    public bool contentExists(ContentVariantValues variant, PublishStatusValues status)
    {
        return _currentContentList.Exists(x => x.ContentVariant == variant && x.PublishStatus == status);
    }

    /// <summary>
    /// Unknown ids produce an error toast and no navigation; known ids go through the router, which
    /// leads back into ParametersSetViewModel.
    /// </summary>
    public void navigateToNode(int nextNodeId)
    {
        // check if node exists
        if (!_courseContents.ContainsKey((nextNodeId)))
        {
            ShowNotificationToast($"Course does not contain node with id: {nextNodeId}", "error");
            return;
        }
        
        _navigationManager.NavigateTo($"/course/{_courseId}/manage/node/{nextNodeId}");
    }

    public void ShowNotificationToast(string text, string themeColor)
    {
        NotificationToast.Show(new NotificationModel
        {
            Text = text,
            ThemeColor = themeColor
        });
    }

    /// <summary>
    /// Selects what to show for _currentNodeId, in this order: VariantC published, then the first
    /// published item of any variant, then the first draft, else nothing. Example: with VariantA
    /// Publish and VariantC Draft, the VariantA item wins and the current variant becomes VariantA.
    /// </summary>
    private void setCurrentContent()
    {
        _currentlyEditedNode = _courseContents[_currentNodeId];
        // Copied so that later changes to the node's own list do not alter this working list until
        // it is rebuilt.
        _currentContentList = new List<ContentDto>(_courseContents[_currentNodeId].ContentDtos);
        // Rebuilt in full because an earlier call may have collapsed the list to one entry.
        _variants = new List<ContentVariantValues>()
        {
            ContentVariantValues.VariantA,
            ContentVariantValues.VariantB,
            ContentVariantValues.VariantC,
        };

        if (contentExists(ContentVariantValues.VariantC, PublishStatusValues.Publish))
        {
            _currentContent = getContent(ContentVariantValues.VariantC, PublishStatusValues.Publish);
        }
        else if (_currentContentList.Exists(x => x.PublishStatus == PublishStatusValues.Publish))
        {
            _currentContent = _currentContentList.Find(x => x.PublishStatus == PublishStatusValues.Publish)!;
        }
        else if (_currentContentList.Exists(x => x.PublishStatus == PublishStatusValues.Draft))
        {
            _currentContent = _currentContentList.Find(x => x.PublishStatus == PublishStatusValues.Draft)!;
        }
        else
        {
            // Reached when the node has no draft or published content, for example only archived
            // items or none at all; the variant then falls back to VariantC.
            _currentContent = null!;
        }

        if (_currentContent != null)
        {
            _currentVariant = _currentContent.ContentVariant;
        }
        else
        {
            _currentVariant = ContentVariantValues.VariantC;
        }


        // select all drafts and published contents of the current variant
        _currentVariantContentList = _currentContentList
            .Where(content => content.ContentVariant == _currentVariant
                              && (content.PublishStatus == PublishStatusValues.Draft
                                  || content.PublishStatus == PublishStatusValues.Publish))
            .OrderBy(content => content.PublishStatus)
            .ToList();

        // if content is not user variant only show that content
        if (_currentContent == null || _currentContent.ContentType != ContentType.UserVariantContent)
        {
            // Non-user-variant content shows a single tab for its own variant, so the tab index is
            // reset to 0.
            _variants.Clear();
            _variants.Add(_currentVariant);
            _activeTabIndex = 0;
        }
        else
        {
            // For user-variant content this is the variant's position in the full list, e.g. 2 for
            // VariantC.
            _activeTabIndex = _variants.IndexOf(_currentVariant); // active tab is active variant
        }

        // IndexOf returns -1 when the current content is null or not in the filtered list, the
        // same value used when the list is empty.
        _publishStatusActiveTabIndex = _currentVariantContentList.Count != 0
            ? _currentVariantContentList.IndexOf(_currentContent)
            : -1;
    }

    /// <summary>
    /// Replaces the node in the dictionary and in the tree, but does not rebuild the content lists
    /// or tab indexes.
    /// </summary>
    public void ChangeNode(CourseNodeDto changedNode)
    {
        _courseContents[_currentNodeId] = changedNode;
        _currentlyEditedNode = _courseContents[_currentNodeId];
        CourseNavTreeSmallEditRef.ChangeNode(changedNode);
    }

    /// <summary>
    /// Builds a draft in the current variant, fills in type-specific defaults, posts it under the
    /// course's default culture and then adds the returned DTO locally. API failures are not caught
    /// here and propagate to the caller.
    /// </summary>
    public async Task createContentType(ContentType contentType)
    {
        
        
        var newContent = new ContentInputModel
        {
            ContentType = contentType,
            PublishStatus = PublishStatusValues.Draft,
            ContentVariant = _currentVariant,
            LastUpdateAuthorId = userId,
            ContentString = "",
        };

        //switch contenttype
        if (contentType == ContentType.VRHelpContent)
        {
            newContent.ContentString = "";
        }
        else if (contentType == ContentType.Text)
        {
            newContent.TextQuestion = new TextQuestionDto();
            newContent.TextQuestion.Text = "";
            newContent.TextQuestion.Question = "";
            newContent.TextQuestion.Explanation = "";
        }
        else if (contentType == ContentType.Quiz)
        {
            newContent.ContentString = "";
            // A new quiz starts with a placeholder question and an empty option list.
            newContent.Quiz = new QuizDto
            {
                Question = "New Question",
                Options = new List<QuizOptionDto>()
            };
        }
        
        // int.Parse throws if _courseId is not numeric, which includes when it is still unset.
        var language = await _courseApi.GetDefaultCulture(int.Parse(_courseId!));
        
        var result = await _courseNodeApi.AddCourseNodeContent(int.Parse(_courseId!),  _currentNodeId, language,
            newContent);
        // Uses the server-returned DTO so that the local list carries the id the server assigned.
        AddContent(result);
        ShowNotificationToast(_localizer?["Content Created Successfully"]!, "success");
    }

    /// <summary>
    /// The new item becomes the current content while _currentVariant is kept, which matches
    /// content created by createContentType in that variant.
    /// </summary>
    public void AddContent(ContentDto content)
    {
        _courseContents[_currentNodeId].ContentDtos.Add(content);

        _currentContent = content;
        UpdateContentListsAndTabs();
    }

    /// <summary>
    /// Replaces the stored item that has the same ContentId with the given one and makes it
    /// current. Publishing archives the variant's existing published item. Example: publishing
    /// draft 7 while item 5 is published in VariantA leaves item 5 Archived and item 7 Published.
    /// </summary>
    public void EditContent(ContentDto content)
    {
        //Replace the content with the same id in the list
        var oldContent = _courseContents[_currentNodeId]
            .ContentDtos.Find(con => con.ContentId == content.ContentId)!; //CS8602

        //If we publish make sure any other published version gets archived
        if (content.PublishStatus == PublishStatusValues.Publish)
        {
            // If the edited item was already the published one, this finds that same object; it is
            // archived here and then removed just below.
            var oldPublishedContent = _courseContents[_currentNodeId]
                .ContentDtos.Find(con =>
                    con.ContentVariant == content.ContentVariant && con.PublishStatus == PublishStatusValues.Publish)!;

            if (oldPublishedContent != null)
            {
                // Removing and re-adding moves the archived item to the end of the node's list.
                _courseContents[_currentNodeId].ContentDtos.Remove(oldPublishedContent);
                oldPublishedContent.PublishStatus = PublishStatusValues.Archived;
                _courseContents[_currentNodeId].ContentDtos.Add(oldPublishedContent);
            }
        }

        _courseContents[_currentNodeId].ContentDtos.Remove(oldContent);
        _courseContents[_currentNodeId].ContentDtos.Add(content);

        _currentContent = content;
        UpdateContentListsAndTabs();
        // The tree receives the whole updated node so that it reflects the new publish states.
        CourseNavTreeSmallEditRef.ChangeNode(_courseContents[_currentNodeId]);
    }

    /// <summary>
    /// Unlike Add and Edit, deletion reruns the full selection in setCurrentContent, so the variant
    /// and tabs can jump to a different variant.
    /// </summary>
    public void DeleteContent(ContentDto content)
    {
        var contentToDelete = _courseContents[_currentNodeId].ContentDtos
            .Find(con => con.ContentId == content.ContentId)!; //CS8602

        _courseContents[_currentNodeId].ContentDtos.Remove(contentToDelete);

        setCurrentContent();
    }

    //Updates the content lists based on the current node that is updated
    private void UpdateContentListsAndTabs()
    {
        // Refreshed from the node's list, which the caller has just changed.
        _currentContentList = new List<ContentDto>(_courseContents[_currentNodeId].ContentDtos);

        _currentVariantContentList = _currentContentList
            .Where(con => con.ContentVariant == _currentVariant 
                          && (con.PublishStatus == PublishStatusValues.Draft
                              || con.PublishStatus == PublishStatusValues.Publish))
            .OrderBy(cont => cont.PublishStatus)
            .ToList();

        // if content is not user variant only show that content
        if (_currentContent == null || _currentContent.ContentType != ContentType.UserVariantContent)
        {
            _variants.Clear();
            // With no current content, the single tab falls back to VariantC.
            _variants.Add(_currentContent != null ? _currentVariant : ContentVariantValues.VariantC);
            _activeTabIndex = 0;
        }
        else
        {
            // All three tabs are restored, since an earlier non-user-variant selection may have
            // cleared the list.
            _variants = new List<ContentVariantValues>()
            {
                ContentVariantValues.VariantA,
                ContentVariantValues.VariantB,
                ContentVariantValues.VariantC,
            };
            _activeTabIndex = _variants.IndexOf(_currentVariant); // active tab is active variant
        }

        _publishStatusActiveTabIndex = _currentVariantContentList.Count != 0
            ? _currentVariantContentList.IndexOf(_currentContent)
            : -1; // no publish status tab
    }

    /// <summary>
    /// Returns the first match, or null when nothing matches despite the null-forgiving operator.
    /// </summary>
    private ContentDto getContent(ContentVariantValues variant, PublishStatusValues status)
    {
        return _currentContentList.Find(x => x.ContentVariant == variant && x.PublishStatus == status)!;
    }

    /// <summary>
    /// newIndex is a position in _variants, so an index past the current tab count throws. Within
    /// the chosen variant a published item is preferred over a draft.
    /// </summary>
    public void VariantTabChangedHandler(int newIndex)
    {
        _activeTabIndex = newIndex;
        _currentVariant = _variants[newIndex];

        _currentVariantContentList = _currentContentList
            .Where(content => content.ContentVariant == _currentVariant
                              && (content.PublishStatus == PublishStatusValues.Draft
                                  || content.PublishStatus == PublishStatusValues.Publish))
            .OrderBy(content => content.PublishStatus)
            .ToList();

        if (_currentVariantContentList.Count == 0)
        {
            // A variant with no draft or published content leaves nothing selected.
            _currentContent = null!;
            _publishStatusActiveTabIndex = -1; // -1 indicates that publishstatus tabstrip should not display a tab
            return;
        }

        if (_currentVariantContentList.Exists(content => content.PublishStatus == PublishStatusValues.Publish))
        {
            _currentContent = _currentVariantContentList.Find(content => content.PublishStatus == PublishStatusValues.Publish)!;
            _publishStatusActiveTabIndex = _currentVariantContentList.IndexOf(_currentContent);
        }
        else if (_currentVariantContentList.Exists(content => content.PublishStatus == PublishStatusValues.Draft))
        {
            _currentContent = _currentVariantContentList.Find(content => content.PublishStatus == PublishStatusValues.Draft)!;
            _publishStatusActiveTabIndex = _currentVariantContentList.IndexOf(_currentContent);
        }

        //there is never false publication content that is displayed, so the archived case is never considered
    }

    /// <summary>
    /// newIndex indexes _currentVariantContentList, which is ordered by PublishStatus; out-of-range
    /// values throw.
    /// </summary>
    public void PublishStatusTabChangedHandler(int newIndex)
    {
        _publishStatusActiveTabIndex = newIndex;
        _currentContent = _currentVariantContentList[newIndex];
    }

    public void ExitEditor()
    {
        _navigationManager.NavigateTo("/user");
    }
    #endregion

    #region Initialization

    /// <summary>
    /// Any exception, whether from claim parsing, the API or number parsing, is logged and its
    /// message goes into Error; IsLoading is cleared afterwards in every case.
    /// </summary>
    public async Task InitializeViewModel(string courseId, string? nodeId, Task<AuthenticationState> authenticationState)
    {
        _isLoading = true;
        _error = null;
        try
        {
            var user = (await authenticationState).User;
            // We can be sure that the user is in the database, as they can only get to this component once the user has been created.
            userId = int.Parse(user.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId")?.Value!); //CS8602

            _courseId = courseId;

            // fetch course nodes
            _courseContents = await _courseNodeApi.GetAllCourseNodes(int.Parse(courseId));

            // check if requested node is part of course
            if (nodeId != null && !_courseContents.ContainsKey(int.Parse(nodeId)))
            {
                // An unknown node id only shows a toast; no node is selected, so the current
                // content stays as it was.
                ShowNotificationToast($"Course does not contain node with id: {nodeId}", "error");
            }
            // if no node is requested navigate to first one
            else if (nodeId == null)
            {
                // On an empty dictionary FirstOrDefault yields a default pair, so the route ends
                // in node 0.
                _navigationManager.NavigateTo($"/course/{_courseId}/manage/node/{_courseContents.FirstOrDefault().Key}");
            }
            else
            {
                // get current node content and create variant content list
                _currentNodeId = int.Parse(nodeId);
                setCurrentContent();
            }
        }
        catch (Exception e)
        {
            // Errors are logged and shown to the user, and loading is still turned off below.
            _logger.Error(e, "Failed to load course");
            _error = e.Message;
        }

        _isLoading = false;
    }

    /// <summary>
    /// Called when route parameters change. A different course triggers full initialization; the
    /// same course refetches its nodes, so saved server changes appear. It has no try/catch and
    /// leaves IsLoading untouched.
    /// </summary>
    public async Task ParametersSetViewModel(string courseId, string? nodeId,  Task<AuthenticationState> authenticationState)
    {
        if (_courseId != courseId)
        {
            await InitializeViewModel(courseId, nodeId, authenticationState);
            return;
        }

        // fetch course nodes
        _courseContents = await _courseNodeApi.GetAllCourseNodes(int.Parse(courseId!));

        // check if requested node is part of course
        if (nodeId != null && !_courseContents.ContainsKey((int.Parse(nodeId))))
        {
            ShowNotificationToast($"Course does not contain node with id: {nodeId}", "error");
            // Clearing nodeId makes an unknown node fall through to the redirect to the first
            // node, unlike during initialization.
            nodeId = null;
        }

        // if no node is requested navigate to first one
        if (nodeId == null)
        {
            _navigationManager.NavigateTo($"/course/{_courseId}/manage/node/{_courseContents.FirstOrDefault().Key}");
            return;
        }

        // get current node content and create variant content list
        _currentNodeId = int.Parse(nodeId);
        setCurrentContent();
    }

    /// <summary>
    /// Fetches the node from the API instead of reading CourseContents, so it works for nodes that
    /// are not cached.
    /// </summary>
    public async Task<string?> GetNodeName(int nodeId)
    {
        var node = await _courseNodeApi.GetCourseNode(int.Parse(_courseId), nodeId);
        return node.Title;
    }

    #endregion
}
