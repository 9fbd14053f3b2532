using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IUserCourseApi
{
    Task<UserCourseDto> GetRegisteredCourse(int userId, int courseId, int? groupId);
    Task<IEnumerable<UserCourseDto>> GetRegisteredCourses(int userId);
    /// <summary>The enrolment; null if refused.</summary>
    Task<UserCourseDto> RegisterForCourse(int userId, int courseId, int? groupId);
    Task<bool> DeleteUserCourse(int userId, int courseId, int groupId);
    /// <summary>(true, null) when allowed, otherwise (false, the server's message).</summary>
    Task<(bool allowed, string error)> GetUserAllowedAccess(int userId, int courseId, int? groupId);
    /// <summary>Ids of the nodes the user has visited.</summary>
    Task<List<int>> GetVisitedContent(int userId, int courseId);
    /// <summary>Id of the last visited node; null if none.</summary>
    Task<int?> GetLastVisitedContent(int userId, int courseId);
    Task SetVisitDuration(UserNodeVisitInputModel model);
    Task UpdateLastLoginDate(int userId);
    Task<List<UserEngagementSurveyDto>> GetUserEngagementSurvey(string language);
    Task PostUserEngagementResults(int userId, int courseId, List<UserEngagementResultsInputModel> results);
    Task<CourseReview> GetUserReview(int userId, int courseId, int? groupId);
    Task PostUserReview(int userId, int courseId, int? groupId, CourseReview review);
}
