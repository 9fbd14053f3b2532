/*
 * Supervisor-only page for managing organization groups, where the page holds little logic and
 * delegates data work to an injected view model. On initialization it passes the cascaded
 * authentication state to that view model. When an organization is chosen, it asks the view model
 * to load that organization's group types and then re-renders.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize(Policy = "Supervisor")]
[Layout(typeof(BigPageLayout))]
[Route("/myorggroups/manage")]
public partial class MyOrgGroups
{
	#region Dependency Injection

	[Inject]
	private IManageGroupViewModel ManageGroupVM { get; set; } = default!;

	[Inject]
	private IStringLocalizer<MyOrgGroups> Localizer { get; set; } = default!;

	#endregion Dependency Injection


	#region Parameters

	[CascadingParameter]
	public Task<AuthenticationState> AuthenticationState { get; set; } = default!;

	#endregion Parameters


	#region Lifecycle Events

	protected override async Task OnInitializedAsync()
	{
		try
		{
			// The unawaited authentication task is passed so the view model can read the user
			// itself.
			await ManageGroupVM.InitializeViewModel(AuthenticationState!);
		}
		catch (AccessTokenNotAvailableException ex)
		{
			// Redirect sends the browser off to obtain a token, leaving the view model
			// uninitialized.
			ex.Redirect();
		}
	}

	#endregion Lifecycle Events


	#region Methods

	private async Task getOrgGroupType(OrganizationDto org)
	{
		await ManageGroupVM.GetOrgGroupTypes(org);
		// Re-renders so the group types loaded into the view model appear.
		StateHasChanged();
	}

	#endregion Methods
}
