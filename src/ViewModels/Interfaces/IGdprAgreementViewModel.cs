/*
 * Describes a consent view model for two agreements, GDPR and webcam. Each agreement has a text, a
 * consent checkbox value, an unconsent checkbox value and a consented flag. Checkbox changes go
 * through the click and flip methods. acceptGDPR and unconsentToAgreements are the asynchronous
 * operations, and InitializeViewModel is the only member that receives the authentication state.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Serilog;
using BelraNo.Client.ViewModels.Implementations;
using System.Threading.Tasks;
using Marvin.Models.Constants;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IGdprAgreementViewModel
    {
        string ErrorMessage { get; set; }
        bool GDPRCheckBoxValue { get; set; }
        string GdprContent { get; set; }
        /// <summary>
        /// One flag covers both texts, GdprContent and WebcamContent, rather than one flag for
        /// each.
        /// </summary>
        bool HasFetchedGDPRContentAndWebcamContent { get; set; }
        bool HasAcceptedActiveAgreement { get; set; }
        bool WebCamCheckBoxValue { get; set; }
        bool GDPRUnconsentCheckBoxValue { get; set; }
        bool WebCamUnconsentCheckBoxValue { get; set; }
        string WebcamContent { get; set; }
        bool ConsentedToGDPR { get; set; }
        bool ConsentedToWebcam { get; set; }
        Task acceptGDPR();
        Task unconsentToAgreements();
        void gDPRCheckboxClick();
        Task InitializeViewModel(Task<AuthenticationState> authenticationState);
        void webCamCheckBoxClick();
        void flipGDPRUnconsent();
        void flipWebCamUnconsent();
    }
}
