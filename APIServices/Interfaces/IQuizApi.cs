using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IQuizApi
{
    Task<List<QuizOptionDto>> GetQuizOptions(int quizId, bool includeCorrectness);
    /// <summary>Stores the answer and returns the options with their correctness.</summary>
    Task<List<QuizOptionDto>> ValidateResponse(QuizOptionInputModel model, int quizId);
}
