/*
 * Declares the course node operations: node tree reads and writes, content items within a node,
 * import, comments and chatbot questions.
 */
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface ICourseNodeApi
{
    /// <summary>Published nodes keyed by node id, in one culture when given.</summary>
    Task<Dictionary<int, CourseNodeDto>> GetPublishedCourseNodes(int courseId, string culture = null);
    /// <summary>All nodes keyed by node id, root first.</summary>
    Task<Dictionary<int, CourseNodeDto>> GetAllCourseNodes(int courseId);
    /// <summary>
    /// Never null in CourseNodeApi, which substitutes an empty node.
    /// </summary>
    Task<CourseNodeDto> GetCourseNode(int courseId, int nodeId);
    Task<CourseNodeDto> AddCourseNode(int courseId, CourseNodeInputModel model);
    Task<CourseNodeDto> EditCourseNode(int courseId, int nodeId, CourseNodeInputModel model);
    /// <summary>
    /// The bool reports the outcome of the delete.
    /// </summary>
    Task<bool> DeleteCourseNode(int courseId, int nodeId);
    Task<ContentDto> AddCourseNodeContent(int courseId, int nodeId, string culture, ContentInputModel model);
    Task<ContentDto> EditCourseNodeContent(int courseId, int nodeId, int contentId, ContentInputModel model);
    Task DeleteCourseNodeContent(int courseId, int nodeId, int contentId);
    /// <summary>
    /// Keys are node ids, and the whole set is sent in one request.
    /// </summary>
    Task RearrangeCourseNodes(int courseId, Dictionary<int, CourseNodeInputModel> nodes);
    /// <summary>json is an exported List&lt;CourseNodeDto&gt;.</summary>
    Task ImportCourseContentsFromJson(int courseId, string json);
    /// <summary>
    /// Comments for one content item, with the user id sent alongside.
    /// </summary>
    Task<List<CourseCommentsDto>> GetCourseComment(int userId, int courseId, int nodeId, int contentId);
    Task AddCourseComment(CourseCommentInputModel model);
    Task AddUserChatBotQuestion(ChatBotQuestionInputModel model);
}
