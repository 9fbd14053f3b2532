using APIServices.Implementations;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface ICourseApi
{
    /// <summary>Null if the course is not found.</summary>
    Task<CourseDto> GetCourse(int courseId);
    Task<List<CourseDto>> GetCourses();
    Task<List<CourseDto>> GetCoursesForOrganization(int organizationId);
    Task<List<CourseDropDownDto>> GetCourseForGroup(int groupId);
    Task<CourseDto> AddCourse(CourseInputModel model);
    Task UpdateCourse(int courseId, CourseInputModel model);
    Task DeleteCourse(int courseId);
    /// <summary>Whether the user may edit the course.</summary>
    Task<bool> isAccess(int userId, int courseId);
    Task<string> GetDefaultCulture(int courseId);
    Task<List<LanguageDto>> GetLanguagesList();
    /// <summary>AI-generated text or JSON for the content type; null if refused.</summary>
    Task<string> GenerateNodeContent(string prompt, ContentType type);
    Task<CourseFormat> GenerateCourse(string prompt);
}
