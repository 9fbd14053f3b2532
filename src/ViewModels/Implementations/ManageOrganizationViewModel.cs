/*
 * Backs the organization grid: it fetches every organization from the API, trims the list by role
 * and exposes the result through the observable Organizations property. Create, edit and confirmed
 * delete each call the API, report the outcome in a toast and then fetch the list again. Deleting
 * is split in two: DeleteOrg stages the row and opens the confirmation window, and ConfirmDelete
 * sends the request. A logo upload pairs ImageModalShow, which remembers the row, with Upload.
 * InitializeViewModel must run first because it sets the role and organization name that the
 * filter and the delete check read.
 */
using APIServices.Interfaces;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;
using Serilog;

namespace BelraNo.Client.ViewModels.Implementations;

/// <summary>
/// View model for the organization grid. A SuperAdmin sees and may delete every organization;
/// any other role sees its own organization (matched by name) and the organizations below it.
/// </summary>
public class ManageOrganizationViewModel : ObservableObject, IManageOrganizationViewModel
{
    private static readonly ILogger SLog = Log.ForContext<ManageOrganizationViewModel>();
    private readonly IOrganizationApi _organizationApi;
    private readonly IBlobStorageApi _blobStorageApi;
    private readonly IMapper _mapper;
    private readonly NavigationManager _navigationManager;
    private readonly IStringLocalizer<ManageOrganizations> _localizer;
    private UserRole _userRole;
    private string _organizationName;
    /// <summary>
    /// The row chosen in ImageModalShow. It stays null until then, and Upload then fails inside its
    /// try and ends in the error toast.
    /// </summary>
    private OrganizationDto _orgToEdit;
    private bool _isLoading;
    private List<OrganizationDto> _organizations = new();

    public ManageOrganizationViewModel(IOrganizationApi organizationApi, IBlobStorageApi blobStorageApi, IMapper mapper,
        NavigationManager navigationManager, IStringLocalizer<ManageOrganizations> localizer)
    {
        _organizationApi = organizationApi;
        _blobStorageApi = blobStorageApi;
        _mapper = mapper;
        _navigationManager = navigationManager;
        _localizer = localizer;
    }

    /// <summary>
    /// These two flags are plain auto-properties that do not use SetProperty, so changing them
    /// raises no PropertyChanged.
    /// </summary>
    public bool CropImageModalShow { get; set; }
    public bool deleteModalShow { get; set; }
    public string Error { get; set; }
    public OrganizationDto OrgToDelete { get; set; } = new();
    /// <summary>
    /// Assigned by the page. ShowNotificationToast uses it without a null check, so it must be set
    /// before any command reports a result.
    /// </summary>
    public TelerikNotification NotificationToast { get; set; }

    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    public List<OrganizationDto> Organizations
    {
        get => _organizations;
        set => SetProperty(ref _organizations, value);
    }

    public async Task InitializeViewModel(UserRole userRole, string organizationName)
    {
        IsLoading = true;
        _userRole = userRole;
        _organizationName = organizationName;
        await UpdateOrganizations();
        IsLoading = false;
    }

    private async Task UpdateOrganizations()
    {
        var all = await _organizationApi.GetAllOrganizations();
        if (_userRole == UserRole.SuperAdmin)
        {
            Organizations = all;
            return;
        }

        // The user's organization, then every organization whose parent is already in the list.
        var visible = all.Where(o => o.Name == _organizationName || o.LongName == _organizationName).ToList();
        // visible grows while the loop runs and Count is read on each pass, so the tree is walked
        // level by level. With A the user's organization, B under A and C under B: i=0 adds B, i=1
        // adds C, i=2 adds nothing and the loop stops at 3.
        for (int i = 0; i < visible.Count; i++)
            visible.AddRange(all.Where(o => o.OrganizationParentId == visible[i].OrganizationId && !visible.Contains(o)));
        Organizations = visible;
    }

    public async Task CreateOrg(GridCommandEventArgs args)
    {
        // The cast is outside the try, so an item of another type throws to the caller instead of
        // showing a toast.
        var org = (OrganizationDto)args.Item;
        try
        {
            var created = await _organizationApi.AddOrganization(_mapper.Map<OrganizationInputModel>(org));
            if (created == null)
                ShowNotificationToast(_localizer["Unable to create organization"], "error");
            else
                ShowNotificationToast(_localizer["Organization successfully created"], "success");
            // The list is reloaded whether or not the call succeeded, so the grid shows the
            // server's list rather than the row as typed.
            await UpdateOrganizations();
        }
        catch (AccessTokenNotAvailableException ex)
        {
            ex.Redirect();
        }
        catch (Exception e)
        {
            Error = e.Message;
            SLog.Error($"Could not create organization {org.Name}", e.Message);
            ShowNotificationToast(_localizer["Unable to create organization"], "error");
        }
    }

