/*
 * Serves the node tree of a course, the content items inside each node, comments on content and
 * chatbot questions. Node lists come back as dictionaries keyed by node id. Node and content
 * writes return the DTO the server sends back. The class holds no state, and every call is a
 * single request on the injected HttpClient.
 */
using System.Net.Http.Json;
using System.Text;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class CourseNodeApi(HttpClient http) : ICourseNodeApi
{
    /// <summary>
    /// A null culture prints as nothing, so the request ends in ?culture= and the server receives
    /// an empty value rather than no parameter.
    /// </summary>
    public Task<Dictionary<int, CourseNodeDto>> GetPublishedCourseNodes(int courseId, string culture = null) =>
        http.GetAsync($"courses/{courseId}/nodes/published?culture={culture}").Json<Dictionary<int, CourseNodeDto>>();

    public Task<Dictionary<int, CourseNodeDto>> GetAllCourseNodes(int courseId) =>
        http.GetAsync($"courses/{courseId}/nodes").Json<Dictionary<int, CourseNodeDto>>();

    /// <summary>An unknown node gives an empty node: the callers read its Title whatever the id.</summary>
    public async Task<CourseNodeDto> GetCourseNode(int courseId, int nodeId) =>
        await http.GetAsync($"courses/{courseId}/nodes/{nodeId}").JsonOrDefault<CourseNodeDto>() ?? new CourseNodeDto();

    public Task<CourseNodeDto> AddCourseNode(int courseId, CourseNodeInputModel model) =>
        http.PostAsJsonAsync($"courses/{courseId}/nodes", model).Json<CourseNodeDto>();

    public Task<CourseNodeDto> EditCourseNode(int courseId, int nodeId, CourseNodeInputModel model) =>
        http.PutAsJsonAsync($"courses/{courseId}/nodes/{nodeId}", model).Json<CourseNodeDto>();

    public Task<bool> DeleteCourseNode(int courseId, int nodeId) =>
        http.DeleteAsync($"courses/{courseId}/nodes/{nodeId}").Accepted();

    public Task<ContentDto> AddCourseNodeContent(int courseId, int nodeId, string culture, ContentInputModel model) =>
        http.PostAsJsonAsync($"courses/{courseId}/nodes/{nodeId}/contents?culture={culture}", model).Json<ContentDto>();

    public Task<ContentDto> EditCourseNodeContent(int courseId, int nodeId, int contentId, ContentInputModel model) =>
        http.PutAsJsonAsync($"courses/{courseId}/nodes/{nodeId}/contents/{contentId}", model).Json<ContentDto>();

    public Task DeleteCourseNodeContent(int courseId, int nodeId, int contentId) =>
        http.DeleteAsync($"courses/{courseId}/nodes/{nodeId}/contents/{contentId}").Check();

    /// <summary>
    /// System.Text.Json writes the int keys as JSON property names, so the body looks like {"12":
    /// {...}, "13": {...}}, one entry per node id.
    /// </summary>
    public Task RearrangeCourseNodes(int courseId, Dictionary<int, CourseNodeInputModel> nodes) =>
        http.PutAsJsonAsync($"courses/{courseId}/nodes", nodes).Check();

    /// <summary>
    /// The text is sent unchanged as UTF-8 JSON. PostAsJsonAsync would instead wrap the whole
    /// string as one JSON string literal, and the server would get a quoted string rather than the
    /// structure.
    /// </summary>
    public Task ImportCourseContentsFromJson(int courseId, string json) =>
        http.PostAsync($"courses/{courseId}/nodes/import", new StringContent(json, Encoding.UTF8, "application/json")).Check();

    /// <summary>
    /// userId goes in the query, not the path, while the content item is located by its course,
    /// node and content ids.
    /// </summary>
    public Task<List<CourseCommentsDto>> GetCourseComment(int userId, int courseId, int nodeId, int contentId) =>
        http.GetAsync($"courses/{courseId}/nodes/{nodeId}/contents/{contentId}/comments?userId={userId}").Json<List<CourseCommentsDto>>();

    public Task AddCourseComment(CourseCommentInputModel model) =>
        http.PostAsJsonAsync("comments", model).Check();

    public Task AddUserChatBotQuestion(ChatBotQuestionInputModel model) =>
        http.PostAsJsonAsync("chatbot-questions", model).Check();
}
