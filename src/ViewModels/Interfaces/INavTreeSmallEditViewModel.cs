/*
 * Describes the editable course navigation tree. It holds tree items built over course nodes keyed
 * by int, the expanded, selected and last clicked items, and a context menu with its command list.
 * It also holds a confirm window with a title and text, an AI generation popup with settings and a
 * prompt, and a TreeUnchanged flag paired with saveChangesToTree. The host passes navigation, menu
 * toggle, toast and content-changed callbacks through InitializeViewModel and
 * ParametersSetViewModel, which share the same seven parameters.
 */
using APIServices.Models;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Telerik.Blazor.Components;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Classes;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Marvin.Models.Constants;

namespace BelraNo.Client.ViewModels.Interfaces
{
    internal interface INavTreeSmallEditViewModel
    {
        string Error { get; set; }
        bool IsLoading { get; set; }

        bool ShowAISettingsPopup { get; set; }
        AiSettings AiSettings { get; set; }

        /// <summary>
        /// Paired with saveChangesToTree, which is synchronous and takes no arguments.
        /// </summary>
        bool TreeUnchanged {get; set;}
        string ConfirmText { get; set; }
        string ConfirmTitle { get; set; }
        string CourseGeneratePrompt { get; set; }

        List<TreeItem> ContentItems { get; set; }
        Dictionary<int, CourseNodeDto> CourseContents { get; set; }
        IEnumerable<object> ExpandedItems { get; set; }
        bool ConfirmWindow { get; set; }

        TreeItem SelectedItem { get; set; }
        TelerikContextMenu<ContextMenuItem> ContextMenu { get; set; }
        List<ContextMenuItem> EditNodeCommandsMenu { get; set; }
        /// <summary>
        /// Has the same type as the courseContentsChanged parameter, so the callback given at setup
        /// can be stored here and raised with the whole dictionary.
        /// </summary>
        EventCallback<Dictionary<int, CourseNodeDto>> CourseContentsChanged { get; set; }
        /// <summary>
        /// Held separately from SelectedItem, so the item under a right-click and the selected item
        /// can differ.
        /// </summary>
        TreeItem LastClickedItem { get; set; }

        void selectNode(int nextNodeId);
        void changeNode(CourseNodeDto changedNode);
        void saveChangesToTree();
        /// <summary>
        /// Takes no node id, so the node it deletes has to come from state already held, such as
        /// the selected or last clicked item.
        /// </summary>
        Task deleteNode();
        Task GenerateWithAI();
        /// <summary>
        /// Receives the Telerik TreeView drop event, which carries the dragged and target items.
        /// </summary>
        void moveNode(TreeViewDropEventArgs args);

        /// <summary>
        /// Both sibling ids default to 0, so a caller can pass only the parent, as in addNode(5),
        /// and leave the position to those defaults.
        /// </summary>
        Task addNode(int parentId, int prevSiblingId = 0, int nextSiblingId = 0);
        Task clickHandler(ContextMenuItem item);
        /// <summary>
        /// Receives the mouse event with the item, so the menu can open at the pointer for that
        /// item.
        /// </summary>
        Task showContextMenu(MouseEventArgs e, TreeItem item);

        Task ToggleNavNodesMenu();
        void closeConfirmWindow();
        void openConfirmWindow();
        void extendedTreeItems(bool extended);
        /// <summary>
        /// navigateToNode is a plain Action&lt;int&gt;, while the toggle, toast and content-changed
        /// hooks are Blazor EventCallbacks. The toast callback carries a (message, type) tuple.
        /// </summary>
        Task InitializeViewModel(
            int currentNodeId,
            Dictionary<int, CourseNodeDto> courseContents,
            string courseId,
            Action<int> navigateToNode,
            EventCallback onToggleNavNodesMenuButton,
            EventCallback<(string message, string type)> showNotificationToast,
            EventCallback<Dictionary<int, CourseNodeDto>> courseContentsChanged
        );
        Task ParametersSetViewModel(
            int currentNodeId,
            Dictionary<int, CourseNodeDto> courseContents,
            string courseId,
            Action<int> navigateToNode,
            EventCallback onToggleNavNodesMenuButton,
            EventCallback<(string message, string type)> showNotificationToast,
            EventCallback<Dictionary<int, CourseNodeDto>> courseContentsChanged
        );
    }
}
