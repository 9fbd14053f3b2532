/*
 * Tracks one user's place in courses: registration and removal, access checks, visited and last
 * visited nodes, visit durations, login dates, engagement surveys and course reviews. Most calls
 * take an optional group id, which is sent in the query and left empty when null.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class UserCourseApi(HttpClient http) : IUserCourseApi
{
    /// <summary>
    /// A null groupId prints as nothing, as in users/3/courses/7?groupId=.
    /// </summary>
    public Task<UserCourseDto> GetRegisteredCourse(int userId, int courseId, int? groupId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}?groupId={groupId}").Json<UserCourseDto>();

    public Task<IEnumerable<UserCourseDto>> GetRegisteredCourses(int userId) =>
        http.GetAsync($"users/{userId}/courses").Json<IEnumerable<UserCourseDto>>();

    /// <summary>
    /// A POST with no body; the ids and the group travel in the path and the query.
    /// </summary>
    public Task<UserCourseDto> RegisterForCourse(int userId, int courseId, int? groupId) =>
        http.PostAsync($"users/{userId}/courses/{courseId}?groupId={groupId}", null).JsonOrDefault<UserCourseDto>();

    /// <summary>
    /// Here groupId is a plain int, so a value is always sent.
    /// </summary>
    public Task<bool> DeleteUserCourse(int userId, int courseId, int groupId) =>
        http.DeleteAsync($"users/{userId}/courses/{courseId}?groupId={groupId}").Accepted();

    /// <summary>
    /// Allowed turns the response into the (allowed, error) pair returned to the caller.
    /// </summary>
    public Task<(bool allowed, string error)> GetUserAllowedAccess(int userId, int courseId, int? groupId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/access?groupId={groupId}").Allowed();

    public Task<List<int>> GetVisitedContent(int userId, int courseId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/visited-nodes").Json<List<int>>();

    /// <summary>
    /// Typed as int?, and default(int?) is null, so a default result comes back as null rather than
    /// 0.
    /// </summary>
    public Task<int?> GetLastVisitedContent(int userId, int courseId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/last-visited-node").JsonOrDefault<int?>();

    public Task SetVisitDuration(UserNodeVisitInputModel model) =>
        http.PostAsJsonAsync("node-visits", model).Check();

    public Task UpdateLastLoginDate(int userId) =>
        http.PutAsync($"users/{userId}/last-login", null).Check();

    public Task<List<UserEngagementSurveyDto>> GetUserEngagementSurvey(string language) =>
        http.GetAsync($"engagement-survey?language={language}").Json<List<UserEngagementSurveyDto>>();

    /// <summary>
    /// The whole list of results is posted as one JSON array.
    /// </summary>
    public Task PostUserEngagementResults(int userId, int courseId, List<UserEngagementResultsInputModel> results) =>
        http.PostAsJsonAsync($"users/{userId}/courses/{courseId}/engagement", results).Check();

    public Task<CourseReview> GetUserReview(int userId, int courseId, int? groupId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/review?groupId={groupId}").Json<CourseReview>();

    public Task PostUserReview(int userId, int courseId, int? groupId, CourseReview review) =>
        http.PostAsJsonAsync($"users/{userId}/courses/{courseId}/review?groupId={groupId}", review).Check();
}
