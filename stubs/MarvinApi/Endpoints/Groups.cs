// Stands in for the product's backend API: groups, their types and roles, members and courses (IGroupApi).
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Mvc;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static partial class PeopleEndpoints
{
    private static UserGroupDto ToDto(Store store, StoredUserGroup m) => new()
    {
        UserGroupId = m.Id, User = store.UserInfo(m.UserId), CreatorId = m.CreatorId,
        Group = store.Groups.FirstOrDefault(g => g.Id == m.GroupId) is { } g ? store.GroupInfo(g, false) : null,
        GroupRole = store.GroupRoles.FirstOrDefault(r => r.Id == m.GroupRoleId) is { } r ? new GroupRoleDto { GroupRoleId = r.Id, Name = r.Name } : null
    };

    private static GroupCourseDto ToDto(Store store, StoredGroupCourse l) => new()
    {
        Course = store.Courses.FirstOrDefault(c => c.CourseId == l.CourseId),
        Group = store.Groups.FirstOrDefault(g => g.Id == l.GroupId) is { } g ? store.GroupInfo(g, false) : null
    };

    /// <summary>Why the group's fields can't be stored (type, organization, parent), or null.</summary>
    private static string CheckGroup(Store store, int groupId, GroupInputModel model)
    {
        if (string.IsNullOrWhiteSpace(model.Name)) return "The group needs a name.";
        if (!store.Organizations.Any(o => o.Id == model.OrganizationId)) return "Unknown organization.";
        if (!store.GroupTypes.Any(t => t.Id == model.GroupTypeId && (t.OrganizationId == 0 || t.OrganizationId == model.OrganizationId)))
            return "Group needs a group type";
        // The parent must be a live group of the same organization, and not the group itself or one below it.
        for (int? p = model.GroupParentId; p != null; p = store.Groups.First(g => g.Id == p).ParentId)
            if (p == groupId || !store.Groups.Any(g => g.Id == p && !g.IsDeleted && g.OrganizationId == model.OrganizationId))
                return "Invalid parent group.";
        return null;
    }

    private static void MapGroups(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        // All groups of the organization, soft-deleted ones included (isDeleted).
        api.MapGet("organizations/{organizationId:int}/groups", (int organizationId, Store store) =>
        {
            lock (store) return store.Groups.Where(g => g.OrganizationId == organizationId).Select(g => store.GroupInfo(g)).ToList();
        });

        api.MapGet("organizations/{organizationId:int}/group-types", (int organizationId, Store store) =>
        {
            lock (store)
                return store.GroupTypes.Where(t => t.OrganizationId == 0 || t.OrganizationId == organizationId)
                    .Select(t => new GroupTypeDto { GroupTypeId = t.Id, Name = t.Name }).ToList();
        });

        api.MapGet("group-types/{groupTypeId:int}/roles", (int groupTypeId, Store store) =>
        {
            lock (store) return store.GroupRoles.Where(r => r.GroupTypeId == groupTypeId).Select(r => new GroupRoleDto { GroupRoleId = r.Id, Name = r.Name }).ToList();
        });

        api.MapPost("groups", (GroupInputModel model, Store store) =>
        {
            lock (store)
            {
                if (CheckGroup(store, 0, model) is { } error) return Results.BadRequest(error);
                var group = new StoredGroup
                {
                    Id = Store.NextId(store.Groups.Select(g => g.Id)), Name = model.Name, Description = model.Description, ParentId = model.GroupParentId,
                    OrganizationId = model.OrganizationId, GroupTypeId = model.GroupTypeId, CreatorId = model.CreatorId, CreateTime = DateTime.UtcNow
                };
                store.Groups.Add(group);
                return Results.Ok(store.GroupInfo(group));
            }
        });

        api.MapPut("groups/{groupId:int}", (int groupId, GroupInputModel model, Store store) =>
        {
            lock (store)
            {
                var group = store.Groups.FirstOrDefault(g => g.Id == groupId && !g.IsDeleted);
                if (group == null) return Results.NotFound();
                if (CheckGroup(store, groupId, model) is { } error) return Results.BadRequest(error);
                group.Name = model.Name;
                group.Description = model.Description;
                group.ParentId = model.GroupParentId;
                group.OrganizationId = model.OrganizationId;
                group.GroupTypeId = model.GroupTypeId;
                return Results.Ok(store.GroupInfo(group));
            }
        });

        api.MapPut("groups/{groupId:int}/name", (int groupId, [FromBody] string newName, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(newName)) return Results.BadRequest("The group needs a name.");
            lock (store)
            {
                var group = store.Groups.FirstOrDefault(g => g.Id == groupId && !g.IsDeleted);
                if (group == null) return Results.NotFound();
                group.Name = newName;
                return Results.Ok();
            }
        });

        // Soft delete; refused while the group has live subgroups.
        api.MapDelete("groups/{groupId:int}", (int groupId, Store store) =>
        {
            lock (store)
            {
                var group = store.Groups.FirstOrDefault(g => g.Id == groupId && !g.IsDeleted);
                if (group == null) return Results.NotFound();
                if (store.Groups.Any(g => g.ParentId == groupId && !g.IsDeleted)) return Results.Conflict("Cannot delete a group which has subgroups");
                group.IsDeleted = true;
                return Results.Ok();
            }
        });

        api.MapGet("groups/{groupId:int}/users", (int groupId, Store store) =>
        {
            lock (store) return store.UserGroups.Where(m => m.GroupId == groupId).Select(m => ToDto(store, m)).ToList();
        });

        api.MapGet("groups/{groupId:int}/courses", (int groupId, Store store) =>
        {
            lock (store) return store.GroupCourses.Where(l => l.GroupId == groupId).Select(l => ToDto(store, l)).ToList();
        });

        // Adds model.UserId to the group with a role of the group's type.
        api.MapPost("groups/{groupId:int}/users", (int groupId, int creatorId, UserGroupInputModel model, Store store) =>
        {
            lock (store)
            {
                var group = store.Groups.FirstOrDefault(g => g.Id == groupId && !g.IsDeleted);
                if (group == null || !store.Users.Any(u => u.Id == model.UserId)) return Results.NotFound();
                if (!store.GroupRoles.Any(r => r.Id == model.GroupRoleId && r.GroupTypeId == group.GroupTypeId)) return Results.BadRequest("Invalid group role.");
                if (store.UserGroups.Any(m => m.GroupId == groupId && m.UserId == model.UserId)) return Results.Conflict("The user is already in the group.");
                var member = new StoredUserGroup
                {
                    Id = Store.NextId(store.UserGroups.Select(m => m.Id)), GroupId = groupId, UserId = model.UserId, GroupRoleId = model.GroupRoleId, CreatorId = creatorId
                };
                store.UserGroups.Add(member);
                return Results.Ok(ToDto(store, member));
            }
        });

        // Changes a member's role.
        api.MapPut("user-groups/{userGroupId:int}", (int userGroupId, UserGroupInputModel model, Store store) =>
        {
            lock (store)
            {
                var member = store.UserGroups.FirstOrDefault(m => m.Id == userGroupId);
                if (member == null) return Results.NotFound();
                var group = store.Groups.First(g => g.Id == member.GroupId);
                if (!store.GroupRoles.Any(r => r.Id == model.GroupRoleId && r.GroupTypeId == group.GroupTypeId)) return Results.BadRequest("Invalid group role.");
                member.GroupRoleId = model.GroupRoleId;
                return Results.Ok(ToDto(store, member));
            }
        });

        api.MapDelete("groups/{groupId:int}/users/{userId:int}", (int groupId, int userId, Store store) =>
        {
            lock (store) return store.UserGroups.RemoveAll(m => m.GroupId == groupId && m.UserId == userId) > 0 ? Results.Ok() : Results.NotFound();
        });

        api.MapPost("groups/{groupId:int}/courses/{courseId:int}", (int groupId, int courseId, GroupCourseInputModel model, Store store) =>
        {
            lock (store)
            {
                if (!store.Groups.Any(g => g.Id == groupId && !g.IsDeleted) || !store.Courses.Any(c => c.CourseId == courseId)) return Results.NotFound();
                if (store.GroupCourses.Any(l => l.GroupId == groupId && l.CourseId == courseId)) return Results.Conflict("The group already has the course.");
                var link = new StoredGroupCourse { GroupId = groupId, CourseId = courseId, CreatorId = model.CreatorId };
                store.GroupCourses.Add(link);
                return Results.Ok(ToDto(store, link));
            }
        });

        api.MapDelete("groups/{groupId:int}/courses/{courseId:int}", (int groupId, int courseId, Store store) =>
        {
            lock (store) return store.GroupCourses.RemoveAll(l => l.GroupId == groupId && l.CourseId == courseId) > 0 ? Results.Ok() : Results.NotFound();
        });

        api.MapGet("groups/{groupId:int}/name", (int groupId, Store store) =>
        {
            lock (store) return store.Groups.FirstOrDefault(g => g.Id == groupId) is { } g ? Results.Ok(g.Name) : Results.NotFound();
        });

        // Live groups in which the user has a teaching role, or which the user created.
        api.MapGet("users/{userId:int}/groups/dropdown", (int userId, Store store) =>
        {
            lock (store)
            {
                var teaching = store.UserGroups.Where(m => m.UserId == userId && store.GroupRoles.Any(r => r.Id == m.GroupRoleId && r.Teaches)).Select(m => m.GroupId).ToHashSet();
                return store.Groups.Where(g => !g.IsDeleted && (teaching.Contains(g.Id) || g.CreatorId == userId))
                    .Select(g => new GroupDropDownDto { Id = g.Id, Name = g.Name }).ToList();
            }
        });
    }
}
