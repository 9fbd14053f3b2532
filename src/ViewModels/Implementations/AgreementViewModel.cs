/*
 * Backs the agreements page: grid command events for agreements and their per-language texts are
 * turned into input models, sent through the agreement API, and followed by a reload of the list
 * through updateAgreements. InitializeViewModel has to run first, because it reads the user's
 * email and role from the authentication claims, and that role decides whether updateAgreements
 * loads every agreement or only those of the user's organization. Deleting takes two steps:
 * DeleteAgreement only raises one of two modal flags, and ConfirmDelete makes the API call. Every
 * message goes through NotificationComponent, which the page must assign before any result or
 * error is shown.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Interfaces;
using Marvin.Models.InputModels;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Pages.InnerPage;
using Telerik.Blazor.Components;
using Telerik.Blazor;

namespace BelraNo.Client.ViewModels.Implementations;
using Microsoft.AspNetCore.Components.Authorization;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Serilog;

public class AgreementViewModel : ObservableObject, IAgreementViewModel
{
    private static readonly ILogger SLog = Log.ForContext<AgreementViewModel>();
    private IAgreementApi _agreementsApi;
    private IUserApi _userApi;
    private NavigationManager _navigationManager;
    private UserInfoCache _userInfoCache;
    private readonly IStringLocalizer<Agreements> _localizer;
    private List<AgreementDto> _agreements = new();
    private string userEmail;
    /// <summary>
    /// Set only by InitializeViewModel. updateAgreements loads nothing for any role other than
    /// SystemAdmin and OrganizationAdmin.
    /// </summary>
    private UserRole userRole;
    /// <summary>
    /// Starts true, so the page shows as busy until InitializeViewModel has loaded the list.
    /// </summary>
    private bool _isBusy = true;
    private bool _isActionAgreement;
    private bool _isCreatingAgreementText;
    private string _selectedLanguage;


    public AgreementViewModel(IAgreementApi agreementsApi, IUserApi userApi,
        NavigationManager navigationManager, UserInfoCache userInfoCache, IStringLocalizer<Agreements> localizer)
    {
        _agreementsApi = agreementsApi;
        _userApi = userApi;
        _navigationManager = navigationManager;
        _userInfoCache = userInfoCache;
        _localizer = localizer;
    }

    public List<AgreementDto> Agreements
    {
        get => _agreements;
        set => SetProperty(ref _agreements, value);
    }

    /// <summary>
    /// Assigned by the page. All success and error toasts in this class call Show on it.
    /// </summary>
    public TelerikNotification NotificationComponent { get; set; }

    public bool isBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public bool isActionAgreement
    {
        get => _isActionAgreement;
        set => SetProperty(ref _isActionAgreement, value);
    }

    public bool isCreatingAgreementText
    {
        get => _isCreatingAgreementText;
        set => SetProperty(ref _isCreatingAgreementText, value);
    }

    public string selectedLanguage
    {
        get => _selectedLanguage;
        set => SetProperty(ref _selectedLanguage, value);
    }

    public bool cannotDeletedModalShow { get; set; }
    public bool deleteModalShow { get; set; }
    /// <summary>
    /// Holds the row picked in DeleteAgreement until ConfirmDelete reads its id.
    /// </summary>
    AgreementDto AgreementToDelete { get; set; }


    public async Task CreateAgreement(GridCommandEventArgs eventArgs)
    {
        var UserInfo = await _userInfoCache.GetUserInfo();
        // The new agreement is created under the current user's organization, so both the
        // organization id and the user id are passed to the API.
        var organizationId = await _userApi.GetOrganizationIdForUser(UserInfo.UserID);
        var newAgreement = eventArgs.Item as AgreementDto;
        var newAgreementInput = GetInputModel(newAgreement);
        await _agreementsApi.CreateAgreement(newAgreementInput, organizationId, UserInfo.UserID);
        isActionAgreement = false;
        await updateAgreements();
    }

    public async Task UpdateAgreement(GridCommandEventArgs eventArgs)
    {
        var newAgreement = eventArgs.Item as AgreementDto;
        var newAgreementInput = GetInputModel(newAgreement);
        await _agreementsApi.UpdateAgreement(newAgreement.AgreementId, newAgreementInput);
        isActionAgreement = false;
        await updateAgreements();
    }

    public async Task DeleteAgreement(GridCommandEventArgs eventArgs)
    {
        // Only chooses which modal to show. No API call happens until ConfirmDelete.
        AgreementToDelete = eventArgs.Item as AgreementDto;
        // An active agreement is never deleted; the user gets the cannot-delete modal instead.
        if (AgreementToDelete.Active)
        {
            cannotDeletedModalShow = true;
        }
        else
        {
            deleteModalShow = true;
        }
    }

    public async Task CreateAgreementText(int agreementId, GridCommandEventArgs eventArgs)
    {
        var newAgreementText = eventArgs.Item as AgreementTextDto;
        var newAgreementTextInput = GetTextInputModel(newAgreementText);
        // The language comes from the page's selected language and replaces whatever language the
        // grid row carried.
        newAgreementTextInput.Language = _selectedLanguage;
        // Rejects a second text in the same language. For example, if the agreement already has
        // "en" and "de" texts and "de" is selected, an error toast is shown and nothing is saved.
        // First throws if agreementId is not in the loaded list.
        if (Agreements.First(agreement => agreement.AgreementId == agreementId).Agreement_Texts.Select(l => l.Language)
            .Contains(newAgreementTextInput.Language))
        {
            NotificationComponent.Show(new NotificationModel
            {
                Text = "Text with this language already exist!",
                ThemeColor = "error"
            });
            return;
        }

        // Checked after the language, so a duplicate language is reported even when the text is
        // empty.
        if (String.IsNullOrEmpty(newAgreementTextInput.Agreement_Text))
        {
            NotificationComponent.Show(new NotificationModel
            {
                Text = "Text can not be null",
                ThemeColor = "error"
            });
            return;
        }

        await _agreementsApi.CreateAgreementText(agreementId, newAgreementTextInput);
        isCreatingAgreementText = false;
        await updateAgreements();
    }

    public async Task UpdateAgreementText(int agreementId, GridCommandEventArgs eventArgs)
    {
        var newAgreementText = eventArgs.Item as AgreementTextDto;
        var newAgreementTextInput = GetTextInputModel(newAgreementText);
        await _agreementsApi.UpdateAgreementText(agreementId, newAgreementText.AgreementTextId,
            newAgreementTextInput);
        isActionAgreement = false;
        await updateAgreements();
    }

    public async Task DeleteAgreementText(int agreementId, GridCommandEventArgs eventArgs)
    {
        var deleteAgreementText = eventArgs.Item as AgreementTextDto;
        await _agreementsApi.DeleteAgreementText(agreementId, deleteAgreementText.AgreementTextId);
        await updateAgreements();
    }

    public async Task ActivateAgreement(AgreementDto activateAgreement)
    {
        // Choosing an agreement that is already active changes nothing.
        if (activateAgreement.Active) return;
        var currentActiveAgreement = getActiveAgreementOfType(activateAgreement.Type);
        // Activation only swaps with the agreement of the same type that is currently active. If
        // no agreement of that type is active, nothing is changed and only a log line is written.
        if (currentActiveAgreement is null)
        {
            SLog.Information("Agreements.razor no active agreement");
            return;
        }

        // The flags are changed on the loaded objects before saving. For example, with version 1
        // of a type active and version 2 chosen, version 1 becomes inactive and version 2 active,
        // and both are sent as two UpdateAgreement calls in that order.
        currentActiveAgreement.Active = false;
        activateAgreement.Active = true;
        var agreementsToChange = new List<AgreementDto>
        {
            currentActiveAgreement,
            activateAgreement
        };
        foreach (var agreement in agreementsToChange)
        {
            var model = GetInputModel(agreement);
            await _agreementsApi.UpdateAgreement(agreement.AgreementId, model);
        }

        await updateAgreements();
    }

    /// <summary>
    /// Only Version, Type and Active are copied; the agreement's texts are not part of this model.
    /// </summary>
    private AgreementInputModel GetInputModel(AgreementDto agreementDto) => new()
    {
        Version = agreementDto.Version,
        Type = agreementDto.Type,
        Active = agreementDto.Active
    };

    private AgreementTextInputModel GetTextInputModel(AgreementTextDto agreementTextDto) => new()
    {
        Agreement_Text = agreementTextDto.Agreement_Text,
        Language = agreementTextDto.Language,
        Author = agreementTextDto.Author
    };

    /// <summary>
    /// Reloads the list by the role read in InitializeViewModel, assigning the backing field
    /// directly rather than through the Agreements setter. For any other role the current list is
    /// left as it is.
    /// </summary>
    public async Task updateAgreements()
    {
        if (userRole == UserRole.SystemAdmin)
        {
            var agreementsList = await _agreementsApi.getAllAgreements();
            _agreements = new List<AgreementDto>(agreementsList);
        }
        else if (userRole == UserRole.OrganizationAdmin)
        {
            var UserInfo = await _userInfoCache.GetUserInfo();
            var OrganizationId = await _userApi.GetOrganizationIdForUser(UserInfo.UserID);
            var agreementsList = await _agreementsApi.getAllAgreementsForOrganization(OrganizationId);
            _agreements = new List<AgreementDto>(agreementsList);
        }
    }

    /// <summary>
    /// Returns the first active match in list order, or null when none is found.
    /// </summary>
    private AgreementDto getActiveAgreementOfType(string type)
    {
        foreach (var agreement in Agreements)
        {
            if (agreement.Active && agreement.Type == type)
                return agreement;
        }

        return null;
    }

    public async Task UpdateAgreementTextField(int agreementId, AgreementTextDto agreementTextDto, string text)
    {
        // The text is written into the passed object first, so the grid row already shows the new
        // value before the API call returns.
        agreementTextDto.Agreement_Text = text;
        var agreementTextDtoInput = GetTextInputModel(agreementTextDto);
        await _agreementsApi.UpdateAgreementText(agreementId, agreementTextDto.AgreementTextId,
            agreementTextDtoInput);
        isActionAgreement = false;
        await updateAgreements();
    }

    public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
    {
        isBusy = true;
        _isActionAgreement = false;
        _isCreatingAgreementText = false;
        var authState = await authenticationState;
        // First throws if the user has no "emails" claim.
        userEmail = authState.User.Claims.First(m => m.Type == "emails").Value;
        var roleValue = (await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")
            ?.Value;
        // Parsing ignores case. If the claim is missing or does not match a UserRole name,
        // userRole is left at the enum's default value.
        Enum.TryParse(roleValue, true, out userRole);
        // Relies on the declaration order of UserRole. After the redirect the method still goes on
        // to load agreements.
        if (userRole < UserRole.OrganizationAdmin)
        {
            SLog.Information("Agreements.razor OnInitializedAsync, not SysAdmin");
            _navigationManager.NavigateTo("/user", false, false);
        }

        await updateAgreements();

        isBusy = false;
    }
    public void CloseDeleteModal()
    {
        deleteModalShow = false;
    }

    public async Task ConfirmDelete()
    {
        deleteModalShow = false;
        // Only the exact reply "Success" counts as deleted; any other reply shows the
        // dependent-data message.
        if (await _agreementsApi.DeleteAgreement(AgreementToDelete.AgreementId) == "Success")
        {
            ShowNotificationToast(_localizer["The agreement has been deleted."], "success");
        }
        else
        {
            ShowNotificationToast(_localizer["Cannot delete agreement because of dependent data."], "error");
        }

        // The list is reloaded whatever the result was.
        await updateAgreements();
    }

    public void CloseModal()
    {
        cannotDeletedModalShow = false;
    }

    public void ShowNotificationToast(string text, string themeColor)
    {
        NotificationComponent.Show(new NotificationModel
        {
            Text = text,
            ThemeColor = themeColor
        });
    }
}
