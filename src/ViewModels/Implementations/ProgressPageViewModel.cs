/*
 * Loads progress statistics for the progress page and picks their scope from the signed-in user's
 * role claim: a SuperUser gets all statistics, anyone else gets those of the organisation found
 * for the cached user id. IsLoading is true while these calls run.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using BelraNo.Client.ViewModels.Interfaces;
using System.Linq;

namespace BelraNo.Client.ViewModels.Implementations;
public class ProgressPageViewModel : ObservableObject, IProgressPageViewModel
{
    private readonly IStatisticApi _statisticApi;
    private readonly IUserApi _userApi;
    private readonly UserInfoCache _userInfoCache;
    public bool IsLoading { get; set; }
    public UserRole UserRole { get; set; }
    public List<ProgressPageDto> ProgressPages { get; set; }

    public ProgressPageViewModel(IStatisticApi statisticApi, IUserApi userApi, UserInfoCache userInfoCache)
    {
        _statisticApi = statisticApi;
        _userApi = userApi;
        _userInfoCache = userInfoCache;
    }
    public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
    {
        IsLoading = true;
        // Parsing ignores case; when the claim is missing or does not parse, TryParse leaves
        // userRole at default(UserRole).
        Enum.TryParse(
            (await authenticationState).User.Claims
            .FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value, true, out UserRole userRole);
        UserRole = userRole;
        if (UserRole == UserRole.SuperUser)
        {
            ProgressPages = await _statisticApi.GetAllStatistic();
        }
        else
        {
            var userInfo = await _userInfoCache.GetUserInfo();
            // Two lookups: the user id comes from the cache, then the organisation id is fetched
            // for that user.
            var organisationId = await _userApi.GetOrganizationIdForUser(userInfo.UserID);
            ProgressPages = await _statisticApi.GetStatisticForOrganization(organisationId);
        }

        IsLoading = false;
    }
}
