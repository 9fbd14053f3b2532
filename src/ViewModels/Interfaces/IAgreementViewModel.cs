/*
 * Defines the members that an agreement view binds to. Telerik grid command events drive creating,
 * updating and deleting agreements, and their texts are keyed by agreementId. Deletion is split
 * into a request, ConfirmDelete and CloseDeleteModal, with deleteModalShow and
 * cannotDeletedModalShow as the flags the view shows. InitializeViewModel receives the pending
 * authentication state task.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces;

public interface IAgreementViewModel
{
    bool deleteModalShow { get; set; }
    bool cannotDeletedModalShow { get; set; }

    List<AgreementDto> Agreements { get; set; }
    TelerikNotification NotificationComponent { get; set; }
    bool isActionAgreement { get; set; }
    bool isBusy { get; set; }
    bool isCreatingAgreementText { get; set; }
    string selectedLanguage { get; set; }
    Task ActivateAgreement(AgreementDto activateAgreement);
    Task CreateAgreement(GridCommandEventArgs eventArgs);
    Task CreateAgreementText(int agreementId, GridCommandEventArgs eventArgs);
    Task DeleteAgreement(GridCommandEventArgs eventArgs);
    Task DeleteAgreementText(int agreementId, GridCommandEventArgs eventArgs);
    Task InitializeViewModel(Task<AuthenticationState> authenticationState);
    Task UpdateAgreement(GridCommandEventArgs eventArgs);
    Task updateAgreements();
    Task UpdateAgreementText(int agreementId, GridCommandEventArgs eventArgs);
    /// <summary>
    /// Unlike the grid-event methods, this one receives the agreement text object and the new text
    /// directly.
    /// </summary>
    Task UpdateAgreementTextField(int agreementId, AgreementTextDto agreementTextDto, string text);
    Task ConfirmDelete();
    void CloseDeleteModal();
    void CloseModal();
}
