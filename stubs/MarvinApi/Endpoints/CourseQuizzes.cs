// Stands in for the product's backend API: quizzes and their answers (IQuizApi, IQuizAnswerApi), open-question
// answers (IQuestionAnswerApi) and their grading (IGroupCourseResultsApi).
using System.Security.Claims;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Data;
using Microsoft.AspNetCore.Mvc;

namespace MarvinApi.Endpoints;

public static class CourseQuizEndpoints
{
    public static void MapCourseQuizzes(this RouteGroupBuilder api)
    {
        api.MapGet("users/{userId:int}/courses/{courseId:int}/question-answers", (int userId, int courseId, Store store) =>
        {
            lock (store)
                return store.QuestionAnswers.Where(a => a.UserId == userId && a.CourseId == courseId)
                    .Select(a => new QuestionAnswerDto { UserId = a.UserId, CourseId = a.CourseId, ContentId = a.ContentId, Answer = a.Answer }).ToList();
        });

        // One answer per user and question: a new answer replaces the old one and waits for grading again.
        api.MapPost("question-answers", (QuestionAnswerInputModel model, Store store) =>
        {
            lock (store)
            {
                if (!store.Contents.Exists(c => c.ContentId == model.ContentId && c.CourseId == model.CourseId)) return Results.NotFound();
                var answer = store.QuestionAnswers.Find(a => a.UserId == model.UserId && a.ContentId == model.ContentId);
                if (answer == null)
                    store.QuestionAnswers.Add(answer = new StoredQuestionAnswer { Id = CourseData.NextId(store.QuestionAnswers, a => a.Id), UserId = model.UserId, CourseId = model.CourseId, ContentId = model.ContentId });
                answer.Answer = model.Answer;
                answer.Grade = null;
                answer.Feedback = null;
                answer.Time = DateTime.UtcNow;
                return Results.Ok();
            }
        });

        api.MapGet("users/{userId:int}/courses/{courseId:int}/quiz-answers", (int userId, int courseId, Store store) =>
        {
            lock (store) return store.QuizAnswers.Where(a => a.UserId == userId && a.CourseId == courseId).Select(ToDto).ToList();
        });

        api.MapGet("users/{userId:int}/courses/{courseId:int}/quiz-answers/{quizId:int}", (int userId, int courseId, int quizId, Store store) =>
        {
            lock (store) return store.QuizAnswers.Where(a => a.UserId == userId && a.CourseId == courseId && a.QuizId == quizId).Select(ToDto).ToList();
        });

        // Quizzes a learner meets: published nodes holding a quiz.
        api.MapGet("courses/{courseId:int}/quiz-count", (int courseId, Store store) =>
        {
            lock (store) return CourseData.QuizNodes(CourseData.Published(store, courseId)).Count;
        });

        api.MapGet("quizzes/{quizId:int}/options", (int quizId, bool includeCorrectness, Store store) =>
        {
            lock (store)
                return Quiz(store, quizId) is { } c
                    ? Results.Ok(c.Quiz.Options.OrderBy(o => o.OptionNum).Select(o => new QuizOptionDto { OptionNum = o.OptionNum, OptionText = o.OptionText, IsCorrect = includeCorrectness && o.IsCorrect }).ToList())
                    : Results.NotFound();
        });

        // Right when exactly the correct options were chosen. Stores one row per chosen option (replacing an earlier attempt).
        api.MapPost("quizzes/{quizId:int}/answers", (int quizId, QuizOptionInputModel model, Store store) =>
        {
            lock (store)
            {
                if (Quiz(store, quizId) is not { } content) return Results.NotFound();
                var chosen = (model.OptionsSelected ?? new()).Distinct().ToList();
                var right = content.Quiz.Options.Where(o => o.IsCorrect).Select(o => o.OptionNum).ToHashSet().SetEquals(chosen);
                store.QuizAnswers.RemoveAll(a => a.UserId == model.UserId && a.QuizId == quizId);
                var now = DateTime.UtcNow;
                foreach (var option in chosen)
                    store.QuizAnswers.Add(new StoredQuizAnswer
                    {
                        Id = CourseData.NextId(store.QuizAnswers, a => a.Id), UserId = model.UserId, CourseId = content.CourseId, ContentId = content.ContentId,
                        QuizId = quizId, OptionSelected = option, CorrectAnswer = right, Time = now
                    });
                return Results.Ok(content.Quiz.Options.OrderBy(o => o.OptionNum)
                    .Select(o => new QuizOptionDto { OptionNum = o.OptionNum, OptionText = o.OptionText, IsCorrect = o.IsCorrect, UserSelect = chosen.Contains(o.OptionNum) }).ToList());
            }
        });

        // Ungraded open answers the token user may grade (see Gradeable).
        api.MapGet("question-answers/grading", (ClaimsPrincipal user, Store store) =>
        {
            lock (store)
                return Gradeable(store, CourseData.UserId(user)).Where(x => x.Answer.Feedback == null && x.Answer.Grade == null)
                    .Select(x => new GraderDto
                    {
                        QuestionAnswersId = x.Answer.Id, CourseId = x.Answer.CourseId, GroupId = x.GroupId, Feedback = x.Answer.Feedback,
                        CourseName = store.Courses.Find(c => c.CourseId == x.Answer.CourseId)?.CourseName, UserName = CourseData.UserName(store, x.Answer.UserId),
                        QuizNumber = QuestionNumber(store, x.Answer)
                    }).ToList();
        });

        api.MapPut("question-answers/feedback", (FeedbackInputModel model, ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                if (store.QuestionAnswers.Find(a => a.Id == model.QuestionAnswersId) is not { } answer) return Results.NotFound();
                if (CourseData.Role(store, CourseData.UserId(user)) < UserRole.Teacher) return Results.StatusCode(403);
                if (model.Grade is < 0 or > 100) return Results.BadRequest("Grade must be between 0 and 100");
                answer.Grade = model.Grade;
                answer.Feedback = model.Feedback;
                return Results.Ok();
            }
        });

