/*
 * Reads a user's quiz answers in a course, either all of them or those for one quiz, and reads the
 * number of quizzes in a course.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;

namespace APIServices.Implementations;

public class QuizAnswerApi(HttpClient http) : IQuizAnswerApi
{
    public Task<List<QuizAnswerDto>> GetAllQuizzes(int userId, int courseId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/quiz-answers").Json<List<QuizAnswerDto>>();

    public Task<List<QuizAnswerDto>> GetUserQuizz(int userId, int courseId, int quizId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/quiz-answers/{quizId}").Json<List<QuizAnswerDto>>();

    public Task<int> getTotalQuizCount(int courseId) =>
        http.GetAsync($"courses/{courseId}/quiz-count").Json<int>();
}
