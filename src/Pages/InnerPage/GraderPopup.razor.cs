/*
 * Renders a grades popup whose whole body is one fixed block of markup. It holds an image floated
 * right, a Your grades heading, three columns listing Quiz 1 to Quiz 10 with a score of 1 out of 1
 * each, and a row of page buttons. Nothing in it is bound to data or carries event handlers, so
 * the only dynamic piece is the page title, set during initialization and passed to PageTitle.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BelraNo.Client.Shared.Layouts;

namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// Any authenticated user can open it at /Popup/ inside BigPageLayout.
    /// </summary>
    [Authorize]
    [Layout(typeof(BigPageLayout))]
    [Route("/Popup/")]
    public class GraderPopup : ComponentBase
    {
        /// <summary>
        /// Holds the tab title; null until OnInitializedAsync runs.
        /// </summary>
        private string title;

        /// <summary>
        /// Contains no await, so it sets title and returns an already completed task, which means
        /// the first render already has the title.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            title = "Popup";
        }

        /// <summary>
        /// Builds the tree by hand from the title component, a whitespace node and the popup
        /// markup, with sequence numbers 0 to 4 fixed to these calls.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title text is supplied as PageTitle's child content, which sets the browser tab
            // title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n    ");
            // Blazor inserts this single markup string as-is and does not diff inside it, so
            // changing any grade or button means editing the literal. The three flex columns line
            // up only by order: the Nth entry under Name, Score and Out of describes the same
            // quiz. None of the buttons has an onclick. The pager's first two buttons use the
            // inactive classes, while 2, 3 and the last button use the plain page-button and next
            // classes.
            builder.AddMarkupContent(4, "<div class=\"background-white b-radius-10 grader-popup-container\"><div class=\"grader-popup-global-padding\"><img src=\"/images/NotCheck.png\" class=\"float-right\"></div>\r\n        <div class=\"grader-popup-global-padding\"><span class=\"dark-gunmetal poppins grader-popup-grade-size\"><strong>Your grades</strong></span></div>\r\n        <div class=\"grader-popup-global-padding display-flex\"><div class=\"grader-popup-quiz-size\"><span class=\"poppins grader-popup-element-padding grader-popup-title\"><strong>Name</strong></span>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 2</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 3</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 4</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 5</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 6</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 7</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 8</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 9</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins text-decoration-underline grader-popup-element-size\"><strong>Quiz 10</strong></span></div></div>\r\n            <div class=\"text-center grader-popup-padding-r\"><span class=\"poppins grader-popup-element-padding grader-popup-title\"><strong>Score</strong></span>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size text-center\"><strong>1</strong></span></div></div>\r\n            <div class=\"text-center\"><span class=\"poppins grader-popup-element-padding grader-popup-title\"><strong>Out of</strong></span>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div>\r\n                <div class=\"grader-popup-element-padding\"><span class=\"poppins grader-popup-element-size\"><strong>1</strong></span></div></div></div>\r\n        <div class=\"text-center\"><button class=\"margin-r-24 background-dark-gunmetal-6 b-radius-8 next-inactive\"><img src=\"/images/Right.svg\"></button>\r\n            <button class=\"margin-r-16 background-dark-gunmetal-6 b-radius-20 page-button-inactive\">1</button>\r\n            <button class=\"page-button b-radius-20\">2</button>\r\n            <button class=\"page-button b-radius-20\">3</button>\r\n            <button class=\"next b-radius-8\"><img src=\"/images/NewLeft.svg\"></button></div></div>");
        }
    }
}