        api.MapGet("courses/{courseId:int}/question-answers", (int courseId, [FromQuery(Name = "groupId")] string group, Store store) =>
        {
            var groupId = CourseData.Int(group);
            lock (store)
                return store.QuestionAnswers.Where(a => a.CourseId == courseId && (groupId == null || InGroup(store, a.UserId, groupId.Value, courseId)))
                    .Select(a => new QuestionAnswerStringsDto
                    {
                        QuestionAnswersId = a.Id, UserName = CourseData.UserName(store, a.UserId), Answer = a.Answer, Grade = a.Grade, Feedback = a.Feedback,
                        QuestionTitle = store.Contents.Find(c => c.ContentId == a.ContentId) is { } c
                            ? (string.IsNullOrEmpty(c.TextQuestion?.Question) ? store.Nodes.Find(n => n.CourseNodeId == c.NodeId)?.Title : c.TextQuestion.Question) : null
                    }).ToList();
        });
    }

    private static QuizAnswerDto ToDto(StoredQuizAnswer a) =>
        new() { UserId = a.UserId, CourseId = a.CourseId, ContentId = a.ContentId, OptionSelected = a.OptionSelected, CorrectAnswer = a.CorrectAnswer };

    private static StoredContent Quiz(Store store, int quizId) => store.Contents.Find(c => c.Quiz?.QuizId == quizId);

    /// <summary>Whether the user learns the course in that group (a member of it, or enrolled through it).</summary>
    public static bool InGroup(Store store, int userId, int groupId, int courseId) =>
        store.UserGroups.Any(g => g.GroupId == groupId && g.UserId == userId)
        || store.Enrollments.Any(e => e.UserId == userId && e.CourseId == courseId && e.GroupId == groupId);

    /// <summary>
    /// Open answers a user may grade: those of the learners of the groups the grader teaches, in the groups' courses (with
    /// that group), and every answer in a course the user may edit (creator, Sysadmin, the organization's Supervisor).
    /// </summary>
    private static List<(StoredQuestionAnswer Answer, int? GroupId)> Gradeable(Store store, int graderId)
    {
        var groups = store.UserGroups.Where(g => g.UserId == graderId && store.GroupRoles.Exists(r => r.Id == g.GroupRoleId && r.Teaches)).Select(g => g.GroupId)
            .Where(id => store.Groups.Exists(g => g.Id == id && !g.IsDeleted)).ToList();
        var list = new List<(StoredQuestionAnswer, int?)>();
        foreach (var a in store.QuestionAnswers)
        {
            var group = groups.FirstOrDefault(id => store.GroupCourses.Any(gc => gc.GroupId == id && gc.CourseId == a.CourseId)
                && a.UserId != graderId && InGroup(store, a.UserId, id, a.CourseId));
            if (group != 0) list.Add((a, group));
            else if (store.Courses.Find(c => c.CourseId == a.CourseId) is { } course && CourseData.MayEdit(store, graderId, course))
                list.Add((a, store.Enrollments.Find(e => e.UserId == a.UserId && e.CourseId == a.CourseId && e.GroupId != null)?.GroupId));
        }
        return list;
    }

    /// <summary>1-based position of the answered question among the course's open questions, in reading order.</summary>
    private static int QuestionNumber(Store store, StoredQuestionAnswer a)
    {
        var nodeId = store.Contents.Find(c => c.ContentId == a.ContentId)?.NodeId;
        var questionNodes = CourseData.Ordered(store, a.CourseId)
            .Where(n => store.Contents.Exists(c => c.NodeId == n.CourseNodeId && c.ContentType == ContentType.Question)).Select(n => n.CourseNodeId).ToList();
        return questionNodes.IndexOf(nodeId ?? 0) + 1;
    }
}
