using Marvin.Models.Dtos;

namespace APIServices.Interfaces;

public interface IReportingApi
{
    Task<List<UserQuizEngagementResult>> GetUserQuizEngagementsSp(int groupId, int courseId);
}
