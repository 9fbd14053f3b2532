/*
 * Reads the signed-in user's id and role from the authentication state, picks the organizations to
 * show, and gathers every non-deleted group of those organizations into AllGroups. Choosing an
 * organization narrows Groups to it and loads its group types. Create, edit and delete take the
 * grid row, send it to the group service, then reload all groups, which clears the organization
 * choice. Members the grid watches raise change notifications through SetProperty; the others are
 * plain properties.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Implementations;

/// <summary>
/// View model for the groups of several organizations in one grid. A Sysadmin sees every
/// organization; other roles see the organizations of their own user record.
/// </summary>
public class ManageGroupViewModel : ObservableObject, IManageGroupViewModel
{
    private readonly IGroupApi _groupApi;
    private readonly IOrganizationApi _organizationApi;
    private readonly IMapper _mapper;
    private readonly UserInfoCache _userInfoCache;
    private readonly IStringLocalizer<MyOrgGroups> _localizer;
    private bool _isLoading;
    private List<GroupDto> _groups = new();
    private int _currentOrgId;
    private int _currentOrgGroupTypeId;
    private List<GroupTypeDto> _currentOrgGroupTypes = new();
    /// <summary>
    /// Set only in InitializeViewModel and used as the creator id, so that method has to run before
    /// any create or edit.
    /// </summary>
    private int userId;

    public ManageGroupViewModel(IGroupApi groupApi, IOrganizationApi organizationApi, IMapper mapper,
        UserInfoCache userInfoCache, IStringLocalizer<MyOrgGroups> localizer)
    {
        _groupApi = groupApi;
        _organizationApi = organizationApi;
        _mapper = mapper;
        _userInfoCache = userInfoCache;
        _localizer = localizer;
    }

    public string Error { get; set; }
    public UserInfoDto UserInfo { get; set; }
    public List<GroupDto> AllGroups { get; set; } = new();
    public List<OrganizationDto> Organizations { get; set; } = new();
    public OrganizationDto CurrentOrg { get; set; }
    public TelerikNotification NotificationToast { get; set; }

    /// <summary>
    /// SetProperty raises PropertyChanged only when the value differs, and assigning a new list
    /// always counts as a change.
    /// </summary>
    public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }
    public List<GroupDto> Groups { get => _groups; set => SetProperty(ref _groups, value); }
    public int CurrentOrgId { get => _currentOrgId; set => SetProperty(ref _currentOrgId, value); }
    public int CurrentOrgGroupTypeId { get => _currentOrgGroupTypeId; set => SetProperty(ref _currentOrgGroupTypeId, value); }
    public List<GroupTypeDto> CurrentOrgGroupTypes { get => _currentOrgGroupTypes; set => SetProperty(ref _currentOrgGroupTypes, value); }

    public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
    {
        IsLoading = true;
        var user = (await authenticationState).User;
        // First throws if the claim is absent, and int.Parse throws if its value is not a whole
        // number, so initialization fails without a numeric claim.
        userId = int.Parse(user.Claims.First(m => m.Type == "extension_MarvinUserId").Value);
        // The TryParse result is ignored and case does not matter. A missing or unknown role
        // leaves userRole at default(UserRole).
        Enum.TryParse(user.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value, true, out UserRole userRole);
        UserInfo = await _userInfoCache.GetUserInfo();

        if (userRole == UserRole.Sysadmin)
            Organizations = await _organizationApi.GetAllOrganizations();
        else
        {
            Organizations = new List<OrganizationDto>();
            // Each organization is fetched again by id, so the listed details come from the
            // organization service rather than the cached user info. A null UserInfo gives an
            // empty list.
            foreach (var org in UserInfo?.Organizations ?? new List<OrganizationDto>())
                Organizations.Add(await _organizationApi.GetOrganization(org.OrganizationId));
        }

        // Only sets Error. The empty list still goes through UpdateGroups, which leaves AllGroups
        // empty.
        if (Organizations.Count == 0)
            Error = _localizer["No organization selected"];
        await UpdateGroups();
        IsLoading = false;
    }

    /// <summary>
    /// Reloads the groups of every listed organization, leaving out soft-deleted ones, and shows
    /// them all again.
    /// </summary>
    private async Task UpdateGroups()
    {
        var groups = new List<GroupDto>();
        foreach (var org in Organizations)
        {
            foreach (var group in (await _groupApi.GetGroupsInOrganization(org.OrganizationId)).Where(g => !g.IsDeleted))
            {
                // Fills the organization when the service left it null, so the OrganizationId
                // filter in OrgDropdownOnChange has an object to read.
                group.Organization ??= org;
                groups.Add(group);
            }
        }
        AllGroups = groups;
        // Every reload, including those after create, edit and delete, clears the chosen
        // organization and group type and shows all groups again.
        ResetCurrentOrg();
    }

    public async Task OrgDropdownOnChange()
    {
        // CurrentOrgId has already been set by the dropdown binding. An id not found in
        // Organizations gives a null CurrentOrg, so no group types are loaded.
        CurrentOrg = Organizations.FirstOrDefault(o => o.OrganizationId == CurrentOrgId);
        Groups = AllGroups.Where(g => g.Organization.OrganizationId == CurrentOrgId).ToList();
        CurrentOrgGroupTypeId = 0;
        CurrentOrgGroupTypes = new List<GroupTypeDto>();
        if (CurrentOrg != null)
            await GetOrgGroupTypes(CurrentOrg);
    }

    public async Task GetOrgGroupTypes(OrganizationDto org)
    {
        CurrentOrgGroupTypes = await _groupApi.GetGroupTypesInOrganization(org.OrganizationId);
    }

    public void ResetCurrentOrg()
    {
        CurrentOrgId = 0;
        CurrentOrg = null;
        CurrentOrgGroupTypeId = 0;
        CurrentOrgGroupTypes = new List<GroupTypeDto>();
        Groups = AllGroups;
    }

    public async Task CreateGroup(GridCommandEventArgs args)
    {
        GroupDto group = (GroupDto)args.Item;
        // Taken from the dropdown choice, not from the row, and it must be one of the listed
        // organizations.
        group.Organization = Organizations.FirstOrDefault(o => o.OrganizationId == CurrentOrgId);
        if (group.Organization == null)
        {
            ShowNotificationToast(_localizer["No organization selected"], "error");
            return;
        }
        // The type must be among those loaded for the chosen organization. After a reload that
        // list is empty, so an organization has to be chosen again first.
        group.GroupType = CurrentOrgGroupTypes.Find(gt => gt.GroupTypeId == CurrentOrgGroupTypeId);
        if (group.GroupType == null)
        {
            ShowNotificationToast(_localizer["Group needs a group type"], "error");
            return;
        }

        IsLoading = true;
        group.Creator = new UserInfoDto { UserID = userId };
        var created = await _groupApi.AddGroup(_mapper.Map<GroupInputModel>(group));
        await UpdateGroups();
        IsLoading = false;
        // A null result from AddGroup counts as failure; the groups were reloaded either way.
        if (created == null)
            ShowNotificationToast(_localizer["Unable to create group"], "error");
        else
            ShowNotificationToast(_localizer["Group successfully created"], "success");
    }

    public async Task UpdateGroup(GridCommandEventArgs args)
    {
        GroupDto group = (GroupDto)args.Item;
        // The same type check as in CreateGroup, so editing also needs an organization chosen and
        // its types loaded. The row's own organization is kept unchanged.
        group.GroupType = CurrentOrgGroupTypes.Find(gt => gt.GroupTypeId == CurrentOrgGroupTypeId);
        if (group.GroupType == null)
        {
            ShowNotificationToast(_localizer["Group needs a group type"], "error");
            return;
        }

        IsLoading = true;
        // The input model needs a creator id; an existing group keeps its creator.
        group.Creator ??= new UserInfoDto { UserID = userId };
        var edited = await _groupApi.EditGroup(group.GroupId, _mapper.Map<GroupInputModel>(group));
        await UpdateGroups();
        IsLoading = false;
        if (edited == null)
            ShowNotificationToast(_localizer["Unable to edit group"], "error");
        else
            ShowNotificationToast(_localizer["Group successfully edited"], "success");
    }

    /// <summary>
    /// The page has no confirmation window, so the delete runs at once. A group with subgroups
    /// that are not deleted is refused.
    /// </summary>
    public async Task DeleteGroup(GridCommandEventArgs args)
    {
        GroupDto group = (GroupDto)args.Item;
        // A null SubGroups list counts as having no subgroups, and subgroups marked deleted do not
        // block the delete.
        if (group.SubGroups != null && group.SubGroups.Any(g => !g.IsDeleted))
        {
            ShowNotificationToast(_localizer["Cannot delete a group which has subgroups"], "error");
            return;
        }

        IsLoading = true;
        bool deleted = await _groupApi.DeleteGroup(group.GroupId);
        await UpdateGroups();
        IsLoading = false;
        if (deleted)
            ShowNotificationToast(_localizer["Group successfully deleted"], "success");
        else
            ShowNotificationToast(_localizer["Unable to delete group"], "error");
    }

    /// <summary>
    /// Needs NotificationToast set by the page first. The callers shown here pass text already
    /// looked up through the localizer.
    /// </summary>
    public void ShowNotificationToast(string text, string themeColor)
    {
        NotificationToast.Show(new NotificationModel { Text = text, ThemeColor = themeColor });
    }
}
