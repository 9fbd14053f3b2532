/*
 * Describes the view model for managing one organization's groups. It holds the organization's
 * courses, groups, users, group roles and group types, plus which users and courses belong to each
 * group. Groups are created, updated and deleted through Telerik grid commands. Users and courses
 * are added to or removed from a given GroupDto. Course and group deletion each go through a
 * pending item, a modal flag, a confirm method and a close method.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IManageGroupUsersViewModel
    {
        /// <summary>
        /// Unlike the other interfaces, every member is declared with an explicit public modifier.
        /// This is allowed in interfaces but adds no access beyond the default.
        /// </summary>
        public List<CourseDto> OrganizationCourses { get; set; }
        public OrganizationDto Organization { get; set; }
        public List<GroupDto> OrganizationGroup { get; set; }
        public List<UserInfoDto> OrganizationUsers { get; set; }

        public List<GroupRoleDto> groupRoles { get; set; }
        public int CurrentGroupRoleId { get; set; }
        public string CurrentUserName { get; set; }
        public string CurrentCourseName { get; set; }
        public CourseDto CourseDelete { get; set; }
        public GroupDto CurrentGroup { get; set; }
        public GroupDto GroupToDelete { get; set; }
        public bool IsLoading { get; set; }
        public int CurrentGroupTypeId { get; set; }
        public bool deleteCourseModalShow { get; set; }
        public bool deleteGroupModalShow { get; set; }
        /// <summary>
        /// Keyed by int with a list per key. GetGroupUsersData returns the same list type for a
        /// group id, as GetGroupCoursesData does for CoursesInGroup.
        /// </summary>
        public Dictionary<int, List<UserGroupDto>> UsersInGroup { get; set; }
        public Dictionary<int, List<GroupCourseDto>> CoursesInGroup { get; set; }

        /// <summary>
        /// Holds one role list per integer key, separate from the flat groupRoles list.
        /// </summary>
        public Dictionary<int, List<GroupRoleDto>> GroupRolesPerGroup { get; set; }
        public List<GroupTypeDto> CurrentOrgGroupTypes { get; set; }
        public TelerikNotification NotificationToast { get; set; }

        /// <summary>
        /// Each grid command takes GridCommandEventArgs, so the edited row arrives inside the
        /// Telerik event arguments rather than as a typed parameter.
        /// </summary>
        public Task CreateGroup(GridCommandEventArgs args);

        public Task UpdateGroup(GridCommandEventArgs args);

        public Task DeleteGroup(GridCommandEventArgs args);

        public Task UpdateUserGroup(GridCommandEventArgs args);

        /// <summary>
        /// Synchronous, so it can only return data already loaded into the view model.
        /// </summary>
        public List<UserGroupDto> GetGroupUsersData(int groupId);

        public List<GroupCourseDto> GetGroupCoursesData(int groupId);

        public Task addUserToAGroup(GroupDto group);
        public Task addCourseToAGroup(GroupDto group);
        /// <summary>
        /// Takes both the grid event and the owning group. The row identifies the user, and the
        /// group is passed separately.
        /// </summary>
        public Task removeUserFromAGroup(GridCommandEventArgs args, GroupDto group);
        public Task RemoveCourseFromAGroup(GridCommandEventArgs args, GroupDto group);

        /// <summary>
        /// The organization id is a string. SetParameters has the identical signature.
        /// </summary>
        public Task InitializeViewModel(string organizationId, Task<AuthenticationState> authenticationState);

        public Task SetParameters(string organizationId, Task<AuthenticationState> authenticationState);

        /// <summary>
        /// Pairs with CourseDelete and deleteCourseModalShow. ConfirmDeleteGroup and
        /// CloseDeleteGroupModal mirror this pair for GroupToDelete and deleteGroupModalShow.
        /// </summary>
        public Task ConfirmDeleteCourse();

        public void CloseDeleteCourseModal();

        public Task ConfirmDeleteGroup();

        public void CloseDeleteGroupModal();
        /// <summary>
        /// Takes the group id as int with the new name, outside the grid command path used by
        /// UpdateGroup.
        /// </summary>
        public Task EditGroupName(int groupId, string newName);

    }
}
