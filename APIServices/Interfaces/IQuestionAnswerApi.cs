/*
 * Declares reading a user's answered questions in a course and submitting an answer.
 */
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IQuestionAnswerApi
{
    Task<List<QuestionAnswerDto>> GetAllAnsweredQuestions(int userId, int courseId);
    Task SubmitQuestionAnswer(QuestionAnswerInputModel model);
}
