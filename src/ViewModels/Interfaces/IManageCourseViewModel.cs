/*
 * Describes the view model behind course editing. It holds course nodes keyed by int, the current
 * node id, and tab indices for content variant and publish status. It also holds the selected
 * variant, the content lists for the current node and variant, and the content or node being
 * edited. Content is added, edited and deleted through void methods. Content types are created
 * asynchronously, and notifications go out through a Telerik toast reference. InitializeViewModel
 * and ParametersSetViewModel take the same course and node ids as strings plus the authentication
 * state.
 */
using APIServices.Models;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using BelraNo.Client.Shared;
using BelraNo.Client.ViewModels.Implementations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IManageCourseViewModel
    {
        bool IsLoading { get; set; }
        string Error { get; set; }
        int userId { get; set; }
        int CurrentNodeId { get; set; }
        /// <summary>
        /// Together with PublishStatusActiveTabIndex, these are plain integers. The matching
        /// tab-changed handlers receive the new index.
        /// </summary>
        int ActiveTabIndex { get; set; }
        int PublishStatusActiveTabIndex { get; set; }
        ContentVariantValues CurrentVariant { get; set; }
        /// <summary>
        /// The only get-only member here. Callers can read the variant set but cannot replace it
        /// through this interface.
        /// </summary>
        ReadOnlyCollection<ContentVariantValues> Variants { get; }
        Dictionary<int, CourseNodeDto> CourseContents { get; set; }
        List<ContentDto> CurrentContentList { get; set; }
        List<ContentDto> CurrentVariantContentList { get; set; }
        /// <summary>
        /// Nullable, so no node may be under edit at a given time.
        /// </summary>
        CourseNodeDto? CurrentlyEditedNode { get; set; }
        ContentDto CurrentContent { get; set; }
        TelerikNotification NotificationToast { get; set; }
        /// <summary>
        /// Holds a component reference to the small editable navigation tree, letting the view
        /// model reach that component directly.
        /// </summary>
        CourseNavTreeSmallEdit CourseNavTreeSmallEditRef { get; set; }

        /// <summary>
        /// Answers synchronously for a variant and publish status pair, so it can only use state
        /// already held by the view model.
        /// </summary>
        bool contentExists (ContentVariantValues variant, PublishStatusValues status);
        Task createContentType(ContentType contentType);
        void navigateToNode(int nextNodeId);
        void ShowNotificationToast(string text, string themeColor);
        void VariantTabChangedHandler(int newIndex);
        void PublishStatusTabChangedHandler(int newIndex);
        void ChangeNode(CourseNodeDto changedNode);
        void AddContent(ContentDto content);
        void EditContent(ContentDto content);
        void DeleteContent(ContentDto content);
        void ExitEditor();
        /// <summary>
        /// Asynchronous, unlike most members here, and takes the node id as int.
        /// </summary>
        Task<string> GetNodeName(int nodeId);
        Task InitializeViewModel(string courseId, string nodeId, Task<AuthenticationState> authenticationState);
        Task ParametersSetViewModel(string courseId, string nodeId, Task<AuthenticationState> authenticationState);
    }
}
