/*
 * Serves an authorized page at /gdpr that shows the GDPR and webcam agreements, split into a
 * pending section where the user can accept them and a consented section where consent can be
 * withdrawn. All state and actions live in the injected view model, which is loaded once in
 * OnInitializedAsync from the cascaded authentication state. The render tree is built by hand, and
 * each helper takes a base sequence number and uses a fixed run of offsets from it. The call sites
 * space these bases so that no two runs overlap, which keeps positions stable for Blazor's
 * diffing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using Microsoft.AspNetCore.Components.Authorization;
using BelraNo.Client.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;

namespace BelraNo.Client.Pages.InnerPage
{
    [Authorize]
    [Layout(typeof(PageLayout))]
    [Route("/gdpr")]
    public class GDPRAgreement : ComponentBase
    {
        /// <summary>
        /// Supplied by an ancestor component and handed unchanged to the view model, which resolves
        /// it itself.
        /// </summary>
        [CascadingParameter] public Task<AuthenticationState> AuthenticationState { get; set; }

        [Inject] private IStringLocalizer<GDPRAgreement> Localizer { get; set; }

        [Inject] private IGdprAgreementViewModel GdprAgreementVM { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Rendering reads the view model's flags and content, so anything it has not
                // loaded yet shows as its default values until the next render.
                await GdprAgreementVM.InitializeViewModel(AuthenticationState);
            }
            catch (Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException ex)
            {
                // Starts the sign-in redirect when no access token can be obtained, instead of
                // letting the page fail.
                ex.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence 0 and 1 sit ahead of the container, and the helpers below claim 6 through
            // 103.
            builder.OpenComponent<NavBarMain>(0);
            builder.CloseComponent();
            builder.AddMarkupContent(1, "\r\n");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex flex-column bg-light border border-radius p-3 mb-4 mx-auto");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-12 col-lg-11 align-self-center mt-5");

            // Pending comes first, so unaccepted agreements appear above accepted ones inside the
            // same inner div.
            RenderPendingAgreements(builder);
            RenderConsentedAgreements(builder);

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderPendingAgreements(RenderTreeBuilder builder)
        {
            // The flags are read once, so every branch in this render agrees on which agreements
            // are pending.
            bool consentedToGdpr = GdprAgreementVM.ConsentedToGDPR;
            bool consentedToWebcam = GdprAgreementVM.ConsentedToWebcam;

            if (!consentedToGdpr || !consentedToWebcam)
            {
                // The heading takes sequences 6 to 9, the two agreement texts take 10 to 13 and
                // the separator takes 14.
                RenderHeading(builder, 6, Localizer["You have not consented to the following agreements"]);
            }
            if (!consentedToGdpr)
            {
                RenderAgreementText(builder, 10, GdprAgreementVM.GdprContent);
            }
            if (!consentedToWebcam)
            {
                RenderAgreementText(builder, 12, GdprAgreementVM.WebcamContent);
            }

            // Headings and texts still render above this point, but the checkboxes and button stay
            // hidden until content is fetched, and they are dropped entirely once both agreements
            // are accepted.
            if (!GdprAgreementVM.HasFetchedGDPRContentAndWebcamContent || (consentedToGdpr && consentedToWebcam))
            {
                return;
            }

            builder.AddMarkupContent(14, "<hr>");
            if (!consentedToGdpr)
            {
                // The checkboxes take the runs 15 to 29 and 30 to 44, matching the 15 offsets used
                // by RenderCheckBox.
                RenderCheckBox(builder, 15, "readGDPR", GdprAgreementVM.gDPRCheckboxClick,
                    GdprAgreementVM.GDPRCheckBoxValue, Localizer["I have read and agreed to the GDPR terms"]);
            }
            if (!consentedToWebcam)
            {
                RenderCheckBox(builder, 30, "readAndAcceptWebCam", GdprAgreementVM.webCamCheckBoxClick,
                    GdprAgreementVM.WebCamCheckBoxValue, Localizer["I have read the Web Cam agreement and accept them"]);
            }
            // The error paragraph appears only when ErrorMessage differs from the empty string.
            if (GdprAgreementVM.ErrorMessage != "")
            {
                builder.OpenElement(45, "p");
                builder.AddAttribute(46, "class", "text-danger");
                builder.AddContent(47, GdprAgreementVM.ErrorMessage);
                builder.CloseElement();
            }

            // Only one box decides the result. If GDPR is already accepted, the webcam box decides
            // it. Otherwise the GDPR box alone decides it, so with both pending and only GDPR
            // ticked, Accept is enabled.
            bool canAccept = consentedToGdpr
                ? GdprAgreementVM.WebCamCheckBoxValue
                : GdprAgreementVM.GDPRCheckBoxValue;
            RenderButton(builder, 48, canAccept, GdprAgreementVM.acceptGDPR, Localizer["Accept"]);
        }

        private void RenderConsentedAgreements(RenderTreeBuilder builder)
        {
            bool consentedToGdpr = GdprAgreementVM.ConsentedToGDPR;
            bool consentedToWebcam = GdprAgreementVM.ConsentedToWebcam;

            if (consentedToGdpr || consentedToWebcam)
            {
                RenderHeading(builder, 54, Localizer["You have consented to the following agreements"]);
            }
            if (consentedToGdpr)
            {
                RenderAgreementText(builder, 58, GdprAgreementVM.GdprContent);
            }
            if (consentedToWebcam)
            {
                RenderAgreementText(builder, 60, GdprAgreementVM.WebcamContent);
            }

            // This mirrors the pending check: the withdrawal controls appear only after content is
            // fetched and when at least one agreement is accepted.
            if (!GdprAgreementVM.HasFetchedGDPRContentAndWebcamContent || (!consentedToGdpr && !consentedToWebcam))
            {
                return;
            }

            builder.AddMarkupContent(62, "<hr>");
            if (consentedToGdpr)
            {
                RenderCheckBox(builder, 63, "unconsentGDPR", GdprAgreementVM.flipGDPRUnconsent,
                    GdprAgreementVM.GDPRUnconsentCheckBoxValue, Localizer["I wish to withdraw my consent for the GDPR agreement"]);
            }
            if (consentedToWebcam)
            {
                RenderCheckBox(builder, 78, "unconsentWebCam", GdprAgreementVM.flipWebCamUnconsent,
                    GdprAgreementVM.WebCamUnconsentCheckBoxValue, Localizer["I wish to withdraw my consent for the webcam agreement"]);
            }

            // Either ticked withdrawal box is enough to enable the button.
            bool canWithdraw = GdprAgreementVM.GDPRUnconsentCheckBoxValue || GdprAgreementVM.WebCamUnconsentCheckBoxValue;
            RenderButton(builder, 93, canWithdraw, GdprAgreementVM.unconsentToAgreements, Localizer["Withdraw my consent"]);

            builder.AddMarkupContent(99, "\r\n            ");
            // The Back link goes to the site root at sequences 100 to 103.
            builder.OpenElement(100, "a");
            builder.AddAttribute(101, "class", "my-3 btn btn-sm btn-info");
            builder.AddAttribute(102, "href", "/");
            builder.AddContent(103, (string)Localizer["Back"]);
            builder.CloseElement();
        }

        /// <summary>
        /// Uses four sequence numbers and appends a colon after the localized text.
        /// </summary>
        private static void RenderHeading(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenElement(sequence, "h1");
            builder.AddAttribute(sequence + 1, "class", "text-center");
            builder.AddContent(sequence + 2, text);
            builder.AddContent(sequence + 3, ":");
            builder.CloseElement();
        }

        /// <summary>
        /// Uses two sequence numbers. Casting to MarkupString inserts the agreement content as raw
        /// HTML rather than escaped text.
        /// </summary>
        private static void RenderAgreementText(RenderTreeBuilder builder, int sequence, string content)
        {
            builder.AddMarkupContent(sequence, "<hr>");
            builder.AddContent(sequence + 1, (MarkupString)content);
        }

        /// <summary>
        /// Uses fifteen sequence numbers. The checked state is set one way from isChecked, so
        /// onChange must update the view model value for the box to stay in step.
        /// </summary>
        private void RenderCheckBox(RenderTreeBuilder builder, int sequence, string id, Action onChange, bool isChecked, string label)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "form-check");
            builder.OpenElement(sequence + 2, "input");
            builder.AddAttribute(sequence + 3, "type", "checkbox");
            builder.AddAttribute(sequence + 4, "class", "form-check-input");
            builder.AddAttribute(sequence + 5, "id", id);
            builder.AddAttribute(sequence + 6, "name", id);
            builder.AddAttribute(sequence + 7, "value", id);
            // Passing this as the receiver makes Blazor re-render this component after the handler
            // runs, which refreshes the checkbox and the button state.
            builder.AddAttribute(sequence + 8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.AddAttribute(sequence + 9, "checked", isChecked);
            builder.CloseElement();
            builder.AddMarkupContent(sequence + 10, "\r\n                    ");
            builder.OpenElement(sequence + 11, "label");
            builder.AddAttribute(sequence + 12, "class", "form-check-label");
            builder.AddAttribute(sequence + 13, "for", id);
            builder.AddContent(sequence + 14, label);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses six sequence numbers, and the async onClick is awaited before the component
        /// re-renders.
        /// </summary>
        private void RenderButton(RenderTreeBuilder builder, int sequence, bool enabled, Func<Task> onClick, string text)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "type", "button");
            builder.AddAttribute(sequence + 2, "class", "my-3 btn btn-sm " + (enabled ? "btn-info" : "btn-light disabled"));
            // A false value makes Blazor omit the disabled attribute, so only the class string
            // differs for an enabled button.
            builder.AddAttribute(sequence + 3, "disabled", !enabled);
            builder.AddAttribute(sequence + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(sequence + 5, text);
            builder.CloseElement();
        }
    }
}
