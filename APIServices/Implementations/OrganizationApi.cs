/*
 * Manages organizations and their links to courses and users. Reads go through Json, while
 * creates, edits and the course link go through JsonOrDefault. AddOrganizationUser only checks the
 * response, and DeleteOrganization returns the bool from Accepted.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class OrganizationApi(HttpClient http) : IOrganizationApi
{
    public Task<List<OrganizationDto>> GetAllOrganizations() =>
        http.GetAsync("organizations").Json<List<OrganizationDto>>();

    public Task<OrganizationDto> GetOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}").Json<OrganizationDto>();

    /// <summary>
    /// Calls the same path as CourseApi.GetCoursesForOrganization, so a change to that route
    /// affects both methods.
    /// </summary>
    public Task<List<CourseDto>> GetOrganizationCourses(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/courses").Json<List<CourseDto>>();

    /// <summary>
    /// Calls the same path as UserApi.GetAllUsersForOrganization.
    /// </summary>
    public Task<List<UserInfoDto>> GetOrganizationUsers(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/users").Json<List<UserInfoDto>>();

    /// <summary>
    /// The response is read back as the input model type rather than a DTO.
    /// </summary>
    public Task<OrganizationCourseInputModel> AddOrganizationCourse(int organizationId, int courseId, OrganizationCourseInputModel model) =>
        http.PostAsJsonAsync($"organizations/{organizationId}/courses/{courseId}", model).JsonOrDefault<OrganizationCourseInputModel>();

    /// <summary>
    /// Both ids are in the path, and the model carries the rest of the link's values.
    /// </summary>
    public Task AddOrganizationUser(int organizationId, int userId, OrganizationUserInputModel model) =>
        http.PostAsJsonAsync($"organizations/{organizationId}/users/{userId}", model).Check();

    public Task<OrganizationDto> AddOrganization(OrganizationInputModel model) =>
        http.PostAsJsonAsync("organizations", model).JsonOrDefault<OrganizationDto>();

    public Task<OrganizationDto> EditOrganization(int organizationId, OrganizationInputModel model) =>
        http.PutAsJsonAsync($"organizations/{organizationId}", model).JsonOrDefault<OrganizationDto>();

    public Task<bool> DeleteOrganization(int organizationId) =>
        http.DeleteAsync($"organizations/{organizationId}").Accepted();
}
