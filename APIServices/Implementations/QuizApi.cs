/*
 * Reads the options of a quiz and posts a user's choice for checking, receiving a list of options
 * back.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class QuizApi(HttpClient http) : IQuizApi
{
    /// <summary>
    /// The flag prints as True or False, as in quizzes/4/options?includeCorrectness=False.
    /// </summary>
    public Task<List<QuizOptionDto>> GetQuizOptions(int quizId, bool includeCorrectness) =>
        http.GetAsync($"quizzes/{quizId}/options?includeCorrectness={includeCorrectness}").Json<List<QuizOptionDto>>();

    public Task<List<QuizOptionDto>> ValidateResponse(QuizOptionInputModel model, int quizId) =>
        http.PostAsJsonAsync($"quizzes/{quizId}/answers", model).Json<List<QuizOptionDto>>();
}
