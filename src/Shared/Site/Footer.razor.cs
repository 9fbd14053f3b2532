/*
 * Renders the site footer: a column of localized links, then a status line showing the host
 * environment, a deploy marker and the API address taken from configuration. OnInitialized runs
 * before the first render and fills environment, deployingToDev and api from the injected
 * configuration and host environment. BuildRenderTree only reads those fields, so the status line
 * reflects whatever initialization set.
 */
namespace BelraNo.Client.Shared.Site
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Sections;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;
    using Serilog;
    using BelraNo.Client.Services;
    using Telerik.Blazor.Components;

    public class Footer : ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Set in OnInitialized to the host environment name plus " environment", e.g. "Staging
        /// environment"; empty until then.
        /// </summary>
        private string environment = "";
        /// <summary>
        /// API address shown at the end of the status line; OnInitialized picks the configuration
        /// key, and the value is null if that key is absent.
        /// </summary>
        private string api = "";
        /// <summary>
        /// Starts true and is overwritten from the DeployingToDev setting in OnInitialized. In
        /// Production it both adds the marker text and switches which API key is read.
        /// </summary>
        private bool deployingToDev = true;

        /// <summary>
        /// Each builder call carries a fixed sequence number that the renderer uses to match frames
        /// between renders, so each one must stay a unique literal within this method rather than a
        /// computed value.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "footer");
            builder.AddAttribute(1, "class", "footer mt-5");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid footer-bottom");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container p-4 footer-links bg-transparent rounded");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-12");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row ");

            // Left column of five paragraph links; those whose href is "#" do not leave the
            // current page.
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-sm gap-2 p-3 justify-content-center");

            builder.OpenElement(12, "p");
            builder.OpenElement(13, "a");
            builder.AddAttribute(14, "style", "text-decoration:none");
            builder.AddAttribute(15, "href", "#");
            // Localizer lookups use the English text as the key; when no resource entry exists,
            // the key itself is shown.
            builder.AddContent(16, Localizer["How to use our service?"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n                        ");

            builder.OpenElement(18, "p");
            builder.OpenElement(19, "a");
            builder.AddAttribute(20, "style", "text-decoration:none");
            builder.AddAttribute(21, "href", "#");
            builder.AddContent(22, Localizer["Privacy Policy"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n                        ");

            builder.OpenElement(24, "p");
            builder.OpenElement(25, "a");
            builder.AddAttribute(26, "style", "text-decoration:none");
            builder.AddAttribute(27, "href", "/gdpr");
            builder.AddContent(28, Localizer["Terms for Services"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n                        ");

            builder.OpenElement(30, "p");
            builder.OpenElement(31, "a");
            builder.AddAttribute(32, "style", "text-decoration:none");
            builder.AddAttribute(33, "href", "/contactus");
            builder.AddContent(34, Localizer["Contact us"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                        ");

            builder.OpenElement(36, "p");
            builder.OpenElement(37, "a");
            builder.AddAttribute(38, "style", "text-decoration:none");
            builder.AddAttribute(39, "href", "#");
            builder.AddContent(40, Localizer["Provide a feedback"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the left column; each link block above closed its anchor and then its
            // paragraph.
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n                    ");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "col-sm align-self-end p-3 text-end");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "container-fluid");
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "text-muted");
            builder.AddContent(48, "2023 Meltevo | ");
            builder.AddContent(49, environment);
            builder.AddContent(50, " ");
            // The marker appears only when the host is Production and DeployingToDev is true, the
            // same case in which OnInitialized reads DevApiUrl. Otherwise an empty string is
            // added.
            builder.AddContent(51, HostEnvironment.IsProduction() && deployingToDev ? "*Deploying to Dev*" : "");
            builder.AddContent(52, " | ");
            builder.AddContent(53, api);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes, in order, the row, col-12, the container, the container-fluid wrapper and
            // the footer element opened at the top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
        }

        protected override void OnInitialized()
        {
            // DeployingToDev must be present and read as "true" or "false" in any letter case.
            // bool.Parse throws on a missing or other value, and that exception leaves
            // OnInitialized before any field below is set.
            deployingToDev = bool.Parse(Configuration["DeployingToDev"]);

            environment = HostEnvironment.Environment + " environment";

            // Determine which configuration key to use for API based on the environment
            string apiUrlKey = "ApiUrl";
            // Checks run in order and the first match wins. Development uses DevApiUrl, "Local"
            // uses LocalApiUrl, Production uses DevApiUrl or ProdApiUrl depending on the flag, and
            // any other environment keeps ApiUrl. Example: Production with DeployingToDev false
            // reads ProdApiUrl.
            if (HostEnvironment.IsDevelopment())
                apiUrlKey = "DevApiUrl";
            else if (HostEnvironment.IsEnvironment("Local"))
                apiUrlKey = "LocalApiUrl";
            else if (HostEnvironment.IsProduction())
                apiUrlKey = deployingToDev ? "DevApiUrl" : "ProdApiUrl";

            // Get the API URL from configuration based on the environment
            api = Configuration.GetValue<string>(apiUrlKey);
        }

        [Inject]
        private IConfiguration Configuration { get; set; } = default!;

        [Inject]
        private IWebAssemblyHostEnvironment HostEnvironment { get; set; } = default!;

        [Inject]
        private IStringLocalizer<Footer> Localizer { get; set; } = default!;

        public TelerikNotification NotificationToast;

    }
}
