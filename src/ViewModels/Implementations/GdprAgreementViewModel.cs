/*
 * Runs a consent page for two agreements, the GDPR terms and a webcam agreement. It fetches their
 * active texts in the user's stored language, reports whether the user has accepted each, and
 * records acceptance or withdrawal through the agreement API. InitializeViewModel must run before
 * acceptGDPR or unconsentToAgreements, because it sets the user id and the two agreements whose
 * ids those calls send. The click methods toggle the checkbox properties, and the submit methods
 * read them. GDPR acceptance needs its box ticked unless GDPR is already accepted, while webcam
 * consent is optional. Submits end with a forced page reload.
 */
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using BelraNo.Client.ViewModels.Interfaces;
using System.Security.Claims;
using Blazored.LocalStorage;
using Marvin.Models.Dtos;
using BelraNo.Client.Pages.InnerPage;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class GdprAgreementViewModel : ObservableObject, IGdprAgreementViewModel
    {
        private readonly IAgreementApi _agreementApi;
        private readonly NavigationManager _navigationManager;
        private readonly ILocalStorageService _localStorage;
        private readonly IStringLocalizer<GDPRAgreement> _localizer;

        /// <summary>
        /// Null until the first successful fetch. After that, each consent or withdrawal record
        /// sends its AgreementId.
        /// </summary>
        private AgreementDto GDPR;
        private AgreementDto WEBCAM;
        /// <summary>
        /// Parsed from the user id claim in InitializeViewModel and sent with every agreement
        /// record.
        /// </summary>
        private int userId;

        /// <summary>
        /// Set from the API's acceptance check during initialization and cleared when GDPR consent
        /// is withdrawn.
        /// </summary>
        private bool _consentedToGDPR;
        public bool ConsentedToGDPR
        {
            get
            {
                return _consentedToGDPR;
            }
            set
            {
                SetProperty(ref _consentedToGDPR, value);
            }
        }
        private bool _consentedToWebcam;
        public bool ConsentedToWebcam
        {
            get
            {
                return _consentedToWebcam;
            }
            set
            {
                SetProperty(ref _consentedToWebcam, value);
            }
        }

        /// <summary>
        /// Tracks the GDPR acceptance checkbox, toggled by gDPRCheckboxClick and cleared after a
        /// withdrawal.
        /// </summary>
        private bool _gDPRCheckBoxValue;
        public bool GDPRCheckBoxValue
        {
            get
            {
                return _gDPRCheckBoxValue;
            }
            set
            {
                SetProperty(ref _gDPRCheckBoxValue, value);
            }
        }
        private bool _webCamCheckBoxValue;
        public bool WebCamCheckBoxValue
        {
            get
            {
                return _webCamCheckBoxValue;
            }
            set
            {
                SetProperty(ref _webCamCheckBoxValue, value);
            }
        }


        /// <summary>
        /// This box and the webcam box below select which agreements unconsentToAgreements
        /// withdraws.
        /// </summary>
        private bool _gDPRUnconsentCheckBoxValue;
        public bool GDPRUnconsentCheckBoxValue
        {
            get
            {
                return _gDPRUnconsentCheckBoxValue;
            }
            set
            {
                SetProperty(ref _gDPRUnconsentCheckBoxValue, value);
            }
        }
        private bool _webCamUnconsentCheckBoxValue;
        public bool WebCamUnconsentCheckBoxValue
        {
            get
            {
                return _webCamUnconsentCheckBoxValue;
            }
            set
            {
                SetProperty(ref _webCamUnconsentCheckBoxValue, value);
            }
        }


        /// <summary>
        /// Holds the localized waiting paragraph built in the constructor until the fetched
        /// agreement text replaces it.
        /// </summary>
        private string _gdprContent;
        public string GdprContent
        {
            get
            {
                return _gdprContent;
            }
            set
            {
                SetProperty(ref _gdprContent, value);
            }
        }

        private string _webcamContent;
        public string WebcamContent
        {
            get
            {
                return _webcamContent;
            }
            set
            {
                SetProperty(ref _webcamContent, value);
            }
        }

        /// <summary>
        /// Used both to fetch the GDPR agreement and to check its acceptance. The webcam agreement
        /// uses the literal "webcam".
        /// </summary>
        private readonly string agreementType = "gdpr";
        private bool _hasFetchedGDPRContentAndWebcamContent;

        public bool HasFetchedGDPRContentAndWebcamContent
        {
            get
            {
                return _hasFetchedGDPRContentAndWebcamContent;
            }
            set
            {
                SetProperty(ref _hasFetchedGDPRContentAndWebcamContent, value);
            }
        }

        /// <summary>
        /// Filled by the same GDPR acceptance query as ConsentedToGDPR and cleared on GDPR
        /// withdrawal.
        /// </summary>
        private bool _hasAcceptedActiveAgreement;
        public bool HasAcceptedActiveAgreement
        {
            get
            {
                return _hasAcceptedActiveAgreement;
            }
            set
            {
                SetProperty(ref _hasAcceptedActiveAgreement, value);
            }
        }

        private string _errorMessage = "";

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        /// <summary>
        /// Replaced on initialization by the "blazorCulture" value from local storage and used to
        /// pick the language of the agreement texts.
        /// </summary>
        private string _userLang = "en";

        public GdprAgreementViewModel(IAgreementApi agreementApi, NavigationManager navigationManager, ILocalStorageService localStorage, IStringLocalizer<GDPRAgreement> localizer)
        {
            _agreementApi = agreementApi;
            _navigationManager = navigationManager;

            _localStorage = localStorage;
            _localizer = localizer;
            _gDPRCheckBoxValue = false;
            _webCamCheckBoxValue = false;
            _hasFetchedGDPRContentAndWebcamContent = false;
            // The waiting messages keep both content properties non-null before any fetch.
            _gdprContent = "<p>" + _localizer["Fetching the GDPR terms, please wait"] + "...</p>";
            _webcamContent = "<p>" + _localizer["Fetching the webcam terms, please wait"] + "...</p>";
        }

        public void gDPRCheckboxClick()
        {
            GDPRCheckBoxValue = !GDPRCheckBoxValue;
            // Ticking the box clears any error, while unticking it keeps the current one.
            ErrorMessage = GDPRCheckBoxValue ? "" : ErrorMessage;
        }


        public void webCamCheckBoxClick()
        {
            WebCamCheckBoxValue = !WebCamCheckBoxValue;
        }

        public void flipGDPRUnconsent()
        {
            GDPRUnconsentCheckBoxValue = !GDPRUnconsentCheckBoxValue;
            // Same error rule as gDPRCheckboxClick, applied to the GDPR withdrawal box.
            ErrorMessage = GDPRUnconsentCheckBoxValue ? "" : ErrorMessage;
        }

        public void flipWebCamUnconsent()
        {
            WebCamUnconsentCheckBoxValue = !WebCamUnconsentCheckBoxValue;

        }
        public async Task acceptGDPR()
        {

            ErrorMessage = "";

            // If the user has a consent agreement with the current version and with current active language from BE, 
            // then they shouldn't accept it again and should just be redirected to the user overview.
            if (ConsentedToGDPR && ConsentedToWebcam)
            {
                _navigationManager.NavigateTo("/user", true);
                return;
            }

            // When GDPR is already accepted, the box check is skipped and execution still reaches
            // the GDPR record call below, even though only the webcam agreement is unaccepted.
            if (!ConsentedToGDPR && !GDPRCheckBoxValue)
            {
                ErrorMessage = "You need to have read the GDPR to be able to accept!";
                return;
            }
            // Accepts and traffers the user to the start page 
            await _agreementApi.CreateUserAgreement(userId, GDPR.AgreementId, true);
           

            // Webcam consent is recorded only when its box is ticked. Otherwise no webcam record
            // is sent.
            if (WebCamCheckBoxValue)
            {
                await _agreementApi.CreateUserAgreement(userId, WEBCAM.AgreementId, true);
            }
            _navigationManager.NavigateTo("/user", true);


        }

        /// <summary>
        /// GDPR withdrawal takes priority. With its box ticked, the webcam withdrawal also happens
        /// inside unconsentToGDPRAgreement if that box is ticked, and the user goes to "/gdpr". A
        /// webcam-only withdrawal goes to "/user". With neither box ticked, href stays empty and
        /// NavigateTo resolves it to the app's base address.
        /// </summary>
        public async Task unconsentToAgreements()
        {
            string href = "";
            // Unconsents the current logged in user to the agreement.
            if (GDPRUnconsentCheckBoxValue)
            {

                await unconsentToGDPRAgreement();
                href = "/gdpr";
            }
            // User accepted to webcam consent but not the GDPR, need to unconsent the users webcam agreement.
            else if (WebCamUnconsentCheckBoxValue)
            {

                await unconsentToWebcamAgreement();
                href = "/user";
            }

            // The checkboxes are cleared before the reload, so none stays ticked.
            resetCheckboxValues();
            _navigationManager.NavigateTo(href, true);

        }

        private async Task unconsentToGDPRAgreement()
        {
            // Passing false records a withdrawal of the active GDPR agreement.
            await _agreementApi.CreateUserAgreement(userId, GDPR.AgreementId, false);
            if (WebCamUnconsentCheckBoxValue)
            {
                await unconsentToWebcamAgreement();
            }
            ConsentedToGDPR = false;
            HasAcceptedActiveAgreement = false;
        }

        private async Task unconsentToWebcamAgreement()
        {
            await _agreementApi.CreateUserAgreement(userId, WEBCAM.AgreementId, false);
            ConsentedToWebcam = false;
        }

        private void resetCheckboxValues()
        {
            GDPRCheckBoxValue = false;
            WebCamCheckBoxValue = false;
            GDPRUnconsentCheckBoxValue = false;
            WebCamUnconsentCheckBoxValue = false;
        }

        public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
        {
            _userLang = await _localStorage.GetItemAsync<string>("blazorCulture");
            // Nothing here catches errors, so a missing or non-numeric user id claim throws out of
            // this method.
            userId = int.Parse((await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId")?.Value);

            // The agreement content is only fetched once per view model instance.
            if (GDPR == null)
            {

                GDPR = await _agreementApi.ActiveAgreement(agreementType, _userLang);
                // Only the first text entry is shown. A null agreement or a null first text sends
                // the user to the error page before the acceptance flags are read.
                if (GDPR == null || GDPR.Agreement_Texts[0] == null)
                {
                    // Keep showing the fetching message, therefore set HasFetchedGDPRContentAndWebcamContent to false.
                    HasFetchedGDPRContentAndWebcamContent = false;

                    _navigationManager.NavigateTo("/errorpage");

                    return;
                }
                GdprContent = GDPR.Agreement_Texts[0].Agreement_Text;

                // Fetched only after the GDPR text has been set, so a failure here leaves the GDPR
                // agreement already cached.
                WEBCAM = await _agreementApi.ActiveAgreement("webcam", _userLang);
                if (WEBCAM == null || WEBCAM.Agreement_Texts[0] == null)
                {
                    // Keep showing the fetching message, therefore set HasFetchedGDPRContentAndWebcamContent to false.
                    HasFetchedGDPRContentAndWebcamContent = false;
                    _navigationManager.NavigateTo("/errorpage");

                    return;
                }
                WebcamContent = WEBCAM.Agreement_Texts[0].Agreement_Text;
            }
            // The acceptance flags are queried on every initialization, even when the agreement
            // contents are cached.
            ConsentedToGDPR = await _agreementApi.hasUserAcceptedActiveAgreement(userId, agreementType);
            ConsentedToWebcam = await _agreementApi.hasUserAcceptedActiveAgreement(userId, "webcam");

            // Both strings start as non-null waiting messages, so this is false only when a
            // fetched agreement text is null.
            HasFetchedGDPRContentAndWebcamContent = GdprContent != null && WebcamContent != null;

            HasAcceptedActiveAgreement = await _agreementApi.hasUserAcceptedActiveAgreement(userId, agreementType);
        }
    }
}
