// Stands in for the product's backend API: organizations (IOrganizationApi); their users are in Users.cs.
using Marvin.Models.InputModels;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static partial class PeopleEndpoints
{
    /// <summary>Why the organization can't be stored (name, parent), or null.</summary>
    private static string CheckOrganization(Store store, int organizationId, OrganizationInputModel model)
    {
        if (string.IsNullOrWhiteSpace(model.Name)) return "The organization needs a name.";
        // The parent must exist and not be the organization itself or one below it.
        for (int? p = model.OrganizationParentId; p != null; p = store.Organizations.First(o => o.Id == p).ParentId)
            if (p == organizationId || !store.Organizations.Any(o => o.Id == p)) return "Invalid parent organization.";
        return null;
    }

    private static void ApplyOrganization(StoredOrganization org, OrganizationInputModel model)
    {
        org.Name = model.Name;
        org.LongName = model.LongName;
        org.LogoURL = model.LogoURL;
        org.ParentId = model.OrganizationParentId;
    }

    private static void MapOrganizations(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        api.MapGet("organizations", (Store store) =>
        {
            lock (store) return store.Organizations.Select(store.OrganizationInfo).ToList();
        });

        api.MapGet("organizations/{organizationId:int}", (int organizationId, Store store) =>
        {
            lock (store)
                return store.Organizations.FirstOrDefault(o => o.Id == organizationId) is { } o ? Results.Ok(store.OrganizationInfo(o)) : Results.NotFound();
        });

        api.MapPost("organizations", (OrganizationInputModel model, Store store) =>
        {
            lock (store)
            {
                if (CheckOrganization(store, 0, model) is { } error) return Results.BadRequest(error);
                var org = new StoredOrganization { Id = Store.NextId(store.Organizations.Select(o => o.Id)) };
                ApplyOrganization(org, model);
                store.Organizations.Add(org);
                return Results.Ok(store.OrganizationInfo(org));
            }
        });

        api.MapPut("organizations/{organizationId:int}", (int organizationId, OrganizationInputModel model, Store store) =>
        {
            lock (store)
            {
                var org = store.Organizations.FirstOrDefault(o => o.Id == organizationId);
                if (org == null) return Results.NotFound();
                if (CheckOrganization(store, organizationId, model) is { } error) return Results.BadRequest(error);
                ApplyOrganization(org, model);
                return Results.Ok(store.OrganizationInfo(org));
            }
        });

        // Refused while anything still belongs to the organization.
        api.MapDelete("organizations/{organizationId:int}", (int organizationId, Store store) =>
        {
            lock (store)
            {
                var org = store.Organizations.FirstOrDefault(o => o.Id == organizationId);
                if (org == null) return Results.NotFound();
                if (store.Users.Any(u => u.OrganizationId == organizationId) || store.Groups.Any(g => g.OrganizationId == organizationId)
                    || store.OrganizationCourses.Any(l => l.OrganizationId == organizationId) || store.Organizations.Any(o => o.ParentId == organizationId)
                    || store.Agreements.Any(a => a.OrganizationId == organizationId) || store.GroupTypes.Any(t => t.OrganizationId == organizationId))
                    return Results.Conflict("Cannot delete organization because of dependent data.");
                store.Organizations.Remove(org);
                return Results.Ok();
            }
        });

        // Links a course to the organization; answers the stored link.
        api.MapPost("organizations/{organizationId:int}/courses/{courseId:int}", (int organizationId, int courseId, OrganizationCourseInputModel model, Store store) =>
        {
            lock (store)
            {
                if (!store.Organizations.Any(o => o.Id == organizationId) || !store.Courses.Any(c => c.CourseId == courseId))
                    return Results.NotFound();
                if (store.OrganizationCourses.Any(l => l.OrganizationId == organizationId && l.CourseId == courseId))
                    return Results.Conflict("This organization already has the course");
                store.OrganizationCourses.Add(new StoredOrganizationCourse { OrganizationId = organizationId, CourseId = courseId, CreatorId = model.CreatorId });
                return Results.Ok(new OrganizationCourseInputModel { OrganizationId = organizationId, CourseId = courseId, CreatorId = model.CreatorId });
            }
        });

        // Membership: a user belongs to one organization.
        api.MapPost("organizations/{organizationId:int}/users/{userId:int}", (int organizationId, int userId, OrganizationUserInputModel model, Store store) =>
        {
            lock (store)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null || !store.Organizations.Any(o => o.Id == organizationId)) return Results.NotFound();
                user.OrganizationId = organizationId;
                return Results.Ok();
            }
        });
    }
}
