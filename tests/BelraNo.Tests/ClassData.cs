/*
 * Posts everything in dependency order through the HTTP API: users with their organization
 * membership, then the course and its node tree, then the group with its members and course, and
 * last each student's activity, sent with that student's own client. Ids come from the responses
 * where they carry them; content, quiz and answer ids are read back from backend.Store. One loop
 * handles both students, and its right flag picks every value that differs between them: visit
 * length, quiz option, rating and review.
 */
using System.Net.Http.Json;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace BelraNo.Tests;

/// <summary>
/// A class built through the API as its users build it: the Sysadmin makes a teacher, two students, a published course
/// (a text node, a quiz node and two open questions in one module) and a "Class" group holding them all; then Stu answers
/// the quiz right and Sue wrong, and each visits every node, answers both open questions, rates the text, comments on it,
/// asks the chat bot there and reviews the course. Names end in the tag, so several classes can share one store.
/// </summary>
public class ClassData
{
    /// <summary>
    /// QuizContent is the content id of the quiz, set inside the Node helper when a posted content
    /// comes back with a quiz.
    /// </summary>
    public int Teacher, Stu, Sue, Course, Group, Module, TextNode, QuizNode, QuizContent;
    public string Tag;
    public List<int> Answers = new(); // open answers in the order given ("Answer 0", "Answer 1"...): Stu's two, then Sue's two

