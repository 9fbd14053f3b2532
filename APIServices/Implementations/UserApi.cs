/*
 * Covers user accounts: lookups by id, by organization or for the current user, registration,
 * edits, deletion, access updates, user details and badges. Each method is one request on the
 * injected HttpClient, and its response goes to Json, JsonOrDefault, Check or Reply.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class UserApi(HttpClient http) : IUserApi
{
    public Task<int> GetOrganizationIdForUser(int userId) =>
        http.GetAsync($"users/{userId}/organization-id").Json<int>();

    public Task<List<UserInfoDto>> GetAllUsers() =>
        http.GetAsync("users").Json<List<UserInfoDto>>();

    /// <summary>
    /// Calls the same path as OrganizationApi.GetOrganizationUsers.
    /// </summary>
    public Task<List<UserInfoDto>> GetAllUsersForOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/users").Json<List<UserInfoDto>>();

    /// <summary>
    /// No id is sent; only the path users/me names the user, and the result goes through
    /// JsonOrDefault.
    /// </summary>
    public Task<UserInfoDto> GetCurrentUser() =>
        http.GetAsync("users/me").JsonOrDefault<UserInfoDto>();

    public Task<UserInfoDto> GetUserById(int userId) =>
        http.GetAsync($"users/{userId}").Json<UserInfoDto>();

    public Task<UserInfoDto> AddUser(RegisterParameters registerParameters) =>
        http.PostAsJsonAsync("users", registerParameters).Json<UserInfoDto>();

    public Task EditUser(int userId, UserInputModel model) =>
        http.PutAsJsonAsync($"users/{userId}", model).Check();

    /// <summary>
    /// Returns the string Reply produces, as DeleteAgreement does, instead of a bool.
    /// </summary>
    public Task<string> DeleteUser(int userId) =>
        http.DeleteAsync($"users/{userId}").Reply();

    /// <summary>
    /// The whole user object is sent as the body, and the path carries no id.
    /// </summary>
    public Task UpdateLMSUserAccess(UserInfoDto user) =>
        http.PutAsJsonAsync("users/access", user).Check();

    public Task<UserDetailsDto> GetUserDetails(int userId) =>
        http.GetAsync($"users/{userId}/details").Json<UserDetailsDto>();

    public Task<List<UserBadgeDto>> GetUserBadges(int userId) =>
        http.GetAsync($"users/{userId}/badges").Json<List<UserBadgeDto>>();

    public Task AddUserBadge(UserBadgeInputModel model) =>
        http.PostAsJsonAsync("user-badges", model).Check();

    /// <summary>
    /// A PUT to a fixed path; the path carries no id.
    /// </summary>
    public Task AddOrUpdateUserDetails(UserDetailsInputModel model) =>
        http.PutAsJsonAsync("user-details", model).Check();
}
