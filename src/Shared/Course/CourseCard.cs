/*
 * Blazor component that renders a clickable course card. The card shows an image, a title and a
 * description, all wrapped in a link to the course's node management route. The link is recomputed
 * from courseId whenever parameters are set, and the markup is built by hand in BuildRenderTree.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace BelraNo.Client.Shared.Course
{
    public class CourseCard : ComponentBase
    {
        #region inject
        [Inject]
        private IStringLocalizer<CourseCard> Localizer { get; set; }
        [Inject]
        private ILocalStorageService localStorage { get; set; }

        [Inject]
        private NavigationManager navigationManager { get; set; }
        #endregion
        #region parameters
        [Parameter]
        public int courseId { get; set; }
        [Parameter]
        public bool hasSections { get; set; }
        [Parameter]
        public string title { get; set; }
        [Parameter]
        public string description { get; set; }
        [Parameter]
        public string imageUrl { get; set; }
        private string cardLink;
        #endregion

        /// <summary>
        /// Runs before each render that follows new parameters, so the link always matches the
        /// current courseId. For example, courseId 7 gives /course/7/manage/node/.
        /// </summary>
        protected override void OnParametersSet()
        {
            cardLink = $"/course/{courseId}/manage/node/";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the diffing can match elements across
            // renders. Every OpenElement below needs a matching CloseElement, in nesting order.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "course-card card h-100 shadow");

            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", cardLink);
            builder.AddAttribute(4, "class", "card-link h-100");
            builder.AddAttribute(5, "tabindex", "0");

            // Wrapper div that holds only the image. Its CloseElement comes right after the img's.
            builder.OpenElement(6, "div");
            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "src", imageUrl);
            builder.AddAttribute(9, "class", "figure-img img-fluid w-100");
            builder.AddAttribute(10, "alt", "...");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "card-body py-2");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "card-title");
            builder.AddContent(15, title);
            builder.CloseElement();
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "card-text");
            builder.AddContent(18, description);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the anchor, then the outer card div.
            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
