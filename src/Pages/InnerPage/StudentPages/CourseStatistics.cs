/*
 * Renders, through a hand-built RenderTreeBuilder, a signed-in student's statistics page for one
 * course, optionally narrowed to a group taken from the route. The injected course statistics view
 * model holds all the data. OnInitializedAsync asks it to load, OnParametersSetAsync hands it the
 * route values again whenever parameters are set, and BuildRenderTree only reads its properties on
 * each render. Rendering stops at the first of three states that applies: still loading, an error
 * message, or a missing course. Otherwise it draws a left column with a progress gauge and the
 * course name, and a right column with quiz counts, finished chapters, points, badges, a clickable
 * chapter list and a start button.
 */
#pragma warning disable 1591

namespace BelraNo.Client.Pages.InnerPage.StudentPages
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Marvin.Models.Dtos;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using BelraNo.Client.Shared.Layouts;
    using BelraNo.Client.Shared.Site;
    using BelraNo.Client.ViewModels.Implementations;
    using BelraNo.Client.ViewModels.Interfaces;
    using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
    using Telerik.Blazor.Components;

    /// <summary>
    /// Both routes map to this component, so groupId stays null when the shorter route matches; the
    /// Authorize attribute keeps unauthenticated users from reaching the page.
    /// </summary>
    [Authorize]
    [Layout(typeof(PageLayout))]
    [Route("/courses/{courseId}/statistics")]
    [Route("/courses/{courseId}/statistics/{groupId}")]
    public class CourseStatistics : ComponentBase
    {
        /// <summary>
        /// Set synchronously in OnInitializedAsync before its first await, so the value is already
        /// present when Blazor performs the first render.
        /// </summary>
        private string title;

        /// <summary>
        /// Passed on to the view model as the unawaited task; the component itself never reads the
        /// authentication state.
        /// </summary>
        [CascadingParameter]
        public Task<AuthenticationState> AuthenticationState { get; set; }

        /// <summary>
        /// Bound from the {courseId} route segment as a raw string; no parsing or validation
        /// happens here before it reaches the view model.
        /// </summary>
        [Parameter]
        public string courseId { get; set; }

        /// <summary>
        /// Bound from the optional {groupId} segment and null on the route without it; forwarded
        /// unchanged to both view model calls.
        /// </summary>
        [Parameter]
        public string groupId { get; set; }

        /// <summary>
        /// Every value shown on the page comes from this view model, so the render tree is only as
        /// current as its properties are when a render happens.
        /// </summary>
        [Inject]
        private ICourseStatisticsViewModel CourseStatisticsVM { get; set; }

        [Inject]
        private IStringLocalizer<CourseStatistics> Localizer { get; set; }

        /// <summary>
        /// Sequence numbers are literal constants tied to their position in the code, and Blazor's
        /// diffing relies on them staying stable across renders. New markup needs its own unique
        /// numbers rather than reused or computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The page title comes from the title field, so it already shows while the view model
            // is still loading.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(titleBuilder => titleBuilder.AddContent(2, title)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            builder.OpenComponent<NavBarMain>(4);
            builder.CloseComponent();

            // Checked first and followed by a return, so nothing below reads UserCourseDto or the
            // other data before loading has finished; PageTitle and NavBarMain above still render
            // in every state.
            if (CourseStatisticsVM.IsLoading)
            {
                builder.OpenComponent<Loader>(5);
                builder.AddAttribute(6, "LoadingText", Localizer["Loading Statistics"].Value);
                builder.CloseComponent();
                return;
            }

            // Any non-null error text replaces the whole page body and is shown as it stands
            // inside a danger alert.
            if (CourseStatisticsVM.Error != null)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "alert alert-danger");
                builder.AddAttribute(9, "role", "alert");
                builder.AddContent(10, CourseStatisticsVM.Error);
                builder.CloseElement();
                return;
            }

            // Guards the CourseName read further down; UserCourseDto itself is dereferenced here
            // without a null check, so the view model must supply it once loading and error are
            // clear.
            if (CourseStatisticsVM.UserCourseDto.Course == null)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "d-flex justify-content-center alert alert-danger");
                builder.OpenElement(13, "p");
                builder.AddContent(14, "Error: ");
                builder.AddContent(15, Localizer["Could not find the course, please try again later"].Value);
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "course-statistics container-xxl justify-content-center h-100");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row user-page justify-content-center h-100");

            // Left column: progress gauge, course name and greeting
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-sm-12 col-md-4 px-2 mb-2 mb-md-0");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "course-info-left bg-light d-flex flex-column h-50 mb-3 rounded justify-content-center");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "progressCircleContainer d-inline-block mb-4");
            // The gauge uses a fixed 0 to 100 scale, so PercentageDone is treated as a percentage;
            // for example, a value of 40 fills 40 percent of the ring, starting at the 90 degree
            // angle set on the scale.
            builder.OpenComponent<TelerikCircularGauge>(26);
            builder.AddAttribute(27, "Width", "96px");
            builder.AddAttribute(28, "Height", "96px");
            builder.AddAttribute(29, "Class", "progressCircle align-self-start");
            builder.AddAttribute(30, "ChildContent", new RenderFragment(gaugeBuilder =>
            {
                gaugeBuilder.OpenComponent<CircularGaugeCenterLabel>(31);
                // The centre label reads the value back from the first declared pointer instead of
                // the view model. It shows the same number as PercentageDone only while that
                // pointer stays first in the pointers block below.
                gaugeBuilder.AddAttribute(32, "Template", new RenderFragment<GaugeCenterLabelTemplateContext>(context => labelBuilder =>
                {
                    labelBuilder.OpenElement(33, "p");
                    labelBuilder.AddAttribute(34, "class", "progressLabel m-0");
                    labelBuilder.AddContent(35, context.Pointers[0].Value);
                    labelBuilder.AddContent(36, "%");
                    labelBuilder.CloseElement();
                }));
                gaugeBuilder.CloseComponent();
                gaugeBuilder.AddMarkupContent(37, "\r\n                            ");

                gaugeBuilder.OpenComponent<CircularGaugeScales>(38);
                gaugeBuilder.AddAttribute(39, "ChildContent", new RenderFragment(scalesBuilder =>
                {
                    scalesBuilder.OpenComponent<CircularGaugeScale>(40);
                    // The casts to nullable bool and double match the parameter types the Telerik
                    // scale expects; passing a plain double or bool would not bind to those
                    // parameters.
                    scalesBuilder.AddAttribute(41, "Reverse", (bool?)true);
                    scalesBuilder.AddAttribute(42, "Min", (double?)0d);
                    scalesBuilder.AddAttribute(43, "Max", (double?)100d);
                    scalesBuilder.AddAttribute(44, "StartAngle", (double?)90d);
                    scalesBuilder.CloseComponent();
                }));
                gaugeBuilder.CloseComponent();
                gaugeBuilder.AddMarkupContent(45, "\r\n                            ");

                gaugeBuilder.OpenComponent<CircularGaugePointers>(46);
                gaugeBuilder.AddAttribute(47, "ChildContent", new RenderFragment(pointersBuilder =>
                {
                    pointersBuilder.OpenComponent<CircularGaugePointer>(48);
                    pointersBuilder.AddAttribute(49, "Color", "#7dd742");
                    pointersBuilder.AddAttribute(50, "Size", (double?)10d);
                    // The single pointer drawn on the ring; its value also feeds the percentage
                    // text in the centre label above.
                    pointersBuilder.AddAttribute(51, "Value", (double?)CourseStatisticsVM.PercentageDone);
                    pointersBuilder.CloseComponent();
                }));
                gaugeBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n                    ");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "d-inline-block px-1");
            builder.OpenElement(55, "p");
            builder.AddAttribute(56, "class", "mb-1");
            builder.AddContent(57, Localizer["Course"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                        ");
            builder.OpenElement(59, "h5");
            builder.AddAttribute(60, "class", "mb-0");
            builder.AddContent(61, CourseStatisticsVM.UserCourseDto.Course.CourseName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n                ");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "course-info-left bg-info d-flex flex-column h-50 mt-3 bg-info rounded justify-content-end");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "px-1");
            builder.OpenElement(67, "p");
            builder.AddAttribute(68, "class", "mb-1");
            builder.AddContent(69, Localizer["Pssst..."].Value);
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n                        ");
            builder.OpenElement(71, "h5");
            builder.AddAttribute(72, "class", "mb-0");
            builder.AddContent(73, Localizer["You are gorgeous"].Value);
            builder.AddMarkupContent(74, " <i class=\"far fa-smile-beam\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(75, "\r\n\r\n            ");

            // Right column: quizzes, chapters, points, badges and chapter list
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "col-sm-12 col-md-8 px-2 mt-2 mt-md-0");
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "course-info-right bg-light d-flex flex-row flex-wrap h-25 mb-3 rounded justify-content-between px-5");

            // The whole quiz block is left out when there are no questions, so
            // calculateCorrectValue is only called when TotalQuestions is above zero.
            if (CourseStatisticsVM.TotalQuestions > 0)
            {
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "correct-quizzes d-flex flex-column justify-content-center align-items-center px-1 col-12 col-md-6");
                builder.OpenElement(82, "h6");
                builder.AddAttribute(83, "class", "mb-2");
                builder.AddContent(84, Localizer["Quizzes answered"].Value);
                builder.AddContent(85, ": ");
                builder.AddContent(86, CourseStatisticsVM.answeredQuestions);
                builder.CloseElement();
                builder.AddMarkupContent(87, "\r\n                            ");
                builder.OpenElement(88, "h6");
                builder.AddAttribute(89, "class", "mb-0 mt-2");
                builder.AddContent(90, Localizer["Correct so far"].Value);
                builder.AddContent(91, ": ");
                builder.AddContent(92, CourseStatisticsVM.totalCorrect);
                builder.AddContent(93, " (");
                builder.AddContent(94, Localizer["Score"].Value);
                builder.AddContent(95, ": ");
                // The score is whatever calculateCorrectValue returns, followed by a literal
                // percent sign.
                builder.AddContent(96, CourseStatisticsVM.calculateCorrectValue());
                builder.AddContent(97, "%)");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "d-flex flex-column justify-content-center align-items-center px-1 col-12 col-md-6");
            builder.OpenElement(100, "h5");
            builder.AddAttribute(101, "class", "mb-4 mt-3 mt-md-0");
            builder.AddContent(102, Localizer["Finished Chapters"].Value);
            builder.AddContent(103, ":");
            builder.CloseElement();
            builder.AddMarkupContent(104, "\r\n                        ");
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "award-icons d-flex align-self-center");
            // Each CourseChapters entry pairs a chapter key with a two-number value, and the same
            // Item1 and Item2 serve as progress value and maximum in the chapter list below. A
            // chapter counts as finished only when they are equal: 3 and 3 gives a completed icon,
            // 2 and 3 an uncompleted one, and 0 and 0 also counts as completed.
            foreach (var chapter in CourseStatisticsVM.CourseChapters)
            {
                if (chapter.Value.Item1 == chapter.Value.Item2)
                {
                    builder.AddMarkupContent(107, "<i class=\"fas fa-award fa-2x completed mx-2\"></i>");
                }
                else
                {
                    builder.AddMarkupContent(108, "<i class=\"fas fa-award fa-2x uncompleted mx-2\"></i>");
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(109, "\r\n                ");

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "course-info-right bg-light d-flex flex-row flex-wrap h-25 mb-3 rounded justify-content-between px-5");
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "d-flex flex-column justify-content-center align-items-center px-1 col-12 col-md-6");
            // The Points heading is emitted as a static markup string, unlike the localized
            // headings around it.
            builder.AddMarkupContent(114, "<h5 class=\"mb-4 mt-3 mt-md-0\">Points</h5>\r\n                        ");
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "award-icons d-flex align-self-center");
            builder.OpenElement(117, "h5");
            builder.AddAttribute(118, "class", "mb-0 mt-2");
            // Points come from UserDetailsDto, which, unlike UserCourseDto.Course, is not
            // null-checked before this read.
            builder.AddContent(119, CourseStatisticsVM.UserDetailsDto.Points);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(120, "\r\n\r\n                    ");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "d-flex flex-column justify-content-center align-items-center px-1 col-12 col-md-6");
            builder.AddMarkupContent(123, "<h5 class=\"mb-4 mt-3 mt-md-0\">Badges</h5>\r\n                        ");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "award-icons d-flex align-self-center");
            // With at least one badge, each gets an award icon whose inline style comes from
            // looking up its BadgeName in BadgeColorStyles.InlineStyles. Every badge name shown
            // must therefore have an entry there. With no badges, a plain text message is shown
            // instead.
            if (CourseStatisticsVM.Badges.Any())
            {
                foreach (UserBadgeDto badge in CourseStatisticsVM.Badges)
                {
                    string badgeStyle = BadgeColorStyles.InlineStyles[badge.BadgeName];
                    builder.OpenElement(126, "i");
                    builder.AddAttribute(127, "class", "fas fa-award fa-2x mx-2");
                    builder.AddAttribute(128, "style", badgeStyle);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(129, "<h5 class=\"mb-0 mt-2\">There are no redeemed badges</h5>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(130, "\r\n                ");

            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "course-info-right bg-light d-flex flex-column h-75 mt-3 rounded");
            // An empty chapter collection shows a loader instead of an empty list, so a course
            // whose chapters come back empty keeps showing the Loading Chapters indicator; the
            // finished-chapters row above then shows no icons.
            if (CourseStatisticsVM.CourseChapters.Count == 0)
            {
                builder.OpenComponent<Loader>(133);
                builder.AddAttribute(134, "LoadingText", Localizer["Loading Chapters"].Value);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(135, "h3");
                builder.AddContent(136, Localizer["Chapters"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(137, "\r\n                        ");
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "course-list d-flex flex-column");
                foreach (var courseChapter in CourseStatisticsVM.CourseChapters)
                {
                    builder.OpenElement(140, "div");
                    builder.AddAttribute(141, "class");
                    builder.OpenElement(142, "a");
                    // Each foreach iteration has its own courseChapter variable in C#, so every
                    // link's lambda navigates to its own chapter's CourseNodeId rather than the
                    // last one in the loop.
                    builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseStatisticsVM.NavigateToNode(courseChapter.Key.CourseNodeId)));
                    builder.AddAttribute(144, "class", "chapter-link text-decoration-none py-2 h-100");
                    // The anchor has no href, so tabindex 0 is what makes it reachable by keyboard
                    // focus.
                    builder.AddAttribute(145, "tabindex", "0");
                    builder.OpenElement(146, "div");
                    builder.AddAttribute(147, "class", "d-flex flex-row mb-3");
                    builder.OpenElement(148, "div");
                    builder.AddAttribute(149, "class", "col-3 me-5");
                    builder.OpenElement(150, "div");
                    builder.OpenComponent<TelerikProgressBar>(151);
                    builder.AddAttribute(152, "Class", "progressBar w-100");
                    // Value and Max come straight from the chapter's pair, for example 2 of 5
                    // fills the bar to 40 percent; the label is hidden, so only the bar and the
                    // chapter title show.
                    builder.AddAttribute(153, "Value", (double)courseChapter.Value.Item1);
                    builder.AddAttribute(154, "Max", (double)courseChapter.Value.Item2);
                    builder.AddAttribute(155, "ChildContent", new RenderFragment(progressBuilder =>
                    {
                        progressBuilder.OpenComponent<ProgressBarLabel>(156);
                        progressBuilder.AddAttribute(157, "Visible", false);
                        progressBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(158, "\r\n                                            ");
                    builder.OpenElement(159, "div");
                    builder.AddAttribute(160, "class", "col-9");
                    builder.AddContent(161, courseChapter.Key.Title);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "d-flex flex-column");
            builder.OpenElement(164, "button");
            builder.AddAttribute(165, "class", "btn btn-sm btn-secondary align-self-end");
            // Creating the callback with this as receiver makes Blazor re-render the component
            // after startCourse runs, so any view model state it changes shows up on the page.
            builder.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseStatisticsVM.startCourse()));
            builder.AddContent(167, Localizer["Start Course"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs once per component instance, before OnParametersSetAsync on the first load. The
        /// route values and authentication task go to the view model, which carries the loading
        /// state BuildRenderTree checks first.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            title = Localizer["Statistics"];

            try
            {
                await CourseStatisticsVM.InitializeViewModel(courseId, groupId, AuthenticationState);
            }
            catch (AccessTokenNotAvailableException ex)
            {
                ex.Redirect();
            }
        }

        /// <summary>
        /// Runs after initialization and again whenever route parameters change on the same
        /// component instance. For example, moving from /courses/5/statistics to
        /// /courses/5/statistics/2 skips OnInitializedAsync, and only this call passes the new
        /// groupId on.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Unlike initialization, this call has no handler for a missing access token, so such
            // an exception here propagates to Blazor.
            await CourseStatisticsVM.ParametersSetViewModel(courseId, groupId, AuthenticationState);

            await base.OnParametersSetAsync();
        }
    }
}

#pragma warning restore 1591
