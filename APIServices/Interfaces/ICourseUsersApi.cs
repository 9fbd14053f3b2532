/*
 * Declares listing, adding and removing user-course links, unscoped or per organization.
 */
using Marvin.Models.Dtos;

namespace APIServices.Interfaces;

public interface ICourseUsersApi
{
    Task<List<UserCourseDto>> GetAllCourseUsers();
    Task<List<UserCourseDto>> GetCourseUsersForOrganization(int organizationId);
    Task AddUserToCourse(int courseId, int userId);
    Task DeleteUserFromCourse(int courseId, int userId);
}
