using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Interfaces;

public interface IAgreementApi
{
    /// <summary>Active agreement of a type ("gdpr", "webcam") with its text in the language; null if none.</summary>
    Task<AgreementDto> ActiveAgreement(string type, string language);
    Task<bool> hasUserAcceptedActiveAgreement(int userId, string type);
    Task CreateUserAgreement(int userId, int agreementId, bool accepted);
    /// <summary>Type of the agreement users must accept; also its page route.</summary>
    Task<string> GetAgreementTypeAndUri();
    Task<IEnumerable<AgreementDto>> getAllAgreements();
    Task<IEnumerable<AgreementDto>> getAllAgreementsForOrganization(int organizationId);
    Task CreateAgreement(AgreementInputModel model, int organizationId, int creatorUserId);
    Task UpdateAgreement(int agreementId, AgreementInputModel model);
    /// <summary>"Success" when deleted, otherwise the server's refusal message.</summary>
    Task<string> DeleteAgreement(int agreementId);
    Task CreateAgreementText(int agreementId, AgreementTextInputModel model);
    Task UpdateAgreementText(int agreementId, int agreementTextId, AgreementTextInputModel model);
    Task DeleteAgreementText(int agreementId, int agreementTextId);
}
