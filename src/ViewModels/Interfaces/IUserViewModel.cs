/*
 * Declares the contract for a user profile view model: the user's info, courses, images, email,
 * name, organization and profile picture, flags for loading and the crop modal, and operations to
 * initialize from the authentication state, update the info, upload an image and build course
 * statistics paths.
 */
using APIServices.Models;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public  interface IUserViewModel
    {
        bool CropImageModalShow { get; set; }
        bool IsLoading { get; set; }
        UserInfoDto UserInfo { get; set; }
        string message { get; set; }
        List<UserCourseDto> UserCourses { get; set; }
        List<string> UserImages { get; set; }
        string userEmail { get; set; }
        string userName { get; set; }
        string OrganizationName { get; set; }
        string ProfilePicture { get; set; }
        TelerikNotification UpdateUserNotificationRef { get; set; }
        Task UpdateUserInfo();
        string GetCourseStatisticsPath(int courseId);
        string OpenCourseStatistics(int courseId, int? groupId);
        void SetUserImage(string image);
        void SendLocalEmail(UserCourseDto course);
        Task InitializeViewModel(Task<AuthenticationState> authenticationState);
        /// <summary>
        /// Takes the image as a base64 string, not a stream or file.
        /// </summary>
        Task Upload(string imageBase64);
    }
}
