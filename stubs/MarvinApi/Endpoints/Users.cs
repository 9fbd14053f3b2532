// Stands in for the product's backend API: users (IUserApi, UserInfoCache), and the entry point of the "people" areas.
using System.Security.Claims;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static partial class PeopleEndpoints
{
    /// <summary>Users, organizations, agreements, groups and logs.</summary>
    public static void MapPeople(this WebApplication app)
    {
        app.MapUsers();
        app.MapOrganizations();
        app.MapAgreements();
        app.MapGroups();
        app.MapLogs();
    }

    private static int Me(ClaimsPrincipal user) => int.Parse(user.FindFirst("extension_MarvinUserId").Value);

    private static void MapUsers(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        // The token user (also UserInfoCache).
        api.MapGet("users/me", (ClaimsPrincipal user, Store store) =>
        {
            lock (store) return store.UserInfo(Me(user)) is { } u ? Results.Ok(u) : Results.NotFound();
        });

        api.MapGet("users", (Store store) =>
        {
            lock (store) return store.Users.Select(store.UserInfo).ToList();
        });

        // Also IOrganizationApi.GetOrganizationUsers.
        api.MapGet("organizations/{organizationId:int}/users", (int organizationId, Store store) =>
        {
            lock (store) return store.Users.Where(u => u.OrganizationId == organizationId).Select(store.UserInfo).ToList();
        });

        api.MapGet("users/{userId:int}", (int userId, Store store) =>
        {
            lock (store) return store.UserInfo(userId) is { } u ? Results.Ok(u) : Results.NotFound();
        });

        api.MapGet("users/{userId:int}/organization-id", (int userId, Store store) =>
        {
            lock (store) return store.Users.FirstOrDefault(u => u.Id == userId)?.OrganizationId ?? 0;
        });

        api.MapPost("users", (RegisterParameters model, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(model.Email) || !model.Email.Contains('@'))
                return Results.BadRequest("A valid e-mail address is required.");
            lock (store)
            {
                if (store.Users.Any(u => string.Equals(u.Email, model.Email.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Results.Conflict("User with this email already exists");
                var user = new StoredUser
                {
                    Id = Store.NextId(store.Users.Select(u => u.Id)), Email = model.Email.Trim(), DisplayName = model.DisplayName,
                    Role = Store.RoleNames[Math.Clamp((int)model.UserRole, 0, Store.RoleNames.Length - 1)],
                    AccessOpen = model.AccessOpen, CreatedAt = DateTime.UtcNow
                };
                store.Users.Add(user);
                return Results.Ok(store.UserInfo(user));
            }
        });

        api.MapPut("users/{userId:int}", (int userId, UserInputModel model, Store store) =>
        {
            lock (store)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null) return Results.NotFound();
                user.DisplayName = model.DisplayName;
                user.ProfileImage = model.ProfileImage;
                return Results.Ok();
            }
        });

        // "Success", or the refusal when other records still refer to the user.
        api.MapDelete("users/{userId:int}", (int userId, Store store) =>
        {
            lock (store)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null) return Results.NotFound("User not found.");
                bool dependent = store.Enrollments.Any(e => e.UserId == userId) || store.UserGroups.Any(g => g.UserId == userId)
                    || store.UserAgreements.Any(a => a.UserId == userId) || store.QuizAnswers.Any(a => a.UserId == userId)
                    || store.QuestionAnswers.Any(a => a.UserId == userId) || store.NodeVisits.Any(v => v.UserId == userId)
                    || store.Comments.Any(c => c.UserId == userId) || store.Courses.Any(c => c.CreatorId == userId)
                    || store.Groups.Any(g => g.CreatorId == userId) || store.Agreements.Any(a => a.CreatorUserId == userId);
                if (dependent) return Results.Conflict("Cannot delete user because of dependent data.");
                store.Users.Remove(user);
                return Results.Ok("Success");
            }
        });

        // Role, access and organization of the edited row; an organization id of 0 (none chosen) keeps the current one.
        api.MapPut("users/access", (UserInfoDto model, Store store) =>
        {
            lock (store)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == model.UserID);
                if (user == null) return Results.NotFound();
                user.Role = Store.RoleNames[Math.Clamp((int)model.UserRole, 0, Store.RoleNames.Length - 1)];
                user.AccessOpen = model.AccessOpen;
                var orgId = model.Organizations?.FirstOrDefault()?.OrganizationId ?? 0;
                if (store.Organizations.Any(o => o.Id == orgId)) user.OrganizationId = orgId;
                return Results.Ok();
            }
        });

        api.MapGet("users/{userId:int}/details", (int userId, Store store) =>
        {
            lock (store) return new UserDetailsDto { Points = store.Users.FirstOrDefault(u => u.Id == userId)?.Points };
        });

        api.MapGet("users/{userId:int}/badges", (int userId, Store store) =>
        {
            lock (store)
                return (store.Users.FirstOrDefault(u => u.Id == userId)?.Badges ?? new()).Select(b => new UserBadgeDto { BadgeName = b }).ToList();
        });

        api.MapPost("user-badges", (UserBadgeInputModel model, Store store) =>
        {
            lock (store)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == model.UserId);
                if (user == null) return Results.NotFound();
                if (!user.Badges.Contains(model.BadgeName)) user.Badges.Add(model.BadgeName);
                return Results.Ok();
            }
        });

        api.MapPut("user-details", (UserDetailsInputModel model, Store store) =>
        {
            lock (store)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == model.UserId);
                if (user == null) return Results.NotFound();
                user.Points = model.Points;
                return Results.Ok();
            }
        });

        // Start of a learning session on one of the user's enrolments.
        api.MapPost("users/{userId:int}/sessions", (int userId, UserSessionInputModel model, Store store) =>
        {
            lock (store)
            {
                if (!store.Enrollments.Any(e => e.Id == model.UserCourseId && e.UserId == userId && e.RegistrationGuid == model.RegistrationGuid))
                    return Results.NotFound("No such enrolment.");
                store.Sessions.Add(new StoredSession { UserId = userId, UserCourseId = model.UserCourseId, RegistrationGuid = model.RegistrationGuid, Start = DateTime.UtcNow });
                return Results.Ok();
            }
        });
    }
}
