/*
 * Backs the user profile page. It loads the signed-in user's info, claims, organization name and
 * registered courses, redirects users who have not accepted the active agreement, and lets them
 * change display name and picture. InitializeViewModel must run first, because UpdateUserInfo and
 * Upload work on the _userInfo it loads. Both also report through UpdateUserNotificationRef, which
 * the view must set beforehand. Properties set through SetProperty raise change notifications for
 * bound views; the plain auto-properties do not.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;
using Marvin.Models.InputModels;
using APIServices.Implementations;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelraNo.Client.ViewModels.Implementations
{

    public class UserViewModel : ObservableObject, IUserViewModel
    {
        private readonly UserInfoCache _userInfoCache;
        private readonly IAgreementApi _agreementApi;
        private readonly IUserApi _userApi;
        private readonly IUserCourseApi _userCourseApi;
        private readonly IBlobStorageApi _blobStorageApi;
        private readonly IOrganizationApi _organizationApi;
        private readonly NavigationManager _navigationManager;
        private readonly IJSRuntime _js;
        public List<string> UserImages { get; set; } = new List<string>();
        public string message { get; set; } = "";
        public UserViewModel(UserInfoCache userInfoCache,IAgreementApi agreementApi, IUserApi userApi, IUserCourseApi userCourseApi, IBlobStorageApi blobStorageApi, NavigationManager navigationManager, IJSRuntime js, IOrganizationApi organizationApi)
        {
            _userInfoCache = userInfoCache;
            _agreementApi = agreementApi;
            _userApi = userApi;
            _userCourseApi = userCourseApi;
            _blobStorageApi = blobStorageApi;
            _navigationManager = navigationManager;
            _js = js;
            _organizationApi = organizationApi;
        }

        public string userEmail { get; set; }
        public string OrganizationName { get; set; }
        public string userName { get; set; }
        public string ProfilePicture { get; set; }
        public TelerikNotification UpdateUserNotificationRef { get; set; } 

        //Variabels = get set + INotify
        private bool _isLoading;
        /// <summary>
        /// Raises change notification so a bound view can show or hide a loading indicator while
        /// InitializeViewModel runs.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        private List<UserCourseDto> _userCourses = null!;
        public List<UserCourseDto> UserCourses
        {
            get => _userCourses;
            set => SetProperty(ref _userCourses, value);
        }

        private UserInfoDto _userInfo = null!;
        public UserInfoDto UserInfo
        {
            get => _userInfo;
            set => SetProperty(ref _userInfo, value);
        }
        public bool CropImageModalShow { get; set; }

        //Methods
        public async Task UpdateUserInfo()
        {
            // Copies the edited name and picture into the cached object first, so the same values
            // are sent to the API. Only those two fields are sent. The cache is then refreshed,
            // the result shown, and the page navigates to /user without a full reload.
            _userInfo.DisplayName = userName;
            _userInfo.ProfileImage = ProfilePicture;
            await _userApi.EditUser(_userInfo.UserID, new UserInputModel { DisplayName = _userInfo.DisplayName, ProfileImage = _userInfo.ProfileImage });
            await _userInfoCache.UpdateUserInfo();
            UpdateUserNotificationRef.Show(new NotificationModel() { Text = "User has been updated", ThemeColor = "success" });
            _navigationManager.NavigateTo("/user", false, false);
        }

        public void SetUserImage(string image)
        {
            ProfilePicture = image;
        }
        private async Task GetSelectedUserImages()
        {
            // Fills the list only when empty, so calling it again does not add duplicates.
            if(UserImages.Count  == 0)
            {
                UserImages.Add("images/Avatars/avatar_woman_red.png");
                UserImages.Add("images/Avatars/avatar_man_blond.png");
                UserImages.Add("images/Avatars/avatar_woman_blue.png");
                UserImages.Add("images/Avatars/avatar_guide.png");
                UserImages.Add("images/Avatars/avatar_woman_blond.png");
                UserImages.Add("images/Avatars/avatar_man_red.png");
                UserImages.Add("images/Avatars/avatar_woman_green.png");
                UserImages.Add("images/Avatars/avatar_man_hat.png");
                UserImages.Add("images/Avatars/avatar_guide_4.png");
            }
            await Task.Delay(0);
        }


        public string GetCourseStatisticsPath(int courseId)
        {
            return $"/courses/{courseId}/statistics";
        }

        /// <summary>
        /// The group id is optional: courseId 5 with groupId null yields "/courses/5/statistics/",
        /// ending in a slash.
        /// </summary>
        public string OpenCourseStatistics(int courseId, int? groupId)
        {
            return $"/courses/{courseId}/statistics/{groupId}";
        }
        public void SendLocalEmail(UserCourseDto course)
        {
            var toaddress = "support@learning-portal.example";
            var subject = "Learning Portal - User Requests Time Extension";

            // A null EnrollEnd leaves the date empty. Otherwise the date is formatted
            // day/month/two-digit year with a 24-hour time.
            var messageBody = $@"
                    User: {UserInfo.UserName}
                    Course: {course.Course.Name} {course.Course.ShortDescription} 
                    Enrollment Ended: {course.EnrollEnd?.ToString("dd/MM/yy HH:mm")}";

            // The returned task is not awaited, so this method returns before the script function
            // runs and its outcome is not observed here.
            _js.InvokeAsync<object>(
                "SendLocalEmail",
                new object[] { toaddress, subject, messageBody }
            );
        }

        public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
        {
            //start Loading...
            IsLoading = true;

            _userInfo = await _userInfoCache.GetUserInfo();
            var authenticationStateExtracted = await authenticationState;
            // int.Parse throws if the claim is missing or not numeric, so initialization stops
            // with IsLoading still true.
            var userId = int.Parse(authenticationStateExtracted.User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId")?.Value!);
            var userRoleString = (await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value;
            UserRole userRole;
            // Case-insensitive parse; its result is ignored, so an unrecognised or missing role
            // leaves userRole at the enum's default value.
            Enum.TryParse(userRoleString, true, out userRole);
            var claims = authenticationStateExtracted.User.Claims; 
            // Takes the text between the first and second double quote, e.g. a value of ["x"]
            // gives x. A missing claim gives null; a value without quotes throws
            // IndexOutOfRangeException.
            userEmail = claims.FirstOrDefault(m => m.Type == "emails")?.Value.Split('"')[1] ;
            var organizationId = await _userApi.GetOrganizationIdForUser(userId);
            OrganizationName = (await _organizationApi.GetOrganization(organizationId)).LongName;
            string agreementUri = await _agreementApi.GetAgreementTypeAndUri();
            
            // When the cache returns no user, the redirect check, profile defaults and course list
            // are skipped; only the email and organization name set above are filled.
            if (_userInfo is not null)
            {
                if (userRole != UserRole.Admin)
                {
                    if (await _agreementApi.hasUserAcceptedActiveAgreement(userId, agreementUri) == false)
                    {
                        // Navigation does not stop this method, so the profile and courses still
                        // load even when the user is sent to the agreement page.
                        _navigationManager.NavigateTo("/" + agreementUri, false, false);
                    }
                }
                ProfilePicture = _userInfo.ProfileImage;
                userName = _userInfo.DisplayName;
                if (_userInfo.ProfileImage == null)
                {
                    ProfilePicture = "images/profile-placeholder.png";
                }
                await GetSelectedUserImages();
                var registeredCourses = await _userCourseApi.GetRegisteredCourses(userId);
                // Sorted by group name so courses of the same group appear together.
                UserCourses = registeredCourses.OrderBy(uc => uc.GroupName).ToList();

                
            }
            IsLoading = false;
        }       
       

        public async Task Upload(string imageBase64)
        {
            // The crop dialog is closed before uploading, whatever the outcome.
            CropImageModalShow = false;
            var img = new ImageInputModel
            {
                Image = Convert.FromBase64String(imageBase64.Replace("data:image/png;base64,", "")),
                Name = Guid.NewGuid().ToString() + ".png"
            };
            // Names each upload with a new GUID, so earlier images of the same user are not
            // overwritten.
            if(await _blobStorageApi.UploadUserImage(_userInfo.UserID, img))
            {
                var imageUrl = "https://userstorage.example/userblobs/" 
                    + $"u-{_userInfo.UserID}/{img.Name}";
                // Only the displayed picture changes here; the user record keeps the old image
                // until UpdateUserInfo sends ProfilePicture to the API.
                ProfilePicture = imageUrl;
                UpdateUserNotificationRef.Show(new NotificationModel() { Text = "Uploaded image successfully", ThemeColor = "success" });
            } else
            {
                UpdateUserNotificationRef.Show(new NotificationModel() { Text = "Could not upload the image", ThemeColor = "error" });
            }
            
        }
    }
}
