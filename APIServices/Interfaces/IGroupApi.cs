/*
 * Declares group management: groups with their types and roles, plus the users and courses linked
 * to each group.
 */
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

/// <summary>Methods returning a DTO give null when the server refuses.</summary>
public interface IGroupApi
{
    Task<List<GroupDto>> GetGroupsInOrganization(int organizationId);
    Task<List<GroupTypeDto>> GetGroupTypesInOrganization(int organizationId);
    Task<List<GroupRoleDto>> GetGroupTypeRoles(int groupTypeId);
    Task<GroupDto> AddGroup(GroupInputModel model);
    Task<GroupDto> EditGroup(int groupId, GroupInputModel model);
    /// <summary>
    /// Returns a bool instead of the updated group.
    /// </summary>
    Task<bool> EditGroupName(int groupId, string newName);
    Task<bool> DeleteGroup(int groupId);
    Task<List<UserGroupDto>> GetGroupUsersData(int groupId);
    Task<List<GroupCourseDto>> GetGroupCoursesData(int groupId);
    /// <summary>creatorId is the signed-in user; the added user is model.UserId.</summary>
    Task<UserGroupDto> AddGroupUser(int groupId, int creatorId, UserGroupInputModel model);
    /// <summary>
    /// Takes the id of the user-group link, not a group or user id.
    /// </summary>
    Task<UserGroupDto> EditUserGroup(int userGroupId, UserGroupInputModel model);
    Task<bool> RemoveGroupUser(int groupId, int userId);
    /// <summary>
    /// The group and course ids locate the link, and the model carries its other values.
    /// </summary>
    Task<GroupCourseDto> AddGroupCourse(int groupId, int courseId, GroupCourseInputModel model);
    Task<bool> RemoveGroupCourse(int groupId, int courseId);
    Task<string> GetGroupName(int groupId);
    /// <summary>
    /// Drop-down entries of the groups for the given user.
    /// </summary>
    Task<List<GroupDropDownDto>> GetGroupForTeacher(int userId);
}
