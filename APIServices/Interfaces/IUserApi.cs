using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IUserApi
{
    /// <summary>0 if the user has no organization.</summary>
    Task<int> GetOrganizationIdForUser(int userId);
    Task<List<UserInfoDto>> GetAllUsers();
    Task<List<UserInfoDto>> GetAllUsersForOrganization(int organizationId);
    /// <summary>The signed-in user; null if refused.</summary>
    Task<UserInfoDto> GetCurrentUser();
    Task<UserInfoDto> GetUserById(int userId);
    Task<UserInfoDto> AddUser(RegisterParameters registerParameters);
    Task EditUser(int userId, UserInputModel model);
    /// <summary>"Success" when deleted, otherwise the server's refusal message.</summary>
    Task<string> DeleteUser(int userId);
    Task UpdateLMSUserAccess(UserInfoDto user);
    Task<UserDetailsDto> GetUserDetails(int userId);
    Task<List<UserBadgeDto>> GetUserBadges(int userId);
    Task AddUserBadge(UserBadgeInputModel model);
    Task AddOrUpdateUserDetails(UserDetailsInputModel model);
}
