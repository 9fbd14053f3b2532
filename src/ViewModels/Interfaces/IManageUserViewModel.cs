/*
 * Describes a user administration view model. It holds the user list, the user being edited with
 * an optional organization id, registration and extra parameters, and the caller's role. It also
 * holds references to a Telerik grid, window and notification. Import is a separate path: LoadFile
 * reads a file into ImportUserDtos, ImportOrganizationId and ImportUserRole apply to that batch,
 * and Import and CloseImportModal finish or cancel it. Deletion goes through UserToDelete, a modal
 * flag, ConfirmDelete and CloseDeleteModal.
 */
using APIServices.Interfaces;
using APIServices.Models;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Serilog;
using BelraNo.Client.ViewModels.Implementations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IManageUserViewModel
    {
        bool deleteModalShow { get; set; }
        UserInfoDto UserToDelete { get; set; }
        /// <summary>
        /// A list of booleans, likely for yes and no choices in a form or grid. Its contents are
        /// set by the implementation.
        /// </summary>
        List<bool> BoolOptions { get; set; }
        UserInfoDto CurrentlyEditedUser { get; set; }
        RegisterParameters RegisterParameters { get; set; }
        ExtraParameters ExtraParameters { get; set; }
        UserRole userRole { get; set; }
        TelerikWindow TelerikWindow { get; set; }
        bool ShowModal { get; set; }

        bool ShowImportModal { get; set; }

        int ImportOrganizationId { get;set; }
        UserRole ImportUserRole { get; set; }

        string OrganizationName { get; set; }
        /// <summary>
        /// Synchronous, so the organization must be found among data already held, such as
        /// Organizations.
        /// </summary>
        OrganizationDto GetOrganization(UserInfoDto user);
        List<UserInfoDto> UserDtos { get; set; }

        List<UserInfoDto> ImportUserDtos { get; set; }
        TelerikGrid<UserInfoDto> TelerikGrid { get; set; }
        UserInfoDto newUser { get; set; }
        TelerikNotification CreateUserRef { get; set; }
        /// <summary>
        /// Nullable, so an edited user may have no organization selected.
        /// </summary>
        int? CurrentlyEditedUserOrganization { get; set; }
        List<OrganizationDto> Organizations { get; set; }
        Task LoadFile(InputFileChangeEventArgs eventArgs);
        Task HandleValidSubmit();
        /// <summary>
        /// Maps one role to an array of strings rather than a single label.
        /// </summary>
        string[] GetViewRole(UserRole userRole);
        void ModalCancel();

        void ModalShow();

        /// <summary>
        /// Receives the Telerik grid state event for UserInfoDto rows.
        /// </summary>
        void OnStateInitHandler(GridStateEventArgs<UserInfoDto> args);

        Task UpdateHandler(GridCommandEventArgs args);


        /// <summary>
        /// DeleteHandler and DeleteUser both take a grid command, giving two delete entry points
        /// alongside the modal path.
        /// </summary>
        Task DeleteHandler(GridCommandEventArgs args);


        Task DeleteUser(GridCommandEventArgs args);

        Task EditUser(GridCommandEventArgs args);

        Task InitializeViewModel(Task<AuthenticationState> authenticationState);
        Task ConfirmDelete();
        void CloseDeleteModal();
        void CloseImportModal();
        Task Import();
    }
}
