/*
 * Renders a footer with links and a status line showing the host environment name and the API URL
 * chosen from configuration. OnInitialized resolves both once from IConfiguration and
 * IWebAssemblyHostEnvironment, and BuildRenderTree only prints the stored strings. The configured
 * DeployingToDev flag changes which URL key a Production host uses and adds a marker to the status
 * line.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Site;

namespace BelraNo.Client.Shared
{
    public class DisplayEnvironmentToast : ComponentBase
    {
        /// <summary>
        /// Filled in OnInitialized and printed in the footer's status line.
        /// </summary>
        private string environment = "";
        private string api = "";
        /// <summary>
        /// Overwritten from configuration on init; bool.Parse throws if DeployingToDev is missing
        /// or not true/false, so that key must exist.
        /// </summary>
        private bool deployingToDev = true;
        [Inject]
        IConfiguration Configuration { get; set; }
        [Inject]
        IWebAssemblyHostEnvironment HostEnvironment { get; set; }
        public Telerik.Blazor.Components.TelerikNotification NotificationToast;
        /// <summary>
        /// Link texts are looked up in the Footer type's localization resources.
        /// </summary>
        [Inject]
        private IStringLocalizer<Footer> Localizer { get; set; }

        protected override void OnInitialized()
        {
            // Check if app was deployed to dev from a prod check
            deployingToDev = bool.Parse(Configuration["DeployingToDev"]);
            // For example a host named Production shows as "Production environment".
            environment = HostEnvironment.Environment + " environment";
            // Key choice: Development uses DevApiUrl, Local uses LocalApiUrl, and Production uses
            // DevApiUrl when the flag is true or ProdApiUrl otherwise. Any other environment name
            // keeps ApiUrl.
            string apiUrlKey = "ApiUrl";

            if(HostEnvironment.IsDevelopment())
            {
                apiUrlKey = "DevApiUrl";
            }
            else if(HostEnvironment.IsEnvironment("Local"))
            {
                apiUrlKey = "LocalApiUrl";
            }
            else if(HostEnvironment.IsProduction())
            {
                // Check if app is in prod env and deployed to dev
                apiUrlKey = deployingToDev ? "DevApiUrl" : "ProdApiUrl";
            }

            // A missing key yields null here.
            api = Configuration.GetValue<string>(apiUrlKey);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "footer");
            builder.AddAttribute(1, "class", "footer mt-5");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid footer-bottom");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container p-4 footer-links bg-transparent rounded");
            builder.AddAttribute(6, "style", "padding: 0.2rem 1rem;max-width: 2048px;");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-12");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-sm gap-2 p-3 justify-content-center");
            // Each link sits in its own region via AddLink, so the fixed inner numbers don't
            // clash.
            AddLink(builder, 13, "#", Localizer["How to use our service?"]);
            AddLink(builder, 14, "#", Localizer["Privacy Policy"]);
            AddLink(builder, 15, "/gdpr", Localizer["Terms for Services"]);
            AddLink(builder, 16, "/contactus", Localizer["Contact us"]);
            AddLink(builder, 17, "#", Localizer["Provide a feedback"]);
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-sm align-self-end p-3 text-end");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "container-fluid");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "text-muted");
            builder.AddContent(24, "2023 Meltevo | ");
            builder.AddContent(25, environment);
            builder.AddContent(26, " ");
            // The marker appears only when the host is Production and the flag is true, matching
            // the URL choice above.
            builder.AddContent(27, HostEnvironment.IsProduction() && deployingToDev ? "*Deploying to Dev*" : "");
            builder.AddContent(28, " | ");
            builder.AddContent(29, api);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the row, col-12, container, container-fluid and footer elements opened at the
            // top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void AddLink(RenderTreeBuilder builder, int sequence, string href, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "p");
            builder.OpenElement(1, "a");
            builder.AddAttribute(2, "style", "text-decoration:none");
            builder.AddAttribute(3, "href", href);
            builder.AddContent(4, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
