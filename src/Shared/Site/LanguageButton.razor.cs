/*
 * Shows a dropdown for choosing the interface language. OnInitializedAsync reads the saved culture
 * code from browser local storage, falling back to "en", and sets cultureSource; until then
 * BuildRenderTree shows the Loader instead of the menu. Picking another language writes its
 * culture name under the same "blazorCulture" key and forces a full page reload.
 */
namespace BelraNo.Client.Shared.Site
{
    using System.Globalization;
    using Blazored.LocalStorage;
    using Microsoft.Extensions.Localization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    public class LanguageButton : ComponentBase
    {
        /// <summary>
        /// Culture code read from local storage. It is null until OnInitializedAsync finishes, and
        /// BuildRenderTree checks that to choose between the loader and the dropdown.
        /// </summary>
        private string cultureSource;
        /// <summary>
        /// Maps a culture code to the display name shown in the menu; keys are compared with
        /// cultureSource ignoring case.
        /// </summary>
        private Dictionary<string, string> languages;

        /// <summary>
        /// Extra CSS classes appended after the outer div's fixed class list; a null value adds
        /// nothing.
        /// </summary>
        [Parameter]
        public string Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returns right after the loader, so no dropdown frames are emitted while the stored
            // culture is still being read.
            if (cultureSource == null)
            {
                builder.OpenComponent<Loader>(0);
                builder.AddComponentParameter(1, "LoadingText", "Loading languages");
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex justify-content-end align-items-center " + Class);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "language-dropdown dropdown");

            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "class", "btn bg-transparent dropdown-toggle");
            builder.AddAttribute(8, "id", "languageDropdown");
            builder.AddAttribute(9, "data-bs-toggle", "dropdown");
            builder.AddAttribute(10, "aria-expanded", "false");
            // The toggle shows the stored code upper-cased, e.g. "is" becomes "IS".
            builder.AddContent(11, cultureSource.ToUpper());
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n            ");

            builder.OpenElement(13, "ul");
            builder.AddAttribute(14, "class", "dropdown-menu dropdown-menu-end px-0");
            builder.AddAttribute(15, "aria-labelledby", "languageDropdown");
            foreach (var language in languages)
            {
                // The entry matching the current code is rendered disabled, with a check mark and
                // no click handler; every other entry gets a handler.
                if (string.Equals(language.Key, cultureSource, StringComparison.OrdinalIgnoreCase))
                {
                    builder.OpenElement(16, "li");
                    builder.OpenElement(17, "a");
                    builder.AddAttribute(18, "href");
                    builder.AddAttribute(19, "class", "dropdown-item disabled d-flex flex-row");
                    builder.AddMarkupContent(20, "<div class=\"col-3 mx-1 d-flex justify-content-end\"><i class=\"fas fa-check\"></i></div>\r\n                                ");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "col-9");
                    builder.AddContent(23, language.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(24, "li");
                    builder.OpenElement(25, "a");
                    builder.AddAttribute(26, "href", "");
                    builder.AddAttribute(27, "class", "dropdown-item d-flex flex-row");
                    // C# foreach gives each iteration its own variable, so each lambda passes its
                    // own entry's key.
                    builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => changeCulture(language.Key)));
                    // Stops the browser from following the empty href, so only changeCulture runs.
                    builder.AddEventPreventDefaultAttribute(29, "onclick", true);
                    builder.AddMarkupContent(30, "<div class=\"col-3 mx-1\"></div>\r\n                                ");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "col-9");
                    builder.AddContent(33, language.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            languages = new Dictionary<string, string>()
            {
                { "en", "English" },
                { "is", "Íslenska" }
            };
            var storedCulture = await localStorage.GetItemAsync<string>("blazorCulture");

            // A null or empty stored value falls back to English.
            if (string.IsNullOrEmpty(storedCulture))
            {
                storedCulture = "en";
            }

            cultureSource = storedCulture;
        }

        private async Task changeCulture(string language)
        {
            // The CultureInfo constructor throws for a code it does not recognize. If the new
            // culture differs from the current one, culture.Name (e.g. "is") is saved; if it is
            // equal, nothing happens.
            var culture = new CultureInfo(language);

            if (CultureInfo.CurrentCulture != culture)
            {
                //applying changed culture
                await localStorage.SetItemAsync("blazorCulture", culture.Name);
                // forceLoad makes the browser fetch the same URL again instead of routing on the
                // client, so the whole app starts over.
                Navigation.NavigateTo(Navigation.Uri, forceLoad: true);
            }
        }

        [Inject]
        private ILocalStorageService localStorage { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
    }
}
