/*
 * Defines the view model for editing one course node and its content. InitializeViewModel and
 * ParametersSetViewModel take the same fourteen arguments, named for the component's
 * initialization and parameter-set stages. Through them the host supplies the user, the course,
 * the node map keyed by node id, the node and content being edited, and seven EventCallbacks. The
 * editor reports back through those callbacks instead of changing the host's state itself: a node
 * change, a toast as a (text, themeColor) pair, switching variant or content, and adding, editing
 * or deleting content. The draft workflow is SaveDraft, PublishDraft and DiscardDraft, alongside
 * UnpublishContent. showConfirmWindow and ShowConfirmPublishWindow are the flags for the two
 * confirmation windows. The node title is saved separately through SaveNodeTitle, with
 * IsSavingNodeTitle as its busy flag.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared;

namespace BelraNo.Client.ViewModels.Interfaces;

internal interface ICourseNodesEditViewModel
{
    bool IsSavingNodeTitle { get; set; }
    bool IsFetchingUser { get; set; }
    int UserId { get; set; }
    /// <summary>
    /// The course id is a string here, while node ids are ints.
    /// </summary>
    string CourseId { get; set; }
    int CurrentNodeId { get; set; }
    Dictionary<int, CourseNodeDto> CourseContents { get; set; }
    CourseNodeDto CurrentNodeForEditing { get; set; }
    ContentDto CurrentContent { get; set; }
    EventCallback<CourseNodeDto> _changeNode { get; set; }
    /// <summary>
    /// The tuple names make up the toast message: its text and a theme color.
    /// </summary>
    EventCallback<(string text, string themeColor)> _showNotificationToast { get; set; }
    EventCallback<int> _switchVariant { get; set; }
    EventCallback<int> _switchContent { get; set; }
    EventCallback<ContentDto> _addContent { get; set; }
    EventCallback<ContentDto> _editContent { get; set; }
    EventCallback<ContentDto> _deleteContent { get; set; }
    bool previewMode { get; set; }
    string LastUpdateAuthorComment { get; set; }
    string NodeTitle { get; set; }
    UserInfoDto UserOfLastEditedContent { get; set; }
    bool showConfirmWindow { get; set; }
    bool ShowConfirmPublishWindow { get; set; }
    TelerikNotification NotificationToast { get; set; }
    Task SaveNodeTitle();
    Task SaveDraft();
    Task PublishDraft();
    Task DiscardDraft();
    Task EditContent();
    Task UnpublishContent();
    Task saveChangesToContent();

    /// <summary>
    /// currentVariantContentList has no matching property on the interface, so keeping it is up to
    /// the implementation.
    /// </summary>
    Task
        InitializeViewModel(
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
            EventCallback<ContentDto> deleteContent);

    Task
        ParametersSetViewModel(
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
            EventCallback<ContentDto> deleteContent);
}
