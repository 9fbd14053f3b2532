/*
 * Backs a page that manages which users belong to which courses, open to signed-in users whose
 * role is not below Admin. InitializeViewModel reads the user id, email and role from the
 * authentication claims. It sends lower roles to "/user" and otherwise loads data through
 * UpdateUsers. UpdateUsers chooses the scope by role: everything for a SuperAdmin and one
 * organization for an Admin. It then joins course memberships with user records into
 * UsersInCourse. Adding or removing a course user calls the course users API and then reloads
 * through UpdateUsers.
 */
using APIServices.Interfaces;
using APIServices.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Serilog;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;
using Microsoft.Extensions.Localization;


namespace BelraNo.Client.ViewModels.Implementations
{
    public class UserCourseViewModel : ObservableObject, IUserCourseViewModel
    {
        
        private ICourseApi _courseAPI;
        private IUserApi _userApi;
        private ICourseUsersApi _courseUsersApi;
        private static readonly Serilog.ILogger SLog = Log.ForContext<UserCourseViewModel>();
        private readonly IStringLocalizer<UserCourse> _localizer;


        private NavigationManager _navigationManager;
        private int userId { get; set; }
        private string userEmail;
        private UserRole userRole;
        public List<UserInfoDto> AllUsers { get; set; }
        public List<UserInfoDto> Users { get; set; }

        public List<UserCourseDto> CourseUsers { get; set; }

        public List<CourseUser> UsersInCourse { get; set; } = new();
        public List<CourseDto> Courses { get; set; }


        /// <summary>
        /// Starts true and is set through SetProperty so the page is notified of changes. It stays
        /// true when InitializeViewModel redirects.
        /// </summary>
        private bool _isBusy = true;
        public bool isBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool isAddingNewUser { get; set; }


        public UserCourseViewModel(
            ICourseUsersApi courseUsersApi,
              IUserApi userApi,
            ICourseApi courseAPI, 
            NavigationManager navigationManager,
            IStringLocalizer<UserCourse> localizer

            )
        {
            _courseUsersApi = courseUsersApi;
            _courseAPI = courseAPI;
            _userApi = userApi;
            _navigationManager = navigationManager;
            _localizer = localizer;
        }


        /// <summary>
        /// Changes the state of AddNewUser checkbox
        /// </summary>
        /// <param name="isChecked"></param>
        public void UpdateAddNewUser(bool isChecked)
        {
            isAddingNewUser = isChecked;
        }


        /// <summary>
        /// Gets the user information from the claims
        /// </summary>
        /// <param name="authenticationState"></param>
        /// <returns></returns>
        public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
        {
            isBusy = true;
            // The claim has to be present and hold an integer, otherwise claim.Value or int.Parse
            // throws.
            var claim = (await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId");
            userId = int.Parse(claim.Value);


            var emailclaim = (await authenticationState).User.Claims.Where(m => m.Type == "emails").ToList();
            // Takes the first "emails" claim; First throws InvalidOperationException when there is
            // none.
            userEmail = emailclaim.First().Value; ;


            // Parses the role case-insensitively. If parsing fails, userRole gets the default
            // UserRole value.
            Enum.TryParse((await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole").Value, true, out userRole);

            //view User Course access level: SuperAdmin, Admin
            if (userRole < UserRole.Admin)
            {
                SLog.Information("UserCourse.razor OnInitializedAsync, not SysAdmin");
                // Navigates within the app without a full page reload and adds a history entry.
                _navigationManager.NavigateTo("/user", false, false);
                return;
            }

            await UpdateUsers();
            isBusy = false;
        }

        

        /// <summary>
        /// Deletes selected user from course
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task DeleteCourseUser(int courseId, GridCommandEventArgs args)
        {
            // Only rows of type CourseUser trigger a delete, but the lists are reloaded in either
            // case.
            if (args.Item is CourseUser item)
                await _courseUsersApi.DeleteUserFromCourse(courseId, item.UserId);

            await UpdateUsers();
        }

        /// <summary>
        /// Assigns selected user to the course
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task CreateCourseUser(int courseId, int userId)
        {
            await _courseUsersApi.AddUserToCourse(courseId, userId);
            // Reloads so the new membership appears in UsersInCourse.
            await UpdateUsers();
        }

        /// <summary>
        /// Updates the list of users depending on their accessibility
        /// </summary>
        /// <returns></returns>
        private async Task UpdateUsers()
        {
            // A SuperAdmin sees all course users, courses and users. For any role other than
            // SuperAdmin or Admin, the lists from the previous load are kept.
            if (userRole == UserRole.SuperAdmin)
            {
                CourseUsers = await _courseUsersApi.GetAllCourseUsers();

                var courses = await _courseAPI.GetCourses();
                Courses = new List<CourseDto>(courses);

                AllUsers = await _userApi.GetAllUsers();
                
            }

            //an Admin only gets courses for the organization
            else if (userRole == UserRole.Admin)
            {
                // The Admin's organization scopes all three lists below.
                var organizationId = await _userApi.GetOrganizationIdForUser(userId);

                var courses = await _courseAPI.GetCoursesForOrganization(organizationId);

                Courses = new List<CourseDto>(courses);


                CourseUsers = await _courseUsersApi.GetCourseUsersForOrganization(organizationId);
                AllUsers = await _userApi.GetAllUsersForOrganization(organizationId);

            }

            // An inner join on user id drops memberships with no matching user in AllUsers. Each
            // remaining membership gives one row, with Mail taken from the user's UserName.
            UsersInCourse = CourseUsers
            .Join(AllUsers, courseUser => courseUser.UserId, user => user.UserID,
                (courseUser, user) => new CourseUser
                {
                    UserId = courseUser.UserId,
                    GroupId = courseUser.GroupId,
                    CourseId = courseUser.CourseId,
                    UserName = user.DisplayName,
                    Mail = user.UserName
                }).ToList();

            }

    }
}
