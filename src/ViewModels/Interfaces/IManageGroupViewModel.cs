/*
 * Describes a group management view model across organizations. It holds the user's info, two
 * group lists (Groups and AllGroups), the organizations, and the currently chosen organization
 * with its group types. Groups are created, updated and deleted through Telerik grid commands,
 * with toasts shown through ShowNotificationToast.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IManageGroupViewModel
    {
        string Error { get; set; }
        bool IsLoading { get; set; }
        UserInfoDto UserInfo { get; set; }
        List<GroupDto> Groups { get; set; }
        List<GroupDto> AllGroups { get; set; }
        List<OrganizationDto> Organizations { get; set; }

        /// <summary>
        /// Held alongside CurrentOrg, so the chosen organization is stored both as an id and as a
        /// DTO.
        /// </summary>
        int CurrentOrgId { get; set; }
        OrganizationDto CurrentOrg { get; set; }
        int CurrentOrgGroupTypeId { get; set; }
        List<GroupTypeDto> CurrentOrgGroupTypes { get; set; }
        TelerikNotification NotificationToast { get; set; }

        Task CreateGroup(GridCommandEventArgs args);

        Task UpdateGroup(GridCommandEventArgs args);

        Task DeleteGroup(GridCommandEventArgs args);

        /// <summary>
        /// Takes no arguments, unlike GetOrgGroupTypes, which is handed an organization explicitly.
        /// </summary>
        Task OrgDropdownOnChange();

        Task GetOrgGroupTypes(OrganizationDto org);

        void ResetCurrentOrg();

        /// <summary>
        /// The only member here that receives the authentication state.
        /// </summary>
        Task InitializeViewModel(Task<AuthenticationState> authenticationState);
        void ShowNotificationToast(string text, string themeColor);
    }
}
