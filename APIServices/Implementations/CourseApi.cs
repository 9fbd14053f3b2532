/*
 * Covers course records, per-user edit access, languages and AI generation for courses. Every call
 * follows one pattern: a relative path on the shared HttpClient, with the response passed to Json,
 * JsonOrDefault or Check depending on whether a value is expected back.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class CourseApi(HttpClient http) : ICourseApi
{
    public Task<CourseDto> GetCourse(int courseId) =>
        http.GetAsync($"courses/{courseId}").JsonOrDefault<CourseDto>();

    public Task<List<CourseDto>> GetCourses() =>
        http.GetAsync("courses").Json<List<CourseDto>>();

    public Task<List<CourseDto>> GetCoursesForOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/courses").Json<List<CourseDto>>();

    public Task<List<CourseDropDownDto>> GetCourseForGroup(int groupId) =>
        http.GetAsync($"groups/{groupId}/courses/dropdown").Json<List<CourseDropDownDto>>();

    public Task<CourseDto> AddCourse(CourseInputModel model) =>
        http.PostAsJsonAsync("courses", model).Json<CourseDto>();

    public Task UpdateCourse(int courseId, CourseInputModel model) =>
        http.PutAsJsonAsync($"courses/{courseId}", model).Check();

    public Task DeleteCourse(int courseId) =>
        http.DeleteAsync($"courses/{courseId}").Check();

    /// <summary>
    /// Read through JsonOrDefault, and default(bool) is false, so a default result reads as no edit
    /// access.
    /// </summary>
    public Task<bool> isAccess(int userId, int courseId) =>
        http.GetAsync($"users/{userId}/courses/{courseId}/edit-access").JsonOrDefault<bool>();

    public Task<string> GetDefaultCulture(int courseId) =>
        http.GetAsync($"courses/{courseId}/default-culture").Json<string>();

    public Task<List<LanguageDto>> GetLanguagesList() =>
        http.GetAsync("languages").Json<List<LanguageDto>>();

    /// <summary>
    /// PostAsJsonAsync serializes the prompt as a JSON string literal, quotes included. The enum
    /// goes into the query as its integer value rather than its name.
    /// </summary>
    public Task<string> GenerateNodeContent(string prompt, ContentType type) =>
        http.PostAsJsonAsync($"ai/content?type={(int)type}", prompt).JsonOrDefault<string>();

    /// <summary>
    /// Sends the prompt the same way and reads the whole generated course structure back as a
    /// CourseFormat.
    /// </summary>
    public Task<CourseFormat> GenerateCourse(string prompt) =>
        http.PostAsJsonAsync("ai/course", prompt).Json<CourseFormat>();
}
