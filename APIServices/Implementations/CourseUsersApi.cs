/*
 * Lists the links between users and courses, unscoped or within one organization, and adds or
 * removes single links through the shared HttpClient.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;

namespace APIServices.Implementations;

public class CourseUsersApi(HttpClient http) : ICourseUsersApi
{
    public Task<List<UserCourseDto>> GetAllCourseUsers() =>
        http.GetAsync("course-users").Json<List<UserCourseDto>>();

    public Task<List<UserCourseDto>> GetCourseUsersForOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/course-users").Json<List<UserCourseDto>>();

    /// <summary>
    /// The link is defined by the path alone; the POST carries no body.
    /// </summary>
    public Task AddUserToCourse(int courseId, int userId) =>
        http.PostAsync($"courses/{courseId}/users/{userId}", null).Check();

    public Task DeleteUserFromCourse(int courseId, int userId) =>
        http.DeleteAsync($"courses/{courseId}/users/{userId}").Check();
}
