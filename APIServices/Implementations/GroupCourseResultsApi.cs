/*
 * Fetches answers awaiting grading, saves a grade with feedback, and reads question-answer text
 * and quiz results for a course.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class GroupCourseResultsApi(HttpClient http) : IGroupCourseResultsApi
{
    public Task<List<GraderDto>> GetGraderDtos() =>
        http.GetAsync("question-answers/grading").Json<List<GraderDto>>();

    public Task<bool> UpdateFeedbackAndGrade(FeedbackInputModel model) =>
        http.PutAsJsonAsync("question-answers/feedback", model).Accepted();

    /// <summary>
    /// A null groupId prints as nothing, as in courses/7/question-answers?groupId=, so the query
    /// then carries an empty groupId value.
    /// </summary>
    public Task<List<QuestionAnswerStringsDto>> GetQuestionAnswerStrings(int? groupId, int courseId) =>
        http.GetAsync($"courses/{courseId}/question-answers?groupId={groupId}").Json<List<QuestionAnswerStringsDto>>();

    public Task<List<QuizResultsDto>> GetQuizResults(int groupId, int courseId) =>
        http.GetAsync($"groups/{groupId}/courses/{courseId}/quiz-results").Json<List<QuizResultsDto>>();
}
