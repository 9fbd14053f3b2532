/*
 * Wraps the agreement endpoints of a remote HTTP API behind IAgreementApi. Each method builds a
 * path relative to the injected HttpClient and sends one request. It then hands the response to a
 * shared helper (Json, JsonOrDefault, Check or Reply) that produces the return value. The class
 * keeps no state of its own, so calls need no particular order. The HttpClient must have a
 * BaseAddress, because HttpClient rejects relative request URIs without one.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace APIServices.Implementations;

public class AgreementApi(HttpClient http) : IAgreementApi
{
    public Task<AgreementDto> ActiveAgreement(string type, string language) =>
        http.GetAsync($"agreements/active/{type}?language={language}").JsonOrDefault<AgreementDto>();

    /// <summary>
    /// Read through JsonOrDefault, and default(bool) is false, so a default result reads the same
    /// as "not accepted".
    /// </summary>
    public Task<bool> hasUserAcceptedActiveAgreement(int userId, string type) =>
        http.GetAsync($"users/{userId}/agreements/{type}/accepted").JsonOrDefault<bool>();

    /// <summary>
    /// No body is sent and the choice travels in the query, where a bool prints as True or False.
    /// For example, userId 3, agreementId 8 and accepted true give
    /// users/3/agreements/8?accepted=True.
    /// </summary>
    public Task CreateUserAgreement(int userId, int agreementId, bool accepted) =>
        http.PostAsync($"users/{userId}/agreements/{agreementId}?accepted={accepted}", null).Check();

    public Task<string> GetAgreementTypeAndUri() =>
        http.GetAsync("agreements/required-type").Json<string>();

    public Task<IEnumerable<AgreementDto>> getAllAgreements() =>
        http.GetAsync("agreements").Json<IEnumerable<AgreementDto>>();

    public Task<IEnumerable<AgreementDto>> getAllAgreementsForOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/agreements").Json<IEnumerable<AgreementDto>>();

    public Task CreateAgreement(AgreementInputModel model, int organizationId, int creatorUserId) =>
        http.PostAsJsonAsync($"organizations/{organizationId}/agreements?creatorUserId={creatorUserId}", model).Check();

    public Task UpdateAgreement(int agreementId, AgreementInputModel model) =>
        http.PutAsJsonAsync($"agreements/{agreementId}", model).Check();

    /// <summary>
    /// Unlike the other writes here, this returns the string that Reply produces from the response
    /// instead of only checking it.
    /// </summary>
    public Task<string> DeleteAgreement(int agreementId) =>
        http.DeleteAsync($"agreements/{agreementId}").Reply();

    public Task CreateAgreementText(int agreementId, AgreementTextInputModel model) =>
        http.PostAsJsonAsync($"agreements/{agreementId}/texts", model).Check();

    public Task UpdateAgreementText(int agreementId, int agreementTextId, AgreementTextInputModel model) =>
        http.PutAsJsonAsync($"agreements/{agreementId}/texts/{agreementTextId}", model).Check();

    public Task DeleteAgreementText(int agreementId, int agreementTextId) =>
        http.DeleteAsync($"agreements/{agreementId}/texts/{agreementTextId}").Check();
}
