// Stands in for the product's backend API: courses (ICourseApi) and the entry point of the "course" areas,
// plus the shared course lookups (edit rights, node trees, progress) used by the other Course*.cs files.
using System.Security.Claims;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static class CourseEndpoints
{
    /// <summary>Courses, nodes, quizzes, answers, enrolments, surveys, statistics, AI stand-ins and blobs.</summary>
    public static void MapCourses(this WebApplication app)
    {
        app.Configuration.GetSection("CourseSeed").Bind(app.Services.GetRequiredService<Store>());
        var api = app.MapGroup("/api").RequireAuthorization();
        MapCourseRoutes(api);
        api.MapCourseNodes();
        api.MapCourseQuizzes();
        api.MapCourseEnrollments();
        api.MapCourseSurveys();
        api.MapCourseStatistics();
        api.MapCourseAi();
        app.MapCourseBlobs(api);
    }

    private static void MapCourseRoutes(RouteGroupBuilder api)
    {
        api.MapGet("courses/{courseId:int}", (int courseId, Store store) =>
        {
            lock (store) return store.Courses.Find(c => c.CourseId == courseId) is { } c ? Results.Ok(CourseData.ToDto(c)) : Results.NotFound();
        });

        api.MapGet("courses", (Store store) =>
        {
            lock (store) return store.Courses.Select(CourseData.ToDto).ToList();
        });

        // Courses linked to the organization (organization 0 = none: an empty list).
        api.MapGet("organizations/{organizationId:int}/courses", (int organizationId, Store store) =>
        {
            lock (store)
                return store.Courses.Where(c => store.OrganizationCourses.Any(o => o.OrganizationId == organizationId && o.CourseId == c.CourseId))
                    .Select(CourseData.ToDto).ToList();
        });

        api.MapGet("groups/{groupId:int}/courses/dropdown", (int groupId, Store store) =>
        {
            lock (store)
                return store.Courses.Where(c => store.GroupCourses.Any(g => g.GroupId == groupId && g.CourseId == c.CourseId))
                    .Select(c => new CourseDropDownDto { Id = c.CourseId, Name = c.CourseName ?? c.Name }).ToList();
        });

        // The creator is the token user; the course is linked to the creator's organization so it shows in its course list.
        api.MapPost("courses", (CourseInputModel model, ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                var me = CourseData.UserId(user);
                var course = new StoredCourse { CourseId = CourseData.NextId(store.Courses, c => c.CourseId), CreatorId = me, CreateTime = DateTime.UtcNow };
                CourseData.Apply(course, model);
                store.Courses.Add(course);
                var orgId = store.Users.Find(u => u.Id == me)?.OrganizationId ?? 0;
                if (orgId != 0)
                    store.OrganizationCourses.Add(new StoredOrganizationCourse { OrganizationId = orgId, CourseId = course.CourseId, CreatorId = me });
                return Results.Ok(CourseData.ToDto(course));
            }
        });

        api.MapPut("courses/{courseId:int}", (int courseId, CourseInputModel model, ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                if (store.Courses.Find(c => c.CourseId == courseId) is not { } course) return Results.NotFound();
                if (!CourseData.MayEdit(store, CourseData.UserId(user), course)) return Results.StatusCode(403);
                CourseData.Apply(course, model);
                return Results.Ok();
            }
        });

        // Deletes the course with everything that hangs on it.
        api.MapDelete("courses/{courseId:int}", (int courseId, ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                if (store.Courses.Find(c => c.CourseId == courseId) is not { } course) return Results.NotFound();
                if (!CourseData.MayEdit(store, CourseData.UserId(user), course)) return Results.StatusCode(403);
                store.Courses.Remove(course);
                store.Nodes.RemoveAll(n => n.CourseId == courseId);
                store.Contents.RemoveAll(c => c.CourseId == courseId);
                store.Comments.RemoveAll(c => c.CourseId == courseId);
                store.ChatBotQuestions.RemoveAll(c => c.CourseId == courseId);
                store.QuizAnswers.RemoveAll(a => a.CourseId == courseId);
                store.QuestionAnswers.RemoveAll(a => a.CourseId == courseId);
                store.Enrollments.RemoveAll(e => e.CourseId == courseId);
                store.NodeVisits.RemoveAll(v => v.CourseId == courseId);
                store.Reviews.RemoveAll(r => r.CourseId == courseId);
                store.EngagementResults.RemoveAll(r => r.CourseId == courseId);
                store.OrganizationCourses.RemoveAll(o => o.CourseId == courseId);
                store.GroupCourses.RemoveAll(g => g.CourseId == courseId);
                foreach (var key in store.Blobs.Keys.Where(k => k.StartsWith($"courseblobs/c-{courseId}/") || k.StartsWith($"courseblobs/coursetileblobs/c-{courseId}/")).ToList())
                    store.Blobs.Remove(key);
                foreach (var key in store.ChatBotData.Keys.Where(k => k.StartsWith($"{courseId}/")).ToList())
                    store.ChatBotData.Remove(key);
                return Results.Ok();
            }
        });

        api.MapGet("users/{userId:int}/courses/{courseId:int}/edit-access", (int userId, int courseId, Store store) =>
        {
            lock (store) return store.Courses.Find(c => c.CourseId == courseId) is { } c && CourseData.MayEdit(store, userId, c);
        });

        api.MapGet("courses/{courseId:int}/default-culture", (int courseId, Store store) =>
        {
            lock (store) return store.Courses.Find(c => c.CourseId == courseId) is { } c ? Results.Ok(CourseData.Culture(store, c)) : Results.NotFound();
        });

        api.MapGet("languages", (Store store) => store.Languages);
    }
}

