// Stands in for the product's backend API: enrolments, access, visits, reviews and engagement check-ins
// (IUserCourseApi) and the admin's course enrolment list (ICourseUsersApi).
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Data;
using Microsoft.AspNetCore.Mvc;

namespace MarvinApi.Endpoints;

public static class CourseEnrollmentEndpoints
{
    public static void MapCourseEnrollments(this RouteGroupBuilder api)
    {
        // The enrolment (through the group when given). A user without one gets a record with id 0, so the pages can
        // still read the course and IsEditor before the access check refuses; Course stays null for an unknown course.
        api.MapGet("users/{userId:int}/courses/{courseId:int}", (int userId, int courseId, [FromQuery(Name = "groupId")] string group, Store store) =>
        {
            var groupId = CourseData.Int(group);
            lock (store)
            {
                var e = Find(store, userId, courseId, groupId) ?? new StoredEnrollment { UserId = userId, CourseId = courseId, GroupId = groupId, EnrollStart = DateTime.UtcNow };
                return ToDto(store, e);
            }
        });

        api.MapGet("users/{userId:int}/courses", (int userId, Store store) =>
        {
            lock (store)
                return store.Enrollments.Where(e => e.UserId == userId && store.Courses.Exists(c => c.CourseId == e.CourseId)).Select(e => ToDto(store, e)).ToList();
        });

        api.MapPost("users/{userId:int}/courses/{courseId:int}", (int userId, int courseId, [FromQuery(Name = "groupId")] string group, Store store) =>
        {
            var groupId = CourseData.Int(group);
            lock (store)
            {
                if (!store.Courses.Exists(c => c.CourseId == courseId) || !store.Users.Exists(u => u.Id == userId)) return Results.NotFound();
                return Results.Ok(ToDto(store, Enroll(store, userId, courseId, groupId)));
            }
        });

        api.MapDelete("users/{userId:int}/courses/{courseId:int}", (int userId, int courseId, [FromQuery(Name = "groupId")] string group, Store store) =>
        {
            var groupId = CourseData.Int(group);
            lock (store) return store.Enrollments.RemoveAll(e => e.UserId == userId && e.CourseId == courseId && e.GroupId == groupId) > 0 ? Results.Ok() : Results.NotFound();
        });

        // The enrolment's window (end empty = perpetual). The product's backend sets it outside this client, which only reads it.
        api.MapPut("users/{userId:int}/courses/{courseId:int}/window", (int userId, int courseId, DateTime start, DateTime? end, Store store) =>
        {
            lock (store)
            {
                if (Find(store, userId, courseId, null) is not { } e) return Results.NotFound();
                e.EnrollStart = start.ToUniversalTime();
                e.EnrollEnd = end?.ToUniversalTime();
                return Results.Ok(ToDto(store, e));
            }
        });

        // Open for whoever may edit the course, and for an enrolled learner between the enrolment's start and end.
        api.MapGet("users/{userId:int}/courses/{courseId:int}/access", (int userId, int courseId, [FromQuery(Name = "groupId")] string group, Store store) =>
        {
            var groupId = CourseData.Int(group);
            lock (store)
            {
                if (store.Courses.Find(c => c.CourseId == courseId) is not { } course) return Results.Text("Could not find the course.", statusCode: 404);
                if (CourseData.MayEdit(store, userId, course)) return Results.Ok();
                var e = Find(store, userId, courseId, groupId);
                var now = DateTime.UtcNow;
                if (e == null) return Results.Text("You are not enrolled in this course. Please ask your teacher or supervisor to enrol you.", statusCode: 403);
                if (now < e.EnrollStart) return Results.Text($"This course opens on {e.EnrollStart:dd/MM/yy HH:mm}.", statusCode: 403);
                if (e.EnrollEnd < now) return Results.Text($"Your enrolment in this course closed on {e.EnrollEnd:dd/MM/yy HH:mm}. You can request an extension.", statusCode: 403);
                return Results.Ok();
            }
        });

        api.MapGet("users/{userId:int}/courses/{courseId:int}/visited-nodes", (int userId, int courseId, Store store) =>
        {
            lock (store) return store.NodeVisits.Where(v => v.UserId == userId && v.CourseId == courseId).Select(v => v.NodeId).Distinct().ToList();
        });

        api.MapGet("users/{userId:int}/courses/{courseId:int}/last-visited-node", (int userId, int courseId, Store store) =>
        {
            // Not the course root: its visit only marks the start of a sitting, and the reader shows the root's descendants.
            lock (store)
                return store.NodeVisits.LastOrDefault(v => v.UserId == userId && v.CourseId == courseId && store.Nodes.Exists(n => n.CourseNodeId == v.NodeId && n.Parent != null)) is { } v
                    ? Results.Ok(v.NodeId) : Results.NoContent();
        });

        api.MapPost("node-visits", (UserNodeVisitInputModel model, Store store) =>
        {
            lock (store)
            {
                if (!store.Nodes.Exists(n => n.CourseNodeId == model.NodeId && n.CourseId == model.CourseId)) return Results.NotFound();
                store.NodeVisits.Add(model);
                return Results.Ok();
            }
        });

        api.MapPut("users/{userId:int}/last-login", (int userId, Store store) =>
        {
            lock (store)
            {
                if (store.Users.Find(u => u.Id == userId) is not { } user) return Results.NotFound();
                user.LastLogin = DateTime.UtcNow;
                return Results.Ok();
            }
        });

        // Questions in the language ("en", "en-US"...), else in the default culture's language.
        api.MapGet("engagement-survey", (string language, Store store) =>
        {
            static string Lang(string culture) => (culture ?? "").Split('-')[0].ToLowerInvariant();
            lock (store)
            {
                var list = store.EngagementQuestions.Where(q => Lang(q.Language) == Lang(language)).ToList();
                if (list.Count == 0) list = store.EngagementQuestions.Where(q => Lang(q.Language) == Lang(store.DefaultCulture)).ToList();
                return list.Select(q => new UserEngagementSurveyDto { QuestionId = q.QuestionId, Question = q.Question, QuestionAdjective = q.QuestionAdjective, Min = q.Min, Max = q.Max }).ToList();
            }
        });

        api.MapPost("users/{userId:int}/courses/{courseId:int}/engagement", (int userId, int courseId, List<UserEngagementResultsInputModel> results, Store store) =>
        {
            lock (store)
            {
                foreach (var r in results ?? new())
                {
                    r.UserId = userId;
                    r.CourseId = courseId;
                    store.EngagementResults.Add(r);
                }
                return Results.Ok();
            }
        });

        // Always an object: {rating: null, comment: null} when the user has not reviewed the course.
        api.MapGet("users/{userId:int}/courses/{courseId:int}/review", (int userId, int courseId, [FromQuery(Name = "groupId")] string group, Store store) =>
        {
            var groupId = CourseData.Int(group);
            lock (store)
            {
                var r = store.Reviews.Find(r => r.UserId == userId && r.CourseId == courseId && r.GroupId == groupId)
                    ?? store.Reviews.Find(r => r.UserId == userId && r.CourseId == courseId);
                return new CourseReview { Rating = r?.Rating, Comment = r?.Comment };
            }
        });

        api.MapPost("users/{userId:int}/courses/{courseId:int}/review", (int userId, int courseId, [FromQuery(Name = "groupId")] string group, CourseReview review, Store store) =>
        {
            var groupId = CourseData.Int(group);
            lock (store)
            {
                if (review.Rating is < 1 or > 5) return Results.BadRequest("Rating must be 1 to 5");
                var r = store.Reviews.Find(r => r.UserId == userId && r.CourseId == courseId && r.GroupId == groupId);
                if (r == null) store.Reviews.Add(r = new StoredReview { UserId = userId, CourseId = courseId, GroupId = groupId });
                r.Rating = review.Rating;
                r.Comment = review.Comment;
                return Results.Ok();
            }
        });

        // ICourseUsersApi: enrolments for the admin grid; a GroupId marks users enrolled through a group.
        api.MapGet("course-users", (Store store) =>
        {
            lock (store) return store.Enrollments.Where(e => store.Courses.Exists(c => c.CourseId == e.CourseId)).Select(e => ToDto(store, e)).ToList();
        });

        api.MapGet("organizations/{organizationId:int}/course-users", (int organizationId, Store store) =>
        {
            lock (store)
                return store.Enrollments.Where(e => store.OrganizationCourses.Any(o => o.OrganizationId == organizationId && o.CourseId == e.CourseId)
                    && store.Courses.Exists(c => c.CourseId == e.CourseId)).Select(e => ToDto(store, e)).ToList();
        });

        api.MapPost("courses/{courseId:int}/users/{userId:int}", (int courseId, int userId, Store store) =>
        {
            lock (store)
            {
                if (!store.Courses.Exists(c => c.CourseId == courseId) || !store.Users.Exists(u => u.Id == userId)) return Results.NotFound();
                Enroll(store, userId, courseId, null);
                return Results.Ok();
            }
        });

        // Only the direct enrolment goes; enrolments through a group stay (they leave with the group membership).
        api.MapDelete("courses/{courseId:int}/users/{userId:int}", (int courseId, int userId, Store store) =>
        {
            lock (store)
            {
                if (store.Enrollments.RemoveAll(e => e.UserId == userId && e.CourseId == courseId && e.GroupId == null) > 0) return Results.Ok();
                return store.Enrollments.Exists(e => e.UserId == userId && e.CourseId == courseId)
                    ? Results.Conflict("The user is enrolled through a group") : Results.NotFound();
            }
        });
    }

