/*
 * Holds the editing state for one content item of a course node and carries out its draft
 * lifecycle: turning published content into a draft, then saving, publishing, unpublishing or
 * discarding drafts, plus renaming the node. A parent component supplies the course id, node,
 * content lists, current content and a set of EventCallbacks through InitializeViewModel or
 * ParametersSetViewModel. One of them must run before any action, since every action parses the
 * stored course id and reads the current node and content. Each action maps the current content to
 * an input model with AutoMapper and sends it through the course node API. It then stores the
 * returned DTO as the current content and reports it through the matching callback with a
 * localized toast.
 */
using APIServices.Interfaces;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class CourseNodesEditViewModel : ObservableObject, ICourseNodesEditViewModel
    {
        public string LastUpdateAuthorComment { get; set; } = "";
        /// <summary>
        /// Results leave this view model only through these callbacks, and every call to
        /// InitializeViewModel replaces them.
        /// </summary>
        public EventCallback<CourseNodeDto> _changeNode { get; set; }
        public EventCallback<(string text, string themeColor)> _showNotificationToast { get; set; }
        public EventCallback<int> _switchVariant { get; set; }
        public EventCallback<int> _switchContent { get; set; }
        public EventCallback<ContentDto> _addContent { get; set; }
        public EventCallback<ContentDto> _editContent { get; set; }
        public EventCallback<ContentDto> _deleteContent { get; set; }
        /// <summary>
        /// These flags are plain properties that raise no change notification; the actions reset
        /// them only after all their awaits succeed.
        /// </summary>
        public bool previewMode { get; set; } = false;
        public bool showConfirmWindow { get; set; } = false;
        public bool ShowConfirmPublishWindow { get; set; } = false;
        public string NodeTitle { get; set; } = "";
        public UserInfoDto UserOfLastEditedContent { get; set; }
        public Telerik.Blazor.Components.TelerikNotification NotificationToast { get; set; }

        private readonly IUserApi _userApi;
        private readonly ICourseNodeApi _courseNodeApi;
        private readonly IMapper _mapper;
        private readonly IStringLocalizer<CourseNodesItemEdit> _localizer;
        private readonly ICourseApi _courseApi;

        private bool _isFetchingUser = false;
        private bool _isSavingNodeTitle = false;
        private int _userId;
        private string _courseId;
        private int _currentNodeId;
        /// <summary>
        /// The dictionary reference comes from the caller, so the write in saveChangesToContent is
        /// seen wherever that dictionary is shared.
        /// </summary>
        private Dictionary<int, CourseNodeDto> _courseContents;
        private CourseNodeDto _currentNodeForEditing;
        private List<ContentDto> _currentVariantContentList;
        private ContentDto _currentContent;

        public CourseNodesEditViewModel(IUserApi userApi, ICourseNodeApi courseNodeApi, IMapper mapper, IStringLocalizer<CourseNodesItemEdit> localizer, ICourseApi courseApi)
        {
            _userApi = userApi;
            _courseNodeApi = courseNodeApi;
            _mapper = mapper;
            _localizer = localizer;
            _courseApi = courseApi;
        }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes. Most methods
        /// below assign the backing fields directly, so their updates raise no notification.
        /// </summary>
        public bool IsFetchingUser
        {
            get => _isFetchingUser;
            set => SetProperty(ref _isFetchingUser, value);
        }
        public bool IsSavingNodeTitle
        {
            get => _isSavingNodeTitle;
            set => SetProperty(ref _isSavingNodeTitle, value);
        }
        public int UserId
        {
            get => _userId;
            set => SetProperty(ref _userId, value);
        }
        public string CourseId
        {
            get => _courseId;
            set => SetProperty(ref _courseId, value);
        }
        public int CurrentNodeId
        {
            get => _currentNodeId;
            set => SetProperty(ref _currentNodeId, value);
        }
        public Dictionary<int, CourseNodeDto> CourseContents
        {
            get => _courseContents;
            set => SetProperty(ref _courseContents, value);
        }
        public CourseNodeDto CurrentNodeForEditing
        {
            get => _currentNodeForEditing;
            set => SetProperty(ref _currentNodeForEditing, value);
        }
        public List<ContentDto> CurrentVariantContentList
        {
            get => _currentVariantContentList;
            set => SetProperty(ref _currentVariantContentList, value);
        }
        public ContentDto CurrentContent
        {
            get => _currentContent;
            set => SetProperty(ref _currentContent, value);
        }

        /// <summary>
        /// Writes the private fields directly rather than IsSavingNodeTitle, so SetProperty raises
        /// no change notification for the busy flag. The flag is cleared even when the save fails.
        /// </summary>
        public async Task SaveNodeTitle()
        {
            _isSavingNodeTitle = true;
            try
            {
                // The whole node is mapped and only the title is overridden, so the rest of the
                // node goes back exactly as held here; int.Parse throws if the stored course id is
                // not numeric.
                CourseNodeInputModel newNode = _mapper.Map<CourseNodeInputModel>(_currentNodeForEditing);
                newNode.Title = NodeTitle;
                CourseNodeDto newNodeDto = await _courseNodeApi.EditCourseNode(int.Parse(_courseId), _currentNodeId, newNode);
                await _changeNode.InvokeAsync(newNodeDto);

                await _showNotificationToast.InvokeAsync((_localizer["Title successfully changed"], "success"));
            }
            finally
            {
                _isSavingNodeTitle = false;
            }
        }
        /// <summary>
        /// Stamps the current user as last author, saves, and replaces _currentContent with the
        /// server's copy before notifying. The confirm window and preview mode close only if every
        /// await succeeds.
        /// </summary>
        public async Task SaveDraft()
        {
            _currentContent.LastUpdateAuthorId = _userId;
            ContentInputModel currentContentInputModel = _mapper.Map<ContentInputModel>(_currentContent);
            _currentContent = await _courseNodeApi.EditCourseNodeContent(int.Parse(_courseId), _currentNodeId, _currentContent.ContentId, currentContentInputModel);
            await _editContent.InvokeAsync(_currentContent);

            await _showNotificationToast.InvokeAsync((_localizer["Draft successfully saved"], "success"));
            showConfirmWindow = false;
            previewMode = false;
        }
        /// <summary>
        /// Saves the draft first, so edits are kept even when publishing is refused. Publishing is
        /// a second edit with the status set to Published, so a successful publish sends two edits,
        /// fires editContent twice and shows two toasts.
        /// </summary>
        public async Task PublishDraft()
        {
            await SaveDraft();

            if (_currentContent.ContentType == Marvin.Models.Constants.ContentType.MathQuestion)
            {
                // A math question needs at least one option marked correct; otherwise the content
                // stays a draft, an error toast is shown and the publish dialog closes.
                if (!_currentContent.Quiz.Options.Any(option => option.IsCorrect))
                {
                    await _showNotificationToast.InvokeAsync((_localizer["The correct answer must be set"], "error"));
                    ShowConfirmPublishWindow = false;
                    return;
                }
            }

            _currentContent.PublishStatus = Marvin.Models.Constants.PublishStatusValues.Published;

            _currentContent.LastUpdateAuthorId = _userId;
            ContentInputModel currentContentInputModel = _mapper.Map<ContentInputModel>(_currentContent);
            _currentContent = await _courseNodeApi.EditCourseNodeContent(int.Parse(_courseId), _currentNodeId, _currentContent.ContentId, currentContentInputModel);
            await _editContent.InvokeAsync(_currentContent);

            await _showNotificationToast.InvokeAsync((_localizer["Draft successfully published"], "success"));
            ShowConfirmPublishWindow = false;
        }
        /// <summary>
        /// Deletes on the server first, then passes the now-deleted content to deleteContent; no
        /// dialog or preview flag is changed.
        /// </summary>
        public async Task DiscardDraft()
        {
            await _courseNodeApi.DeleteCourseNodeContent(int.Parse(_courseId), _currentNodeId, _currentContent.ContentId);
            await _deleteContent.InvokeAsync(_currentContent);

            await _showNotificationToast.InvokeAsync((_localizer["Draft successfully discarded"], "success"));
        }

        public async Task EditContent()
        {
            //If draft variant does not exist >>> Create new version variant with published status as draft <<<
            if (_currentNodeForEditing.ContentDtos.Find(content =>
                content.ContentVariant == _currentContent.ContentVariant &&
                content.PublishStatus == Marvin.Models.Constants.PublishStatusValues.Draft) == null)
            {
                // The new draft copies the current content with its status forced to Draft and is
                // added under the course's default culture; the server's copy becomes current and
                // is sent to addContent.
                ContentInputModel currentContentInputModel = _mapper.Map<ContentInputModel>(_currentContent);
                currentContentInputModel.PublishStatus = Marvin.Models.Constants.PublishStatusValues.Draft;
                string defaultCultureCode = await _courseApi.GetDefaultCulture(int.Parse(_courseId));
                _currentContent = await _courseNodeApi.AddCourseNodeContent(int.Parse(_courseId), _currentNodeId, defaultCultureCode, currentContentInputModel);

                await _addContent.InvokeAsync(_currentContent);
                await _showNotificationToast.InvokeAsync((_localizer["Draft successfully created"], "success"));
            }
            else //If draft variant exist >>> Switch to that version un-published version <<<
            {
                // The draft was detected in the node's ContentDtos, but its position is taken from
                // _currentVariantContentList, because switchContent receives an index into that
                // list.
                var foundVariant = _currentVariantContentList.Find(content =>
                    content.ContentVariant == _currentContent.ContentVariant &&
                    content.PublishStatus == Marvin.Models.Constants.PublishStatusValues.Draft);

                await _switchContent.InvokeAsync(_currentVariantContentList.IndexOf(foundVariant));
            }
        }
        /// <summary>
        /// Turns the current content back into a draft in place and saves it; previewMode is left
        /// unchanged.
        /// </summary>
        public async Task UnpublishContent()
        {
            _currentContent.PublishStatus = Marvin.Models.Constants.PublishStatusValues.Draft;
            _currentContent.LastUpdateAuthorId = _userId;
            ContentInputModel currentContentInputModel = _mapper.Map<ContentInputModel>(_currentContent);
            _currentContent = await _courseNodeApi.EditCourseNodeContent(int.Parse(_courseId), _currentNodeId, _currentContent.ContentId, currentContentInputModel);
            await _editContent.InvokeAsync(_currentContent);

            await _showNotificationToast.InvokeAsync((_localizer["Draft successfully unpublished"], "success"));
            showConfirmWindow = false;
        }
        /// <summary>
        /// Unlike SaveDraft, this also records LastUpdateAuthorComment, and it fires no callback or
        /// toast. Afterwards the held node is written into the dictionary under the current node
        /// id, which adds the key if it is missing.
        /// </summary>
        public async Task saveChangesToContent()
        {
            _currentContent.LastUpdateAuthorId = _userId;
            _currentContent.LastUpdateAuthorComment = LastUpdateAuthorComment;
            ContentInputModel currentContentInputModel = _mapper.Map<ContentInputModel>(_currentContent);
            _currentContent = await _courseNodeApi.EditCourseNodeContent(int.Parse(_courseId), _currentNodeId, _currentContent.ContentId, currentContentInputModel);
            _courseContents[_currentNodeId] = _currentNodeForEditing;
        }

        /// <summary>
        /// Stores every argument and seeds NodeTitle from the node without fetching anything; the
        /// awaited Task.Delay(0) completes at once.
        /// </summary>
        public async Task InitializeViewModel(
            int userId,
            string courseId,
            int currentNodeId,
            Dictionary<int, CourseNodeDto> courseContents,
            CourseNodeDto currentNodeForEditing,
            List<ContentDto> currentVariantContentList,
            ContentDto currentContent,
            EventCallback<CourseNodeDto> changeNode,
            EventCallback<(string text, string themeColor)> showNotificationToast,
            EventCallback<int> switchVariant,
            EventCallback<int> switchContent,
            EventCallback<ContentDto> addContent,
            EventCallback<ContentDto> editContent,
            EventCallback<ContentDto> deleteContent)
        {
            _userId = userId;
            _courseId = courseId;
            _currentNodeId = currentNodeId;
            _courseContents = courseContents;
            _currentNodeForEditing = currentNodeForEditing;
            _currentVariantContentList = currentVariantContentList;
            _currentContent = currentContent;
            _changeNode = changeNode;
            _showNotificationToast = showNotificationToast;
            _switchVariant = switchVariant;
            _switchContent = switchContent;
            _addContent = addContent;
            _editContent = editContent;
            _deleteContent = deleteContent;
            NodeTitle = currentNodeForEditing.Title;
            await Task.Delay(0);
        }

        /// <summary>
        /// On the first call _courseId is still null, so any non-null course id triggers the full
        /// initialization below.
        /// </summary>
        public async Task ParametersSetViewModel(
            int userId,
            string courseId,
            int currentNodeId,
            Dictionary<int,
            CourseNodeDto> courseContents,
            CourseNodeDto currentNodeForEditing,
            List<ContentDto> currentVariantContentList,
            ContentDto currentContent,
            EventCallback<CourseNodeDto> changeNode,
            EventCallback<(string text, string themeColor)> showNotificationToast,
            EventCallback<int> switchVariant,
            EventCallback<int> switchContent,
            EventCallback<ContentDto> addContent,
            EventCallback<ContentDto> editContent,
            EventCallback<ContentDto> deleteContent)
        {
            // A different course means full re-initialization, callbacks included.
            if (courseId != _courseId)
                await InitializeViewModel(
                userId,
                courseId,
                currentNodeId,
                courseContents,
                currentNodeForEditing,
                currentVariantContentList,
                currentContent,
                changeNode,
                showNotificationToast,
                switchVariant,
                switchContent,
                addContent,
                editContent,
                deleteContent);
            // For either course, the node and content state, preview mode and last editor are refreshed.
            {
                _currentNodeId = currentNodeId;
                _courseContents = courseContents;
                _currentNodeForEditing = currentNodeForEditing;
                _currentVariantContentList = currentVariantContentList;
                _currentContent = currentContent;
                NodeTitle = currentNodeForEditing.Title;
                previewMode = false;

                // An author id of 0 means no recorded author, so no lookup is made and
                // UserOfLastEditedContent stays null. It is cleared before the lookup so the
                // previous content's editor is not shown. If GetUserById throws, the busy flag is
                // still cleared and the exception reaches the caller.
                bool lastUpdateAuthorExists = currentContent.LastUpdateAuthorId != 0;
                UserOfLastEditedContent = null;
                _isFetchingUser = true;
                try
                {
                    if (lastUpdateAuthorExists)
                        UserOfLastEditedContent = await _userApi.GetUserById(currentContent.LastUpdateAuthorId);
                }
                finally
                {
                    _isFetchingUser = false;
                }
            }
        }
    }
}
