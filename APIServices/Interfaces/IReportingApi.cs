using Marvin.Models.Dtos;

namespace APIServices.Interfaces;

public interface IReportingApi
{
    Task<List<UserQuizEngagementResult>> GetUserQuizEngagementsSp(int groupId, int courseId);
    Task<List<ModuleDropDownDto>> GetModulesForCourse(int courseId);
    Task<List<QuizDropDownDto>> GetQuizzesForCourse(int courseId);
    Task<List<NodeDropDownDto>> GetNodesForCourse(int courseId);
    /// <summary>0 for nodeId, quizId or moduleId means no filter on it.</summary>
    Task<List<UserCourseDetail>> GetUserCourseDetails(int groupId, int courseId, int nodeId, int quizId, int moduleId);
}
