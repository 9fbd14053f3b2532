/*
 * Renders a centered loading block: an animated image, a visually hidden localized "Loading..."
 * label for screen readers, and an optional visible caption below it. Other components show it as
 * a placeholder while their data loads.
 */
namespace BelraNo.Client.Shared.Site
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.Extensions.Localization;

    public class Loader : ComponentBase
    {
        [Parameter]
        public string LoadingText { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column h-100 justify-content-center bg-loader bg-gray");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "align-self-center");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "align-self-center");
            builder.AddAttribute(6, "role", "status");
            builder.AddMarkupContent(7, "<img src=\"/images/MeltevoGrey.gif\" height=\"75\">\r\n            ");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "visually-hidden");
            // Localized text followed by a literal "...", e.g. "Loading..." when the key has no
            // resource entry.
            builder.AddContent(10, Localizer["Loading"].Value);
            builder.AddContent(11, "...");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The caption paragraph appears only when LoadingText is set; an empty string still
            // renders a paragraph showing just "...".
            if (LoadingText != null)
            {
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "class", "align-self-center mt-2");
                builder.AddContent(14, LoadingText);
                builder.AddContent(15, "...");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        [Inject]
        private IStringLocalizer<Loader> Localizer { get; set; } = default!;
    }
}
