/*
 * Supervisor-only page that loads the signed-in user's organization into the group-management view
 * model and builds one text box per organization group. Startup reads the cached user ID, asks the
 * user API for that user's organization ID, and passes it as a string with the authentication
 * state to the view model.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.ViewModels.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize(Policy = "Supervisor")]
[Layout(typeof(BigPageLayout))]
[Route("/newGroups/manage")]
public partial class Group
{
    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationState { get; set; }

    [Inject]
    private IUserApi UserApi { get; set; }

    [Inject]
    private UserInfoCache userInfoCache { get; set; }

    [Inject]
    private IManageGroupUsersViewModel ManageOrgUsersVM { get; set; }

    [Inject]
    private IStringLocalizer<ManageGroupUsers> Localizer { get; set; }

    private List<TelerikTextBox> TelerikTextBoxs { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        // Loading is flagged before the first await, so the view model reports loading while the
        // page renders during the lookups below.
        ManageOrgUsersVM.IsLoading = true;
        TelerikTextBoxs = new List<TelerikTextBox>();

        int id = (await userInfoCache.GetUserInfo()).UserID;

        await ManageOrgUsersVM.InitializeViewModel((await UserApi.GetOrganizationIdForUser(id)).ToString(), AuthenticationState);

        // Runs only after initialization completes, so the count reflects the loaded groups: three
        // groups give three boxes, and zero groups leave the list empty.
        for (int i = 0; i < ManageOrgUsersVM.OrganizationGroup.Count; i++)
        {
            TelerikTextBoxs.Add(new TelerikTextBox());
        }
    }
}
