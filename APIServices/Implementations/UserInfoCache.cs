using System.Net.Http.Json;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

/// <summary>
/// The signed-in user's info, fetched once per tab. Callers on the first render share the one
/// pending request; a failed or empty fetch is repeated on the next call.
/// </summary>
public class UserInfoCache(HttpClient http)
{
    private Task<UserInfoDto> _userInfo;

    public Task<UserInfoDto> GetUserInfo()
    {
        if (_userInfo == null || _userInfo.IsFaulted || _userInfo.IsCanceled
            || (_userInfo.IsCompletedSuccessfully && _userInfo.Result == null))
            _userInfo = Fetch();
        return _userInfo;
    }

    public Task UpdateUserInfo() => _userInfo = Fetch();

    public Task StartSession(int userId, UserSessionInputModel model) =>
        http.PostAsJsonAsync($"users/{userId}/sessions", model).Check();

    private Task<UserInfoDto> Fetch() => http.GetAsync("users/me").JsonOrDefault<UserInfoDto>();
}
