/*
 * Declares grading and the reads of results for courses within groups.
 */
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IGroupCourseResultsApi
{
    Task<List<GraderDto>> GetGraderDtos();
    Task<bool> UpdateFeedbackAndGrade(FeedbackInputModel model);
    /// <summary>
    /// groupId may be null here; the other reads require a group.
    /// </summary>
    Task<List<QuestionAnswerStringsDto>> GetQuestionAnswerStrings(int? groupId, int courseId);
    Task<List<QuizResultsDto>> GetQuizResults(int groupId, int courseId);
}