/// <summary>Lookups shared by the course endpoints. Callers hold the store lock.</summary>
internal static class CourseData
{
    public static int UserId(ClaimsPrincipal user) => int.Parse(user.FindFirst("extension_MarvinUserId").Value);

    /// <summary>An optional number from the query; the client sends an empty value for null.</summary>
    public static int? Int(string value) => int.TryParse(value, out var v) ? v : null;

    public static int NextId<T>(IEnumerable<T> items, Func<T, int> id) => items.Select(id).DefaultIfEmpty(0).Max() + 1;

    public static UserRole Role(Store store, int userId) =>
        Enum.TryParse(store.Users.Find(u => u.Id == userId)?.Role, true, out UserRole role) ? role : UserRole.None;

    public static string UserName(Store store, int userId) => store.Users.Find(u => u.Id == userId)?.DisplayName ?? $"User {userId}";

    /// <summary>Who may edit a course: its creator, a Sysadmin, or a Supervisor of an organization the course is linked to.</summary>
    public static bool MayEdit(Store store, int userId, StoredCourse course)
    {
        var user = store.Users.Find(u => u.Id == userId);
        if (user == null) return false;
        var role = Role(store, userId);
        return course.CreatorId == userId || role == UserRole.Sysadmin
            || role == UserRole.Supervisor && store.OrganizationCourses.Any(o => o.CourseId == course.CourseId && o.OrganizationId == user.OrganizationId);
    }

    public static string Culture(Store store, StoredCourse course) => string.IsNullOrEmpty(course.Language) ? store.DefaultCulture : course.Language;

    public static void Apply(StoredCourse c, CourseInputModel m)
    {
        c.Name = m.Name; c.CourseName = m.CourseName; c.ShortDescription = m.ShortDescription; c.LongDescription = m.LongDescription;
        c.CourseImageUrl = m.CourseImageUrl; c.Authors = m.Authors; c.TeacherPresent = m.TeacherPresent;
        c.SelfRegistrationAllowed = m.SelfRegistrationAllowed; c.ContentBlocksOrderedList = m.ContentBlocksOrderedList;
        c.ExpectedDuration = m.ExpectedDuration.ToString(); c.PublishStatus = m.PublishStatus; c.GamePoints ??= 0;
        if (!string.IsNullOrEmpty(m.Language)) c.Language = m.Language;
    }

    public static CourseDto ToDto(StoredCourse c) => new()
    {
        CourseId = c.CourseId, Name = c.Name, CourseName = c.CourseName, ShortDescription = c.ShortDescription,
        LongDescription = c.LongDescription, CourseImageUrl = c.CourseImageUrl, Authors = c.Authors, ExpectedDuration = c.ExpectedDuration,
        TeacherPresent = c.TeacherPresent, SelfRegistrationAllowed = c.SelfRegistrationAllowed, GamePoints = c.GamePoints
    };

    public static ContentDto ToDto(StoredContent c) => new()
    {
        ContentId = c.ContentId, ContentType = c.ContentType, ContentVariant = c.ContentVariant, PublishStatus = c.PublishStatus,
        ContentString = c.ContentString, SecondColumn = c.SecondColumn, EstimatedViewTime = c.EstimatedViewTime, Obsolete = c.Obsolete,
        LastUpdateAuthorId = c.LastUpdateAuthorId, LastUpdateAuthorComment = c.LastUpdateAuthorComment, CreateTime = c.CreateTime,
        LastUpdateTime = c.LastUpdateTime, Quiz = c.Quiz, TextQuestion = c.TextQuestion
    };

