using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface ISurveyApi
{
    /// <summary>when is "before" or "after"; 0 means no survey.</summary>
    Task<int> GetSurveyId(int courseId, string when);
    /// <summary>The user's survey-taken record; null if not taken.</summary>
    Task<SurveyTakenInputModel> GetTakenSurvey(int surveyId, int userId);
    Task<List<SurveyQuestionDto>> GetSurveyQuestions(int surveyId);
    Task PostSurvey(List<SurveyAnswerInputModel> answers);
    Task PostSurveyTaken(SurveyTakenInputModel model);
}
