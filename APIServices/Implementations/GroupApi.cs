/*
 * Manages groups within an organization: the groups themselves, their types and roles, and the
 * users and courses attached to each. Creates and edits return the stored DTO through
 * JsonOrDefault. Removals and the name change return the bool from Accepted, so callers test for
 * null in the first case and for false in the second.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class GroupApi(HttpClient http) : IGroupApi
{
    public Task<List<GroupDto>> GetGroupsInOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/groups").Json<List<GroupDto>>();

    public Task<List<GroupTypeDto>> GetGroupTypesInOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/group-types").Json<List<GroupTypeDto>>();

    public Task<List<GroupRoleDto>> GetGroupTypeRoles(int groupTypeId) =>
        http.GetAsync($"group-types/{groupTypeId}/roles").Json<List<GroupRoleDto>>();

    public Task<GroupDto> AddGroup(GroupInputModel model) =>
        http.PostAsJsonAsync("groups", model).JsonOrDefault<GroupDto>();

    public Task<GroupDto> EditGroup(int groupId, GroupInputModel model) =>
        http.PutAsJsonAsync($"groups/{groupId}", model).JsonOrDefault<GroupDto>();

    /// <summary>
    /// The new name is serialized as a JSON string literal, so Team A goes out as the body "Team
    /// A", quotes included.
    /// </summary>
    public Task<bool> EditGroupName(int groupId, string newName) =>
        http.PutAsJsonAsync($"groups/{groupId}/name", newName).Accepted();

    public Task<bool> DeleteGroup(int groupId) =>
        http.DeleteAsync($"groups/{groupId}").Accepted();

    public Task<List<UserGroupDto>> GetGroupUsersData(int groupId) =>
        http.GetAsync($"groups/{groupId}/users").Json<List<UserGroupDto>>();

    public Task<List<GroupCourseDto>> GetGroupCoursesData(int groupId) =>
        http.GetAsync($"groups/{groupId}/courses").Json<List<GroupCourseDto>>();

    public Task<UserGroupDto> AddGroupUser(int groupId, int creatorId, UserGroupInputModel model) =>
        http.PostAsJsonAsync($"groups/{groupId}/users?creatorId={creatorId}", model).JsonOrDefault<UserGroupDto>();

    /// <summary>
    /// Addressed by the id of the user-group link, not by group and user as RemoveGroupUser below
    /// is.
    /// </summary>
    public Task<UserGroupDto> EditUserGroup(int userGroupId, UserGroupInputModel model) =>
        http.PutAsJsonAsync($"user-groups/{userGroupId}", model).JsonOrDefault<UserGroupDto>();

    public Task<bool> RemoveGroupUser(int groupId, int userId) =>
        http.DeleteAsync($"groups/{groupId}/users/{userId}").Accepted();

    /// <summary>
    /// The group and course ids form the path, and the model carries the rest of the link's values.
    /// </summary>
    public Task<GroupCourseDto> AddGroupCourse(int groupId, int courseId, GroupCourseInputModel model) =>
        http.PostAsJsonAsync($"groups/{groupId}/courses/{courseId}", model).JsonOrDefault<GroupCourseDto>();

    public Task<bool> RemoveGroupCourse(int groupId, int courseId) =>
        http.DeleteAsync($"groups/{groupId}/courses/{courseId}").Accepted();

    public Task<string> GetGroupName(int groupId) =>
        http.GetAsync($"groups/{groupId}/name").Json<string>();

    /// <summary>
    /// Returns drop-down entries for the groups tied to the given user id.
    /// </summary>
    public Task<List<GroupDropDownDto>> GetGroupForTeacher(int userId) =>
        http.GetAsync($"users/{userId}/groups/dropdown").Json<List<GroupDropDownDto>>();
}
