/*
 * Backs a Blazor user-management page, holding the grid rows, the create form, the delete
 * confirmation and a bulk-import list, and passing each action through the user and organization
 * APIs. InitializeViewModel must run first: it creates the form parameter objects and reads the
 * signed-in user's id and role from the authentication claims, and every later call relies on
 * those values. Roles are compared through the UserRole enum's numeric order, so an editor can
 * only create or change users whose role is not above their own. After each server change,
 * UpdateUsersList reloads UserDtos, which is the sole place the grid list is refreshed from the
 * server. Bulk import first builds a local list of rows from an uploaded text file; the users are
 * only created on the server when Import runs.
 */
using System.Linq;
using APIServices.Implementations;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;
using Serilog;

namespace BelraNo.Client.ViewModels.Implementations;

public class ManageUserViewModel(
    IUserApi userApi,
    IStringLocalizer<ManageUsers> localizer,
    IOrganizationApi organizationApi,
    UserInfoCache userInfoCache)
    : ObservableObject, IManageUserViewModel
{
    
    /// <summary>
    /// One logger shared by every instance, tagged with this class as its source context.
    /// </summary>
    public static readonly ILogger SLog = Log.ForContext<ManageUserViewModel>();
    
    public UserInfoDto newUser { get; set; } = new UserInfoDto();
    public Marvin.Models.Constants.UserRole userRole { get; set; }
    public string OrganizationName { get; set; }
    public List<bool> BoolOptions { get; set; } = [true, false];
    public UserInfoDto UserToDelete { get; set; } = new UserInfoDto();
    public bool deleteModalShow { get; set; }
    public bool ShowImportModal { get; set; }
    public int ImportOrganizationId { get; set; }
    public Marvin.Models.Constants.UserRole ImportUserRole { get; set; }
    public List<UserInfoDto> ImportUserDtos { get; set; }
    
    private readonly IUserApi _userApi = userApi;
    private readonly IStringLocalizer<ManageUsers> _localizer = localizer;
    private readonly IOrganizationApi _organizationApi = organizationApi;
    private UserInfoCache _userInfoCache = userInfoCache;
    /// <summary>
    /// Id of the signed-in user, set from the claims in InitializeViewModel; UpdateHandler compares
    /// rows against it so a user cannot edit their own account.
    /// </summary>
    private int userId;

    private IBrowserFile file;

    private bool _showModal;
    private Telerik.Blazor.Components.TelerikNotification _CreateUserRef;
    private UserInfoDto _currentlyEditedUser;
    private List<UserInfoDto> _userDtos;
    private RegisterParameters _registerParameters;
    private ExtraParameters _extraParameters;

    public bool ShowModal
    {
        get => _showModal;
        set => SetProperty(ref _showModal, value);
    }

    public Telerik.Blazor.Components.TelerikNotification CreateUserRef
    {
        get => _CreateUserRef;
        set => SetProperty(ref _CreateUserRef, value);
    }

    public UserInfoDto CurrentlyEditedUser
    {
        get => _currentlyEditedUser;
        set => SetProperty(ref _currentlyEditedUser, value);
    }
    
    public List<UserInfoDto> UserDtos
    {
        get => _userDtos;
        set => SetProperty(ref _userDtos, value);
    }

    public List<OrganizationDto> Organizations { get; set; } = [];
    
    public RegisterParameters RegisterParameters
    {
        get => _registerParameters;
        set => SetProperty(ref _registerParameters, value);
    }
    
    public ExtraParameters ExtraParameters
    {
        get => _extraParameters;
        set => SetProperty(ref _extraParameters, value);
    }

    /// <summary>
    /// Connects a single-selection combo box to a user that can hold a list of organizations: only
    /// the first organization is read or written.
    /// </summary>
    public int? CurrentlyEditedUserOrganization
    {
        //For initializing the value of Combobox
        get => _currentlyEditedUser.Organizations?.FirstOrDefault()?.OrganizationId;

        //For updating the value of the selected item (because of 2-way data binding)
        set
        {
            // The setter replaces the whole list rather than editing it, so a value of 5 leaves
            // exactly one organization with id 5, and null leaves an empty list.
            var organizations = new List<OrganizationDto>();
            if (value != null)
                organizations.Add(new OrganizationDto() { OrganizationId = value.Value });
            CurrentlyEditedUser.Organizations = organizations;
            OnPropertyChanged(nameof(CurrentlyEditedUserOrganization));
        }
    }

    public TelerikGrid<UserInfoDto> TelerikGrid { get; set; }
    public TelerikWindow TelerikWindow { get; set; }

    public void ModalShow()
    {
        ShowModal = true;
    }
    
    public void ModalCancel()
    {
        ShowModal = false;
    }

    /// <summary>
    /// Roles build on one another, so each role gets its own name plus the names of every role
    /// listed before it. A Teacher gets Student, Author and Teacher; a value not listed gets null.
    /// </summary>
    public string[] GetViewRole(UserRole userRole)
    {
        return userRole switch
        {
            UserRole.Student => ["Student"],
            UserRole.Author => ["Student", "Author"],
            UserRole.Teacher => ["Student", "Author", "Teacher"],
            UserRole.Supervisor => ["Student", "Author", "Teacher", "Supervisor"],
            UserRole.Sysadmin => ["Student", "Author", "Teacher", "Supervisor", "Sysadmin"],
            _ => null
        };
    }
    
    public void OnStateInitHandler(GridStateEventArgs<UserInfoDto> args)
    {
        // Sorts the grid newest-first by creation date the first time it loads; the member name
        // must match the property on UserInfoDto.
        args.GridState = new Telerik.Blazor.Components.GridState<UserInfoDto>
        {
            SortDescriptors = new List<Telerik.DataSource.SortDescriptor>()
            {
                new ()
                {
                    Member = "AccessDateCreated",
                    SortDirection = Telerik.DataSource.ListSortDirection.Descending
                }
            }
        };
    }

    /// <summary>
    /// Only records which row to delete and opens the confirmation; the server call waits for
    /// ConfirmDelete.
    /// </summary>
    public async Task DeleteHandler(Telerik.Blazor.Components.GridCommandEventArgs args)
    {
        UserToDelete = (UserInfoDto) args.Item;
        deleteModalShow = true;
    }
    
    public async Task UpdateHandler(Telerik.Blazor.Components.GridCommandEventArgs args)
    {
        UserInfoDto user = (UserInfoDto)args.Item;
        
        if (user.UserID == userId)
        {
            ShowNotificationToast(_localizer["Error: Cannot modify yourself"], "error");
            return;
        }
        
        // The rights check compares against the row passed in. When IsNew is true, the check is
        // skipped entirely.
        if (CheckIfAllowed(user, args.IsNew))
        {
            await _userApi.UpdateLMSUserAccess(user);
            
            // Replaces the edited row in place so the grid shows the change at once, even before
            // the reload below. A row that is not found is left alone.
            int idx =  UserDtos.ToList().FindIndex(i => i.UserID == user.UserID);
            if (idx != -1)
            {
                UserDtos[idx] = user;
            }
            
            // The organization is fetched again for the signed-in user, not for the edited row,
            // and is also written into ExtraParameters. The create form therefore falls back to
            // the editor's own organization after every update.
            var organizationId = await _userApi.GetOrganizationIdForUser(userId);
            this.ExtraParameters.OrganizationId = organizationId;
            await UpdateUsersList(organizationId);
            ShowNotificationToast(_localizer["User successfully updated"], "success");
        }
        else
        {
            ShowNotificationToast(_localizer["Cannot modify user with higher access"], "error");
        }
    }

    public OrganizationDto GetOrganization(UserInfoDto user)
    {
        return user.Organizations?.FirstOrDefault();
        
    }

    /// <summary>
    /// Sysadmins see all users; Supervisors see only their organization's users.
    /// </summary>
    private async Task UpdateUsersList(int organizationId)
    {
        // Any role other than Sysadmin or Supervisor leaves UserDtos as it was.
        if (userRole  == UserRole.Sysadmin)
            UserDtos = await _userApi.GetAllUsers();
        else if (userRole == UserRole.Supervisor)
            UserDtos = await _userApi.GetAllUsersForOrganization(organizationId);
    }
    
    // Prevents editing users if their role is higher than the user doing the edit
    private bool CheckIfAllowed(UserInfoDto user, bool isAddUser = false)
    {
        // New rows pass without a role check because HandleValidSubmit has already checked the
        // role before the account was created.
        if (isAddUser)
            return true;
        
        // Compares by the enum's underlying values, so equal roles are allowed and only a strictly
        // higher target role is refused.
        if (userRole < user.UserRole)
            return false;
        
        return true;
    }

    public async Task HandleValidSubmit()
    {
        // Runs the same role rule as CheckIfAllowed before anything is sent, so a user cannot
        // create an account with a higher role than their own.
        if (userRole < _registerParameters.UserRole)
        {
            ShowNotificationToast(_localizer["Cannot create an user with higher access"], "error");
            return;
        }
        
        // Looks for duplicate emails only in the currently loaded UserDtos, which for a Supervisor
        // holds just one organization's users.
        if (UserDtos.FirstOrDefault(u => u.UserName == _registerParameters.Email) != null)
        {
            ShowNotificationToast(_localizer["User with this email already exists"], "error");
            return;
        }
        
        try
        {
            var user = await _userApi.AddUser(_registerParameters);
            
            // An OrganizationId of 0 means no organization was chosen, so no membership is created
            // for the new user.
            if (_extraParameters.OrganizationId != 0)
            {
                var currentUserId = (await _userApi.GetCurrentUser())!.UserID;
                await _organizationApi.AddOrganizationUser(_extraParameters.OrganizationId, user.UserID,
                    new OrganizationUserInputModel()
                    {
                        UserId = user.UserID,
                        OrganizationId = _extraParameters.OrganizationId,
                        CreatorId = currentUserId
                    });
            }

            // The form state is reset here, before the user is added to the list. The chosen
            // organization is read first, so UpdateExtraParameters below sends it, not the fresh 0.
            var organizationId = _extraParameters.OrganizationId;
            _registerParameters = new RegisterParameters();
            _extraParameters = new ExtraParameters();
            

            // This is not a good way of doing this.
            UserDtos.Add(user);
            // Goes through UpdateHandler with IsNew set to true, so the new row's access is saved,
            // the rights check is skipped and the list is reloaded.
            await UpdateExtraParameters(user.UserID, organizationId);
            
            ShowNotificationToast(_localizer["User has been created"], "success");
        }
        catch (Exception e)
        {
            SLog.Error($"Could not add user with username: {_registerParameters.Email} ", e.Message);
            ShowNotificationToast(_localizer["Could not create a new user"], "error");
        }
    }
    
    public async Task UpdateExtraParameters(int userId, int organizationId)
    {
        // First throws if the id is missing; here the row was added to UserDtos just before this
        // call, so it is there.
        UserInfoDto userInfo = UserDtos.First(u => u.UserID == userId);
        userInfo.Organizations = new List<OrganizationDto>()
        {
            new OrganizationDto()
            {
                OrganizationId = organizationId,
            }
        };
        // Because of this call, UpdateHandler also resets ExtraParameters.OrganizationId to the
        // editor's own organization after a user is created.
        await UpdateHandler(new GridCommandEventArgs { Item = userInfo, IsNew = true});
    }

    public void ShowNotificationToast(string text, string themeColor)
    {
        // CreateUserRef is set by the page's component reference, so this only works once that
        // notification component has rendered.
        CreateUserRef.Show(new NotificationModel()
        {
            // The content to be shown
            Text = text,
            ThemeColor = themeColor
        });
    }
    
    public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
    {
        // Assigns the backing fields directly, so no change notification is raised while the view
        // model is being set up.
        _showModal = false;
        _registerParameters = new RegisterParameters();
        _extraParameters = new ExtraParameters();
        // int.Parse throws if the id claim is missing, so the page cannot initialize without it.
        userId = int.Parse((await authenticationState).User.Claims
            .FirstOrDefault(m => m.Type == "extension_MarvinUserId")?.Value);
        UserRole parsedRole;
        // The role is parsed ignoring case. If the claim is missing or does not match, the
        // TryParse result is ignored and parsedRole stays at the enum's default value.
        Enum.TryParse((await authenticationState).User.Claims
            .FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value, true, out parsedRole);
        userRole = parsedRole;
        var organizations = await _organizationApi.GetAllOrganizations();
        Organizations = organizations.ToList();

        
        var organizationId = await _userApi.GetOrganizationIdForUser(userId);
        // Organization id 0 stands for no organization, so no name is fetched and OrganizationName
        // stays null.
        if (organizationId != 0)
        {
            OrganizationName = (await _organizationApi.GetOrganization(organizationId)).LongName;
        }
        
        // The editor's organization becomes the default for both the create form and the import
        // dialog.
        this.ExtraParameters.OrganizationId = organizationId;
        ImportOrganizationId = organizationId;
        ImportUserDtos = [];
        await UpdateUsersList(organizationId);
    }

    public void CloseDeleteModal()
    {
        deleteModalShow = false;
    }
    
    public async Task ConfirmDelete()
    {
        // Only the exact string "Success" counts as a successful delete; any other reply is
        // reported as blocked by dependent data.
        if (await _userApi.DeleteUser(UserToDelete.UserID) == "Success")
            ShowNotificationToast(_localizer["The user has been deleted."], "success");
        else ShowNotificationToast(_localizer["Cannot delete user because of dependent data."], "error");
        var organizationId = await _userApi.GetOrganizationIdForUser(userId);
        await UpdateUsersList(organizationId);
        deleteModalShow = false;
    }

    public async Task LoadFile(InputFileChangeEventArgs eventArgs)
    {
        file = eventArgs.File;
        // Uploads over 512000 bytes are rejected by OpenReadStream; the stream and reader are
        // disposed when the method ends.
        using var fileStream = file.OpenReadStream(maxAllowedSize: 512000);
        using var reader = new StreamReader(fileStream);
        string line;

        // Each non-empty line is taken as one email address and becomes one pending row.
        while ((line = await reader.ReadLineAsync()) != null)
        {
            if (line == "")
                continue;

            // UserID is set to the list's current count, so it works only as a local key for
            // EditUser and is never sent. DisplayName is the text before the first '@', or the
            // whole line if there is no '@'. The organization is fetched again for each line.
            UserInfoDto userInfo = new UserInfoDto()
            {
                UserID = ImportUserDtos.Count,
                UserRole = ImportUserRole,
                UserName = line,
                DisplayName = line.Split('@')[0],
                Organizations = new List<OrganizationDto>() { await _organizationApi.GetOrganization(ImportOrganizationId) },
                AccessOpen = false
            };

            ImportUserDtos.Add(userInfo);
            // Writes the grid's own state back to it so the import grid redraws after each added
            // row.
            await TelerikGrid.SetStateAsync(TelerikGrid.GetState());
        }
        
        TelerikWindow.Refresh();
    }
    
    public void CloseImportModal()
    {
        ImportUserDtos = [];
        ShowImportModal = false;
    }
    
    /// <summary>
    /// Creates the users one at a time, in list order. If a call fails partway through, the users
    /// before it stay created. The pending list is not cleared here; CloseImportModal clears it.
    /// </summary>
    public async Task Import()
    {
        foreach (UserInfoDto dto in ImportUserDtos)
        {
            RegisterParameters registerParameters = new RegisterParameters()
            {
                UserRole = dto.UserRole,
                Email = dto.UserName,
                DisplayName = dto.DisplayName,
                AccessOpen = dto.AccessOpen
            };
            
            
            var userInfo = await _userApi.AddUser(registerParameters);
            // Changes only the returned object in memory; the server link is made by
            // AddOrganizationUser below.
            userInfo.Organizations.Add(await _organizationApi.GetOrganization(ImportOrganizationId));

            OrganizationUserInputModel organizationUserInputModel = new OrganizationUserInputModel();

            // The creator id comes from the cached user info, whereas HandleValidSubmit asks the
            // API for the current user.
            organizationUserInputModel.CreatorId = (await _userInfoCache.GetUserInfo())!.UserID;
            organizationUserInputModel.UserId = userInfo.UserID;
            organizationUserInputModel.OrganizationId = ImportOrganizationId;
            await _organizationApi.AddOrganizationUser(ImportOrganizationId, userInfo.UserID,
                organizationUserInputModel);
        }

        ShowNotificationToast(_localizer["Users have been added."], "success");
        
        var organizationId = await _userApi.GetOrganizationIdForUser(userId);
        await UpdateUsersList(organizationId);
    }

    public async Task DeleteUser(Telerik.Blazor.Components.GridCommandEventArgs args)
    {
        UserInfoDto user = (UserInfoDto)args.Item;
        // Removes the row from the pending import only; nothing is sent to the server. List.Remove
        // matches rows using the type's equality.
        ImportUserDtos.Remove(user);
    }
    
    public async Task EditUser(Telerik.Blazor.Components.GridCommandEventArgs args)
    {
        UserInfoDto user = (UserInfoDto)args.Item;
        // Finds the row by the temporary UserID assigned in LoadFile and replaces it with the
        // edited copy from the grid.
        int idx =  ImportUserDtos.FindIndex(i => i.UserID == user.UserID);
        ImportUserDtos[idx] = user;
    }
}

/// <summary>
/// Holds the organization chosen in the create-user form; 0 means none was chosen.
/// </summary>
public class ExtraParameters
{
    public int OrganizationId { get; set; }
}
