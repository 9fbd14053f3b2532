/*
 * Describes an organization management view model. Organizations are created, updated and deleted
 * through grid commands, and goToOrg is also driven by a grid command. Deletion runs through
 * OrgToDelete, deleteModalShow, ConfirmDelete and CloseDeleteModal. An image flow opens with
 * ImageModalShow for one organization and ends with Upload.
 */
using Marvin.Models.Constants;
using Telerik.Blazor.Components;
using Marvin.Models.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IManageOrganizationViewModel
    {
        bool CropImageModalShow { get; set; }
        bool deleteModalShow { get; set; }
        string Error { get; set; }
        bool IsLoading { get; set; }
        OrganizationDto OrgToDelete { get; set; }
        List<OrganizationDto> Organizations { get; set; }
        TelerikNotification NotificationToast { get; set; }

        Task CreateOrg(GridCommandEventArgs args);


        Task UpdateOrg(GridCommandEventArgs args);


        Task DeleteOrg(GridCommandEventArgs args);

        void goToOrg(GridCommandEventArgs args);
        void ShowNotificationToast(string text, string themeColor);

        /// <summary>
        /// Takes a UserRole and an organization name instead of the authentication state used by
        /// most other view models.
        /// </summary>
        Task InitializeViewModel(UserRole userRole, string organizationName);
        Task ConfirmDelete();
        void CloseDeleteModal();
        void ImageModalShow(OrganizationDto organizationDto);
        /// <summary>
        /// Receives the image as a base64 string and returns void, so the caller does not await any
        /// upload it starts.
        /// </summary>
        void Upload(string imageBase64);
    }
}