    public async Task UpdateOrg(GridCommandEventArgs args)
    {
        var org = (OrganizationDto)args.Item;
        try
        {
            var edited = await _organizationApi.EditOrganization(org.OrganizationId, _mapper.Map<OrganizationInputModel>(org));
            if (edited == null)
                ShowNotificationToast(_localizer["Unable to edit organization"], "error");
            else
                ShowNotificationToast(_localizer["Organization successfully edited"], "success");
            await UpdateOrganizations();
        }
        catch (AccessTokenNotAvailableException ex)
        {
            ex.Redirect();
        }
        catch (Exception e)
        {
            Error = e.Message;
            SLog.Error($"Could not edit organization {org.OrganizationId}", e.Message);
            ShowNotificationToast(_localizer["Unable to edit organization"], "error");
        }
    }

    /// <summary>
    /// Only opens the confirmation window; the grid wires this for every role, so the role is
    /// checked here.
    /// </summary>
    public async Task DeleteOrg(GridCommandEventArgs args)
    {
        if (_userRole != UserRole.SuperAdmin)
        {
            ShowNotificationToast(_localizer["Cannot delete organization"], "error");
            return;
        }
        // The row stays staged until ConfirmDelete reads it. ConfirmDelete does not check the role
        // again.
        OrgToDelete = (OrganizationDto)args.Item;
        deleteModalShow = true;
    }

    public async Task ConfirmDelete()
    {
        // The flag is cleared before the call, so the window closes even if the call throws, which
        // this method does not catch.
        deleteModalShow = false;
        // A false result is reported as dependent data blocking the delete. The list is reloaded
        // either way.
        if (await _organizationApi.DeleteOrganization(OrgToDelete.OrganizationId))
            ShowNotificationToast(_localizer["The organization has been deleted."], "success");
        else
            ShowNotificationToast(_localizer["Cannot delete organization because of dependent data."], "error");
        await UpdateOrganizations();
    }

    public void CloseDeleteModal()
    {
        deleteModalShow = false;
    }

    public void goToOrg(GridCommandEventArgs args)
    {
        var org = (OrganizationDto)args.Item;
        _navigationManager.NavigateTo($"/{org.OrganizationId}/groups/manage");
    }

    /// <summary>
    /// Remembers the row being edited; Upload writes the new logo URL onto it, so the grid's
    /// Save sends it with the other fields.
    /// </summary>
    public void ImageModalShow(OrganizationDto organizationDto)
    {
        _orgToEdit = organizationDto;
        CropImageModalShow = true;
    }

    /// <summary>
    /// async void because the page binds it as an Action; every failure ends in a toast.
    /// </summary>
    public async void Upload(string imageBase64)
    {
        CropImageModalShow = false;
        try
        {
            var img = new ImageInputModel
            {
                Image = Convert.FromBase64String(imageBase64.Replace("data:image/png;base64,", "")),
                Name = Guid.NewGuid().ToString() + ".png"
            };
            // A false result skips the URL update and falls through to the error toast at the end.
            if (await _blobStorageApi.UploadOrganizationImage(_orgToEdit.OrganizationId, img))
            {
                // As for the other images, the URL is built from the id and the file name.
                _orgToEdit.LogoURL = "https://organizationstorage.example/organizationblobs/"
                    + $"o-{_orgToEdit.OrganizationId}/{img.Name}";
                ShowNotificationToast(_localizer["Uploaded image successfully"], "success");
                return;
            }
        }
        catch (AccessTokenNotAvailableException ex)
        {
            ex.Redirect();
            // Returns so that the error toast below is not shown after a redirect.
            return;
        }
        catch (Exception e)
        {
            SLog.Error("Could not upload organization image", e.Message);
        }
        ShowNotificationToast(_localizer["Could not upload the image"], "error");
    }

    public void ShowNotificationToast(string text, string themeColor)
    {
        NotificationToast.Show(new NotificationModel
        {
            Text = text,
            ThemeColor = themeColor
        });
    }
}