    public static async Task<ClassData> Build(Backend backend, string tag, int organizationId = 1)
    {
        var d = new ClassData { Tag = tag };
        var admin = backend.ClientFor(1);
        var now = DateTime.UtcNow;
        async Task<int> User(string name, UserRole role)
        {
            // The tag in the email keeps classes apart; building twice with the same tag hits the
            // duplicate-email refusal, and Post then throws.
            var u = await Post<UserInfoDto>(admin, "users", new RegisterParameters { Email = $"{name}.{tag}@localhost", DisplayName = $"{name} {tag}", UserRole = role, AccessOpen = true });
            // The organization and user are given only in the URL; the body stays empty.
            await Post<object>(admin, $"organizations/{organizationId}/users/{u.UserID}", new OrganizationUserInputModel());
            return u.UserID;
        }
        (d.Teacher, d.Stu, d.Sue) = (await User("Tina", UserRole.Teacher), await User("Stu", UserRole.Student), await User("Sue", UserRole.Student));
        d.Course = (await Post<CourseDto>(admin, "courses", new CourseInputModel { CourseName = $"Plants {tag}", PublishStatus = 1 })).CourseId;
        async Task<int> Node(string title, int? parent, ContentInputModel content)
        {
            var id = (await Post<CourseNodeDto>(admin, $"courses/{d.Course}/nodes", new CourseNodeInputModel { Title = title, Parent = parent })).CourseNodeId;
            // Every content is marked Published here, whatever the caller set.
            content.PublishStatus = PublishStatusValues.Published;
            var c = await Post<ContentDto>(admin, $"courses/{d.Course}/nodes/{id}/contents?culture=en-US", content);
            if (c.Quiz != null) d.QuizContent = c.ContentId;
            return id;
        }
        var root = await Node("Plants", null, new() { ContentString = "<p>About plants.</p>" });
        d.Module = await Node("Leaves", root, new() { ContentString = "<p>Leaves.</p>" });
        d.TextNode = await Node("Photosynthesis", d.Module, new() { ContentString = "<p>Leaves are green.</p>" });
        // Option 1, Light, is the correct one; Stu picks it and Sue picks option 2.
        d.QuizNode = await Node("Light quiz", d.Module, new()
        {
            ContentType = ContentType.Quiz,
            Quiz = new QuizDto { Question = "What do leaves need?", Options = new() { new() { OptionNum = 1, OptionText = "Light", IsCorrect = true }, new() { OptionNum = 2, OptionText = "Dark" } } }
        });
        var questions = new List<int>();
        foreach (var q in new[] { "Why water?", "What do roots do?" })
        {
            var node = await Node(q, d.Module, new() { ContentType = ContentType.Question, TextQuestion = new TextQuestionDto { Question = q } });
            // Node returns only the node id, so the question's content id is read from the store;
            // Single assumes one content per node.
            questions.Add(backend.Store.Contents.Single(c => c.NodeId == node).ContentId);
        }
        var textContent = backend.Store.Contents.Single(c => c.NodeId == d.TextNode).ContentId;
        var quizId = backend.Store.Contents.Single(c => c.ContentId == d.QuizContent).Quiz.QuizId;
        d.Group = (await Post<GroupDto>(admin, "groups", new GroupInputModel { Name = $"Class {tag}", OrganizationId = organizationId, GroupTypeId = 1, CreatorId = 1 })).GroupId;
        // The teacher joins with group role 1 and both students with role 2.
        foreach (var (user, role) in new[] { (d.Teacher, 1), (d.Stu, 2), (d.Sue, 2) })
            await Post<object>(admin, $"groups/{d.Group}/users?creatorId=1", new UserGroupInputModel { UserId = user, GroupId = d.Group, GroupRoleId = role });
        await Post<object>(admin, $"groups/{d.Group}/courses/{d.Course}", new GroupCourseInputModel { CourseId = d.Course, GroupId = d.Group });
        foreach (var (user, right) in new[] { (d.Stu, true), (d.Sue, false) })
        {
            var me = backend.ClientFor(user);
            // Visits cover every node of the course, root and module included; Stu stays 90
            // seconds per node, Sue 30.
            foreach (var node in backend.Store.Nodes.Where(n => n.CourseId == d.Course).ToList())
                await Post<object>(me, "node-visits", new UserNodeVisitInputModel { UserId = user, CourseId = d.Course, GroupId = d.Group, NodeId = node.CourseNodeId, VisitTime = now, LeaveTime = now.AddSeconds(right ? 90 : 30) });
            await Post<object>(me, $"quizzes/{quizId}/answers", new QuizOptionInputModel { UserId = user, CourseId = d.Course, ContentId = d.QuizContent, OptionsSelected = new() { right ? 1 : 2 } });
            foreach (var q in questions)
            {
                // The text is numbered by the count before adding, so Stu writes Answer 0 and
                // Answer 1 and Sue Answer 2 and Answer 3, matching the order of Answers.
                await Post<object>(me, "question-answers", new QuestionAnswerInputModel { UserId = user, CourseId = d.Course, ContentId = q, Answer = $"Answer {d.Answers.Count}" });
                d.Answers.Add(backend.Store.QuestionAnswers.Single(a => a.UserId == user && a.ContentId == q).Id);
            }
            // Stu rates the text 5 and Sue 2; the review below gives 5 with Great and 3 with OK.
            await Post<object>(me, $"users/{user}/courses/{d.Course}/engagement", new List<UserEngagementResultsInputModel> { new() { ContentId = textContent, QuestionId = 1, Rating = right ? 5 : 2 } });
            await Post<object>(me, "comments", new CourseCommentInputModel { UserId = user, CourseId = d.Course, NodeId = d.TextNode, ContentId = textContent, Comment = $"Comment of {user}" });
            await Post<object>(me, "chatbot-questions", new ChatBotQuestionInputModel { UserId = user, GroupId = d.Group, CourseId = d.Course, CourseNodeId = d.TextNode, StudentQuestion = "Why green?", ChatBotAnswer = "Leaves are green." });
            await Post<object>(me, $"users/{user}/courses/{d.Course}/review?groupId={d.Group}", new CourseReview { Rating = right ? 5 : 3, Comment = right ? "Great" : "OK" });
        }
        return d;
    }

    /// <summary>
    /// Throws on any non-success status; with T as object the body is not read and null is
    /// returned, for calls whose response is not needed.
    /// </summary>
    private static async Task<T> Post<T>(HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        response.EnsureSuccessStatusCode();
        return typeof(T) == typeof(object) ? default : await response.Content.ReadFromJsonAsync<T>();
    }
}
