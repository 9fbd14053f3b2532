// Stands in for the product's backend API: group progress (IStatisticApi), the gradebook and insights
// (IReportingApi) and a group's quiz results (IGroupCourseResultsApi.GetQuizResults), all computed from the
// stored visits, quiz answers, open answers, engagement ratings, reviews, comments and chat bot questions.
using Marvin.Models.Dtos;
using MarvinApi.Data;

namespace MarvinApi.Endpoints;

public static class CourseStatisticEndpoints
{
    public static void MapCourseStatistics(this RouteGroupBuilder api)
    {
        api.MapGet("statistics", (Store store) =>
        {
            lock (store) return Progress(store, store.Groups.Where(g => !g.IsDeleted));
        });

        api.MapGet("organizations/{organizationId:int}/statistics", (int organizationId, Store store) =>
        {
            lock (store) return Progress(store, store.Groups.Where(g => !g.IsDeleted && g.OrganizationId == organizationId));
        });

        // Gradebook: per learner, each quiz of the course (1 right, 0 wrong, null not answered) with the average
        // engagement rating given in the quiz's section.
        api.MapGet("groups/{groupId:int}/courses/{courseId:int}/quiz-engagement", (int groupId, int courseId, Store store) =>
        {
            lock (store)
            {
                var published = CourseData.Published(store, courseId);
                var quizzes = CourseData.QuizNodes(published);
                return Learners(store, groupId).Select((u, i) => new UserQuizEngagementResult
                {
                    OrderNumber = i + 1, DisplayName = u.DisplayName,
                    QuizEnagementBlocks = quizzes.Select(q => new QuizEngagementBlock
                    {
                        Quiz = QuizResult(store, u.Id, courseId, q) is bool right ? (right ? 1 : 0) : null,
                        Engagement = Engagement(store, u.Id, courseId, Subtree(store, q.Parent ?? q.CourseNodeId))
                    }).ToList()
                }).ToList();
            }
        });

        api.MapGet("groups/{groupId:int}/courses/{courseId:int}/quiz-results", (int groupId, int courseId, Store store) =>
        {
            lock (store)
            {
                var quizzes = CourseData.QuizNodes(CourseData.Published(store, courseId));
                return Learners(store, groupId).Select(u =>
                {
                    var results = quizzes.Select(q => QuizResult(store, u.Id, courseId, q)).Where(r => r != null).ToList();
                    int correct = results.Count(r => r == true), attempted = results.Count;
                    return new QuizResultsDto
                    {
                        UserName = u.DisplayName, Correct = correct, Wrong = attempted - correct, Attempted = attempted, TotalQuizzes = quizzes.Count,
                        CorrectAttempted = attempted == 0 ? 0 : Math.Round(100.0 * correct / attempted, 1),
                        CorrectTotal = quizzes.Count == 0 ? 0 : Math.Round(100.0 * correct / quizzes.Count, 1)
                    };
                }).ToList();
            }
        });

        api.MapGet("courses/{courseId:int}/modules/dropdown", (int courseId, Store store) =>
        {
            lock (store)
            {
                var nodes = CourseData.Ordered(store, courseId);
                var root = nodes.FirstOrDefault(n => n.Parent == null);
                return nodes.Where(n => root != null && n.Parent == root.CourseNodeId).Select(n => new ModuleDropDownDto { Id = n.CourseNodeId, Name = n.Title }).ToList();
            }
        });

        api.MapGet("courses/{courseId:int}/quizzes/dropdown", (int courseId, Store store) =>
        {
            lock (store)
                return CourseData.Published(store, courseId).Values
                    .SelectMany(n => n.ContentDtos.Where(c => c.Quiz != null).Select(c => new QuizDropDownDto { Id = c.ContentId, Name = string.IsNullOrEmpty(c.Quiz.Question) ? n.Title : c.Quiz.Question }))
                    .ToList();
        });

        api.MapGet("courses/{courseId:int}/nodes/dropdown", (int courseId, Store store) =>
        {
            lock (store) return CourseData.Published(store, courseId).Values.Select(n => new NodeDropDownDto { Id = n.CourseNodeId, Name = n.Title }).ToList();
        });

        // Insights: one row per learner; a node narrows time, comments and chat bot questions, a quiz narrows the
        // points, a module narrows engagement and completion (0 = no filter).
        api.MapGet("groups/{groupId:int}/courses/{courseId:int}/insights", (int groupId, int courseId, int? nodeId, int? quizId, int? moduleId, Store store) =>
        {
            lock (store)
            {
                var published = CourseData.Published(store, courseId);
                var quizzes = CourseData.QuizNodes(published).Where(q => quizId is null or 0 || q.ContentDtos.Any(c => c.ContentId == quizId)).ToList();
                var module = moduleId is int m && m != 0 ? Subtree(store, m) : null;
                var inModule = module == null ? published : published.Where(p => module.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
                bool AtNode(int id) => nodeId is null or 0 || id == nodeId;
                return Learners(store, groupId).Select(u =>
                {
                    var comments = store.Comments.Where(c => c.UserId == u.Id && c.CourseId == courseId && AtNode(c.NodeId)).Select(c => new UserComment { CommentText = c.Comment }).ToList();
                    var questions = store.ChatBotQuestions.Where(q => q.UserId == u.Id && q.CourseId == courseId && AtNode(q.CourseNodeId))
                        .Select(q => new UserChatBotQuestion { StudentQuestion = q.StudentQuestion, ChatBotAnswer = q.ChatBotAnswer }).ToList();
                    return new UserCourseDetail
                    {
                        DisplayName = u.DisplayName,
                        TotalTimeSpent = TimeSpan.FromSeconds(Math.Round(store.NodeVisits.Where(v => v.UserId == u.Id && v.CourseId == courseId && AtNode(v.NodeId))
                            .Sum(v => Math.Max(0, (v.LeaveTime - v.VisitTime).TotalSeconds)))),
                        DeserializedComments = comments.Count == 0 ? null : comments,
                        DeserializedUserChatBotQuestions = questions.Count == 0 ? null : questions,
                        AverageEngagement = Engagement(store, u.Id, courseId, module),
                        TotalCorrectAnswers = quizzes.Count(q => QuizResult(store, u.Id, courseId, q) == true),
                        PercentageCompleted = inModule.Count == 0 ? null : CourseData.Progress(store, u.Id, courseId, inModule)
                    };
                }).ToList();
            }
        });
    }

    /// <summary>Per group, per course of the group, per learner: progress, quiz results and review.</summary>
    private static List<ProgressPageDto> Progress(Store store, IEnumerable<StoredGroup> groups) =>
        groups.Select(g => new ProgressPageDto
        {
            GroupName = g.Name,
            CourseStatisticDtos = store.GroupCourses.Where(gc => gc.GroupId == g.Id).Select(gc => store.Courses.Find(c => c.CourseId == gc.CourseId)).Where(c => c != null)
                .Select(course =>
                {
                    var published = CourseData.Published(store, course.CourseId);
                    var quizzes = CourseData.QuizNodes(published);
                    return new CourseStatisticDto
                    {
                        CourseName = course.CourseName ?? course.Name,
                        StatisticDtos = Learners(store, g.Id).Select(u =>
                        {
                            var review = store.Reviews.Find(r => r.UserId == u.Id && r.CourseId == course.CourseId && r.GroupId == g.Id)
                                ?? store.Reviews.Find(r => r.UserId == u.Id && r.CourseId == course.CourseId);
                            var results = quizzes.Select(q => QuizResult(store, u.Id, course.CourseId, q)).Where(r => r != null).ToList();
                            return new StatisticDto
                            {
                                UserName = u.DisplayName, PercentageDone = CourseData.Progress(store, u.Id, course.CourseId, published),
                                TotalCorrect = results.Count(r => r == true),
                                AnsweredQuestions = results.Count + store.QuestionAnswers.Count(a => a.UserId == u.Id && a.CourseId == course.CourseId),
                                Rating = review?.Rating, Comment = review?.Comment
                            };
                        }).ToList()
                    };
                }).ToList()
        }).ToList();

    /// <summary>The group's learners: members whose group role does not teach.</summary>
    private static List<StoredUser> Learners(Store store, int groupId) =>
        store.UserGroups.Where(m => m.GroupId == groupId && !store.GroupRoles.Exists(r => r.Id == m.GroupRoleId && r.Teaches))
            .Select(m => store.Users.Find(u => u.Id == m.UserId)).Where(u => u != null).DistinctBy(u => u.Id).OrderBy(u => u.DisplayName).ToList();

    /// <summary>The user's latest answer to the quiz node: right, wrong, or null when not answered.</summary>
    private static bool? QuizResult(Store store, int userId, int courseId, CourseNodeDto quizNode) =>
        store.QuizAnswers.Where(a => a.UserId == userId && a.CourseId == courseId && quizNode.ContentDtos.Any(c => c.ContentId == a.ContentId))
            .OrderBy(a => a.Time).LastOrDefault()?.CorrectAnswer;

    /// <summary>Average engagement rating the user gave in the course (within the nodes when given), or null.</summary>
    private static double? Engagement(Store store, int userId, int courseId, HashSet<int> nodes)
    {
        var ratings = store.EngagementResults.Where(r => r.UserId == userId && r.CourseId == courseId && r.Rating >= 0
            && (nodes == null || store.Contents.Find(c => c.ContentId == r.ContentId) is { } c && nodes.Contains(c.NodeId))).Select(r => (double)r.Rating).ToList();
        return ratings.Count == 0 ? null : Math.Round(ratings.Average(), 2);
    }

    /// <summary>The node and all its descendants.</summary>
    public static HashSet<int> Subtree(Store store, int nodeId)
    {
        var set = new HashSet<int>();
        void Add(int id)
        {
            if (!set.Add(id)) return;
            foreach (var child in store.Nodes.Find(n => n.CourseNodeId == id)?.Children ?? new()) Add(child);
        }
        Add(nodeId);
        return set;
    }
}
