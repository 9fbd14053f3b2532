/*
 * Declares organization management and the linking of courses and users to organizations.
 */
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IOrganizationApi
{
    Task<List<OrganizationDto>> GetAllOrganizations();
    Task<OrganizationDto> GetOrganization(int organizationId);
    /// <summary>
    /// CourseApi.GetCoursesForOrganization calls the same route.
    /// </summary>
    Task<List<CourseDto>> GetOrganizationCourses(int organizationId);
    Task<List<UserInfoDto>> GetOrganizationUsers(int organizationId);
    /// <summary>The stored link; null if refused.</summary>
    Task<OrganizationCourseInputModel> AddOrganizationCourse(int organizationId, int courseId, OrganizationCourseInputModel model);
    /// <summary>
    /// Unlike the other adds, this gives back no value.
    /// </summary>
    Task AddOrganizationUser(int organizationId, int userId, OrganizationUserInputModel model);
    /// <summary>The created organization; null if refused.</summary>
    Task<OrganizationDto> AddOrganization(OrganizationInputModel model);
    /// <summary>The updated organization; null if refused.</summary>
    Task<OrganizationDto> EditOrganization(int organizationId, OrganizationInputModel model);
    /// <summary>
    /// The bool reports the outcome of the delete.
    /// </summary>
    Task<bool> DeleteOrganization(int organizationId);
}
