/*
 * Describes the read-only course navigation tree. It holds tree items, course nodes keyed by int,
 * expanded and selected items, and an optional navigation action. It has no editing members. The
 * host supplies the nodes, current node id, an error string, the visited node ids and a menu
 * toggle callback through two methods with identical parameters.
 */
using APIServices.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using Marvin.Models.Dtos;
using Serilog;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface INavTreeSmallViewModel
    {
        /// <summary>
        /// Nullable, so the tree can exist with no navigation action attached.
        /// </summary>
        Action<int>? NavigateToNode { get; set; }
        TreeItem SelectedItem { get; set; }

        List<TreeItem> ContentItems { get; set; }
        /// <summary>
        /// Nullable here, while the setup methods take a non-nullable dictionary.
        /// </summary>
        Dictionary<int, CourseNodeDto>? CourseContents { get; set; }
        IEnumerable<object> ExpandedItems { get; set; }
        Task ToggleNavNodesMenu();
        void extendedTreeItems(bool extended);
        /// <summary>
        /// visited lists node ids as ints, and error is passed in as a plain string rather than
        /// produced here.
        /// </summary>
        Task InitializedViewModel(Action<int>? navigateToNode, Dictionary<int, CourseNodeDto> courseContents, int currentNodeId,
            string error, List<int> visited, EventCallback onToggleNavNodesMenuButton);
        Task ParametersSetViewModel(Action<int>? navigateToNode, Dictionary<int, CourseNodeDto> courseContents, int currentNodeId,
            string error, List<int> visited, EventCallback onToggleNavNodesMenuButton);
    }
}