    /// <summary>The user's enrolment in the course: the one through the group when given, else the direct one, else any.</summary>
    private static StoredEnrollment Find(Store store, int userId, int courseId, int? groupId)
    {
        var list = store.Enrollments.Where(e => e.UserId == userId && e.CourseId == courseId).ToList();
        return list.Find(e => e.GroupId == groupId) ?? list.Find(e => e.GroupId == null) ?? list.FirstOrDefault();
    }

    private static StoredEnrollment Enroll(Store store, int userId, int courseId, int? groupId)
    {
        var e = store.Enrollments.Find(e => e.UserId == userId && e.CourseId == courseId && e.GroupId == groupId);
        if (e == null)
            store.Enrollments.Add(e = new StoredEnrollment
            {
                Id = CourseData.NextId(store.Enrollments, x => x.Id), UserId = userId, CourseId = courseId, GroupId = groupId,
                EnrollStart = DateTime.UtcNow, RegistrationGuid = Guid.NewGuid()
            });
        return e;
    }

    private static UserCourseDto ToDto(Store store, StoredEnrollment e)
    {
        var course = store.Courses.Find(c => c.CourseId == e.CourseId);
        return new UserCourseDto
        {
            Id = e.Id, UserId = e.UserId, CourseId = e.CourseId, GroupId = e.GroupId, GroupName = store.Groups.Find(g => g.Id == e.GroupId)?.Name,
            Course = course == null ? null : CourseData.ToDto(course), EnrollStart = e.EnrollStart, EnrollEnd = e.EnrollEnd, CurrentTime = DateTime.UtcNow,
            IsEditor = course != null && CourseData.MayEdit(store, e.UserId, course), RegistrationGuid = e.RegistrationGuid
        };
    }
}
