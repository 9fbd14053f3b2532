/*
 * Supplies the reporting views: per-user quiz engagement, the module, quiz and node lists that
 * fill filter drop-downs, and per-user course detail filtered by those choices.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;

namespace APIServices.Implementations;

public class ReportingApi(HttpClient http) : IReportingApi
{
    public Task<List<UserQuizEngagementResult>> GetUserQuizEngagementsSp(int groupId, int courseId) =>
        http.GetAsync($"groups/{groupId}/courses/{courseId}/quiz-engagement").Json<List<UserQuizEngagementResult>>();

    public Task<List<ModuleDropDownDto>> GetModulesForCourse(int courseId) =>
        http.GetAsync($"courses/{courseId}/modules/dropdown").Json<List<ModuleDropDownDto>>();

    public Task<List<QuizDropDownDto>> GetQuizzesForCourse(int courseId) =>
        http.GetAsync($"courses/{courseId}/quizzes/dropdown").Json<List<QuizDropDownDto>>();

    public Task<List<NodeDropDownDto>> GetNodesForCourse(int courseId) =>
        http.GetAsync($"courses/{courseId}/nodes/dropdown").Json<List<NodeDropDownDto>>();

    /// <summary>
    /// All three filter ids are always sent. For example, group 2, course 7, node 0, quiz 5 and
    /// module 0 give groups/2/courses/7/insights?nodeId=0&amp;quizId=5&amp;moduleId=0.
    /// </summary>
    public Task<List<UserCourseDetail>> GetUserCourseDetails(int groupId, int courseId, int nodeId, int quizId, int moduleId) =>
        http.GetAsync($"groups/{groupId}/courses/{courseId}/insights?nodeId={nodeId}&quizId={quizId}&moduleId={moduleId}").Json<List<UserCourseDetail>>();
}
