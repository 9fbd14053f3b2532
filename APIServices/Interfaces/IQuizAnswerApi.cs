/*
 * Declares reads of a user's quiz answers and of a course's total quiz count.
 */
using Marvin.Models.Dtos;

namespace APIServices.Interfaces;

public interface IQuizAnswerApi
{
    Task<List<QuizAnswerDto>> GetAllQuizzes(int userId, int courseId);
    Task<List<QuizAnswerDto>> GetUserQuizz(int userId, int courseId, int quizId);
    Task<int> getTotalQuizCount(int courseId);
}
