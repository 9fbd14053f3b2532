/*
 * Lists the answers a teacher still has to review, taken from the injected grader view model, and
 * links each one to its review page. Initialization passes the parsed isChange route value to
 * InitializedViewModel, then stores the ids of the first listed answer for the Go one by one
 * button. While IsLoading is set, a loader replaces the list. Otherwise the page shows the count,
 * Previous and Next buttons driven by the view model's Index and NextAvailable, and one row per
 * GraderDto.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels;
using BelraNo.Client.ViewModels.Interfaces;
using System.Linq;

namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// Only users meeting the Teacher policy reach this page, and the route needs an isChange
    /// segment.
    /// </summary>
    [Authorize(Policy = "Teacher")]
    [Layout(typeof(BigPageLayout))]
    [Route("/grader/{isChange}")]
    public class Grader : ComponentBase
    {
        [Inject] private IGraderViewModel GraderViewModel { get; set; }

        /// <summary>
        /// Parsed with bool.Parse, so only true or false are accepted, in any letter case and with
        /// surrounding spaces allowed; any other text throws during initialization.
        /// </summary>
        [Parameter] public string? isChange { get; set; }

        /// <summary>
        /// Ids of the first answer in the list, kept for the Go one by one button; they stay 0, 0
        /// and null when the list is empty.
        /// </summary>
        private int FirstQuestionAnswersId { get; set; }
        private int FirstCourseId { get; set; }
        private int? FirstGroupId { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Awaited first so GraderDtos holds the loaded list before its first entry is read.
            await GraderViewModel.InitializedViewModel(bool.Parse(isChange));
            var firstGrader = GraderViewModel.GraderDtos.FirstOrDefault();
            if (firstGrader != null)
            {
                FirstQuestionAnswersId = firstGrader.QuestionAnswersId;
                FirstCourseId = firstGrader.CourseId;
                FirstGroupId = firstGrader.GroupId;
            }
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Grader</h3>\r\n\r\n");
            builder.OpenComponent<NavBarMain>(1);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row h-100");
            builder.OpenComponent<SideBar>(5);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n    ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-12 col-md-9");
            // While the view model reports loading, the loader replaces the count, the buttons and
            // the list, but the Go one by one button below still renders.
            if (GraderViewModel.IsLoading)
            {
                builder.OpenComponent<Loader>(9);
                builder.AddAttribute(10, "LoadingText", "Loading info");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(11, "h3");
                builder.AddContent(12, "You have ");
                builder.OpenElement(13, "strong");
                builder.AddContent(14, GraderViewModel.GraderDtos.Count);
                builder.AddContent(15, " answers");
                builder.CloseElement();
                builder.AddContent(16, " to review.");
                builder.CloseElement();

                // Previous shows only when Index is not 0, and Next only when NextAvailable
                // returns true; both handlers take this component as receiver, so it re-renders
                // after the awaited call.
                if (GraderViewModel.Index != 0)
                {
                    builder.OpenElement(17, "button");
                    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs _) => await GraderViewModel.Previous()));
                    builder.AddAttribute(19, "class", "btn btn-lg btn-secondary");
                    builder.AddContent(20, "Previous");
                    builder.CloseElement();
                }

                if (GraderViewModel.NextAvailable())
                {
                    builder.OpenElement(21, "button");
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs _) => await GraderViewModel.Next()));
                    builder.AddAttribute(23, "class", "btn btn-lg btn-secondary");
                    builder.AddContent(24, "Next");
                    builder.CloseElement();
                }

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "feedback col-12 col-md-9");
                // One row per answer; sequence numbers repeat on each iteration because they mark
                // code positions, not items.
                foreach (GraderDto grader in GraderViewModel.GraderDtos)
                {
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "row p-2");

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "col-2");
                    builder.OpenElement(31, "p");
                    builder.AddAttribute(32, "class", "text-left");
                    builder.OpenElement(33, "strong");
                    builder.AddContent(34, grader.UserName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(35, "\r\n                        ");

                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "col-2");
                    builder.OpenElement(38, "p");
                    builder.AddAttribute(39, "class", "text-left");
                    builder.AddContent(40, grader.CourseName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "\r\n                        ");

                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "col-2");
                    builder.OpenElement(44, "p");
                    builder.AddAttribute(45, "class", "text-left");
                    builder.AddContent(46, grader.QuizNumber);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\r\n                        ");

                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "col-2");
                    // The review link carries the group id only when the answer has one. Example:
                    // QuestionAnswersId 12, CourseId 4, GroupId 7 gives /graderreview/12/4/7/true;
                    // with no group it gives /graderreview/12/4/true.
                    if (grader.GroupId.HasValue)
                    {
                        builder.OpenElement(50, "a");
                        builder.AddAttribute(51, "href", $"/graderreview/{grader.QuestionAnswersId}/{grader.CourseId}/{grader.GroupId}/true");
                        builder.AddContent(52, "review");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(53, "a");
                        builder.AddAttribute(54, "href", $"/graderreview/{grader.QuestionAnswersId}/{grader.CourseId}/true");
                        builder.AddContent(55, "review");
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Sits outside the loading check, so it is present even while loading; it passes the
            // ids captured in OnInitializedAsync, which are 0, 0 and null if no answers were
            // loaded.
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) =>
            {
                GraderViewModel.Navigate(FirstQuestionAnswersId, FirstCourseId, FirstGroupId);
            }));
            builder.AddAttribute(58, "class", "btn btn-lg btn-secondary");
            builder.AddContent(59, "Go one by one");
            builder.CloseElement();

            // Closes the col-12 col-md-9 column, then the row h-100 container.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