    public static CourseNodeDto ToDto(StoredNode n, List<ContentDto> contents, List<int> children) => new()
    {
        CourseNodeId = n.CourseNodeId, Title = n.Title, Parent = n.Parent, Children = children, ContentDtos = contents,
        PreviousSiblingId = n.PreviousSiblingId, NextSiblingId = n.NextSiblingId, GrowingVariantOrder = n.GrowingVariantOrder,
        Finished = n.Finished, NodeHierarchyId = n.NodeHierarchyId, CreateTime = n.CreateTime, LastUpdateTime = n.LastUpdateTime
    };

    /// <summary>The course's nodes in reading order: each root (lowest id first), then its children depth-first.</summary>
    public static List<StoredNode> Ordered(Store store, int courseId)
    {
        var nodes = store.Nodes.Where(n => n.CourseId == courseId).ToDictionary(n => n.CourseNodeId);
        var list = new List<StoredNode>();
        void Walk(StoredNode n)
        {
            list.Add(n);
            foreach (var id in n.Children) if (nodes.TryGetValue(id, out var child) && !list.Contains(child)) Walk(child);
        }
        foreach (var root in nodes.Values.Where(n => n.Parent == null || !nodes.ContainsKey(n.Parent.Value)).OrderBy(n => n.CourseNodeId)) Walk(root);
        return list;
    }

    /// <summary>
    /// The node dictionary the client reads, root first. Published: only nodes with published content (in the culture
    /// when given) whose parent is shown too, with only those contents; otherwise every node with every content.
    /// </summary>
    public static Dictionary<int, CourseNodeDto> Tree(Store store, int courseId, bool published, string culture = null)
    {
        var dict = new Dictionary<int, CourseNodeDto>();
        foreach (var n in Ordered(store, courseId))
        {
            var contents = store.Contents.Where(c => c.NodeId == n.CourseNodeId && (!published || c.PublishStatus == PublishStatusValues.Published
                && (string.IsNullOrEmpty(culture) || string.Equals(c.Culture, culture, StringComparison.OrdinalIgnoreCase))))
                .Select(ToDto).ToList();
            if (published && (contents.Count == 0 || n.Parent != null && !dict.ContainsKey(n.Parent.Value))) continue;
            dict[n.CourseNodeId] = ToDto(n, contents, new List<int>());
        }
        foreach (var n in dict.Values)
            n.Children = store.Nodes.Find(s => s.CourseNodeId == n.CourseNodeId).Children.Where(dict.ContainsKey).ToList();
        return dict;
    }

    /// <summary>Published nodes in the course's own culture (what learners see).</summary>
    public static Dictionary<int, CourseNodeDto> Published(Store store, int courseId) =>
        store.Courses.Find(c => c.CourseId == courseId) is { } course ? Tree(store, courseId, true, Culture(store, course)) : new();

    /// <summary>Rewrites sibling links and hierarchy ids from the parents' Children lists.</summary>
    public static void Relink(Store store, int courseId)
    {
        var roots = store.Nodes.Where(n => n.CourseId == courseId && n.Parent == null).OrderBy(n => n.CourseNodeId).ToList();
        void Link(List<StoredNode> siblings, string path)
        {
            for (int i = 0; i < siblings.Count; i++)
            {
                var n = siblings[i];
                n.PreviousSiblingId = i > 0 ? siblings[i - 1].CourseNodeId : 0;
                n.NextSiblingId = i < siblings.Count - 1 ? siblings[i + 1].CourseNodeId : 0;
                n.NodeHierarchyId = n.Parent == null ? "/" : $"{path}{i + 1}/";
                Link(n.Children.Select(id => store.Nodes.Find(c => c.CourseNodeId == id)).Where(c => c != null).ToList(), n.NodeHierarchyId);
            }
        }
        Link(roots, "/");
    }

    /// <summary>Share of the course's published nodes the user has visited, 0-100.</summary>
    public static double Progress(Store store, int userId, int courseId, Dictionary<int, CourseNodeDto> published)
    {
        if (published.Count == 0) return 0;
        var visited = store.NodeVisits.Where(v => v.UserId == userId && v.CourseId == courseId).Select(v => v.NodeId).Distinct().Count(published.ContainsKey);
        return Math.Round(100.0 * visited / published.Count, 1);
    }

    /// <summary>Published nodes holding a quiz, in reading order (one quiz per node, whichever variant the learner saw).</summary>
    public static List<CourseNodeDto> QuizNodes(Dictionary<int, CourseNodeDto> published) =>
        published.Values.Where(n => n.ContentDtos.Any(c => c.ContentType == ContentType.Quiz && c.Quiz != null)).ToList();
}
