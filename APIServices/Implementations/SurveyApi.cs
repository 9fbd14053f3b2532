/*
 * Handles course surveys. It finds a course's survey id for a when value and reads that survey's
 * questions. It posts a user's answers as one JSON array, and records or reads a user's taken
 * survey.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class SurveyApi(HttpClient http) : ISurveyApi
{
    public Task<int> GetSurveyId(int courseId, string when) =>
        http.GetAsync($"courses/{courseId}/surveys/{when}").Json<int>();

    public Task<SurveyTakenInputModel> GetTakenSurvey(int surveyId, int userId) =>
        http.GetAsync($"surveys/{surveyId}/taken/{userId}").JsonOrDefault<SurveyTakenInputModel>();

    public Task<List<SurveyQuestionDto>> GetSurveyQuestions(int surveyId) =>
        http.GetAsync($"surveys/{surveyId}/questions").Json<List<SurveyQuestionDto>>();

    public Task PostSurvey(List<SurveyAnswerInputModel> answers) =>
        http.PostAsJsonAsync("surveys/answers", answers).Check();

    public Task PostSurveyTaken(SurveyTakenInputModel model) =>
        http.PostAsJsonAsync("surveys/taken", model).Check();
}
