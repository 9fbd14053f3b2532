/*
 * Reads a user's answered questions in one course and submits a new answer as JSON. A submission
 * returns nothing beyond the Check of the response.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class QuestionAnswerApi(HttpClient http) : IQuestionAnswerApi
{
    public Task<List<QuestionAnswerDto>> GetAllAnsweredQuestions(int userId, int courseId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/question-answers").Json<List<QuestionAnswerDto>>();

    public Task SubmitQuestionAnswer(QuestionAnswerInputModel model) =>
        http.PostAsJsonAsync("question-answers", model).Check();
}
