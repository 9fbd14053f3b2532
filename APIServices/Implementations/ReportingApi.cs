using APIServices.Interfaces;
using Marvin.Models.Dtos;

namespace APIServices.Implementations;

public class ReportingApi(HttpClient http) : IReportingApi
{
    public Task<List<UserQuizEngagementResult>> GetUserQuizEngagementsSp(int groupId, int courseId) =>
        http.GetAsync($"groups/{groupId}/courses/{courseId}/quiz-engagement").Json<List<UserQuizEngagementResult>>();
}
