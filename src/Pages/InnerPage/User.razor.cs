/*
 * Renders the signed-in user's enrolled-courses page and, on first load, prepares the view model
 * and records the user's login. OnInitializedAsync sets the localized title and awaits
 * UserVM.InitializeViewModel with the cascaded authentication state. It then reads the numeric
 * user id from the "extension_MarvinUserId" claim and passes it to
 * UserCourseApi.UpdateLastLoginDate; any failure on that path ends in a redirect to login.
 * BuildRenderTree reads UserVM.IsLoading and UserVM.UserCourses on every render. It shows a loader
 * while loading, and otherwise one card per course whose layout depends on where CurrentTime falls
 * against EnrollStart and EnrollEnd. The title field is the state shared between the two methods.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Serilog;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using System.Linq;
using System.Security.Claims;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// Serves the /user route inside BigPageLayout. The claim read in OnInitializedAsync expects a
    /// signed-in principal, and when it is missing the catch blocks send the user to login.
    /// </summary>
    [Authorize]
    [Route("/user")]
    [Layout(typeof(BigPageLayout))]
    public class User : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Inject]
        private APIServices.Interfaces.IUserCourseApi UserCourseApi { get; set; }
        [Inject]
        private IUserViewModel UserVM { get; set; }
        [Inject]
        private IStringLocalizer<User> Localizer { get; set; }
        /// <summary>
        /// Passed as a task to InitializeViewModel and also awaited directly in OnInitializedAsync
        /// to read the user's claims.
        /// </summary>
        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationState
        { get; set; }
        /// <summary>
        /// Localized page title, read by both the PageTitle content and the h3 heading. It is
        /// assigned before the first await in OnInitializedAsync, so it is already set when the
        /// first render runs and the Localizer lookup for the heading is never given null.
        /// </summary>
        private string title;

        /// <summary>
        /// Renders by hand what Razor markup would otherwise generate. Sequence numbers must stay
        /// fixed for each source position, because the renderer diffs by them. Each course branch
        /// uses its own number range (18–59, 60–100, 101–135, 136–196), so switching a course
        /// between branches gives different frames rather than wrongly matched ones. When adding
        /// output, use new numbers and do not reuse or reorder existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The child content lambda reads title when the fragment runs, so the head title
            // always shows the field's value as of the latest render.
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, title);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            builder.OpenComponent<NavBarMain>(4);
            builder.CloseComponent();

            // While loading, only the title, nav bar and loader are emitted. The method returns
            // before the page div is opened, so the three closing calls at the end are skipped
            // together with their matching opens.
            if (UserVM.IsLoading)
            {
                builder.OpenComponent<Loader>(5);
                builder.AddComponentParameter(6, "LoadingText", Localizer["Loading user"].Value);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "justify-content-center");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row user-page justify-content-center h-100");
            builder.OpenComponent<SideBar>(11);
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\r\n            ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-sm-12 col-md-9 col-lg-9 px-2");
            builder.OpenElement(15, "h3");
            builder.AddAttribute(16, "class", "mt-2 mb-0 p-3");
            // title already holds localized text, and that text is looked up again here as a key.
            builder.AddContent(17, Localizer[title].Value);
            builder.CloseElement();

            // Each course lands in exactly one branch, tested in order: before EnrollStart, after
            // a set EnrollEnd, no EnrollEnd, and otherwise open within its window. Example: with
            // EnrollStart at hour 0, EnrollEnd at hour 100 and CurrentTime at hour 25, the first
            // two tests are false, EnrollEnd has a value, and the last branch is chosen.
            foreach (UserCourseDto userCourse in UserVM.UserCourses)
            {
                // A course that has not started yet may still have no end date, which is why
                // availability is tested inside this branch.
                if (userCourse.CurrentTime < userCourse.EnrollStart)
                {
                    // Course has not started yet
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "course-link-disabled rounded shadow mt-3");
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "d-flex flex-row align-items-center justify-content-between");
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "col-2");
                    builder.OpenElement(24, "img");
                    builder.AddAttribute(25, "src", userCourse.Course.CourseImageUrl);
                    builder.AddAttribute(26, "class", "course-small-img figure-img img-fluid rounded");
                    builder.AddAttribute(27, "alt", "Course image");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(28, "\r\n                                ");
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "col-5 ps-2");
                    builder.OpenElement(31, "h4");
                    builder.AddContent(32, userCourse.Course.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(33, "\r\n                                    ");
                    // AddContent HTML-encodes LongDescription, so any markup in it shows as
                    // literal text. The AddMarkupContent calls around it insert their fixed HTML
                    // unencoded.
                    builder.AddContent(34, userCourse.Course.LongDescription);
                    builder.AddMarkupContent(35, "\r\n                                    <div class=\"margin-b-24\"></div>\r\n                                    ");
                    builder.OpenElement(36, "table");
                    builder.AddMarkupContent(37, "<tr><td class=\"pe-3\">Duration</td>\r\n                                            <td class=\"pe-3\">Availability</td></tr>\r\n                                        ");
                    builder.OpenElement(38, "tr");
                    builder.OpenElement(39, "td");
                    // The whole hours of the parsed TimeSpan: "1.02:30:00" shows 26. TimeSpan.Parse
                    // throws on a null or badly formatted ExpectedDuration, which stops the render.
                    builder.AddContent(40, (int)TimeSpan.Parse(userCourse.Course.ExpectedDuration).TotalHours);
                    builder.AddContent(41, " Hours");
                    builder.CloseElement();
                    builder.AddMarkupContent(42, "\r\n                                            ");
                    builder.OpenElement(43, "td");
                    if (userCourse.EnrollEnd.HasValue)
                    {
                        builder.OpenElement(44, "b");
                        builder.AddAttribute(45, "class", "till-text");
                        builder.AddContent(46, "Till ");
                        // Prints the day, the full month name in the current culture and a
                        // four-digit year.
                        builder.AddContent(47, userCourse.EnrollEnd.Value.ToString("dd MMMM yyyy"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(48, "<b class=\"till-text\">Perpetual</b>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(49, "\r\n                                ");
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "col-5 ps-3 d-flex flex-column align-items-center justify-content-center");
                    builder.OpenElement(52, "h6");
                    builder.AddAttribute(53, "class", "mb-2");
                    builder.AddContent(54, Localizer["Course begins"].Value);
                    builder.AddContent(55, ":");
                    builder.CloseElement();
                    builder.AddMarkupContent(56, "\r\n                                    ");
                    builder.OpenElement(57, "p");
                    builder.AddAttribute(58, "class", "course-date mb-0");
                    // In a custom .NET format, "/" is replaced by the current culture's date
                    // separator, so the printed separator can vary with culture.
                    builder.AddContent(59, userCourse.EnrollStart.ToString("dd/MM/yy HH:mm"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (userCourse.CurrentTime > userCourse.EnrollEnd)
                {
                    // Enrolment has closed
                    builder.OpenElement(60, "div");
                    // Reached only when EnrollEnd has a value earlier than CurrentTime. The lifted
                    // > comparison yields false for a null EnrollEnd, so a perpetual course never
                    // lands here.
                    builder.AddAttribute(61, "class", "course-link-disabled rounded shadow mt-3");
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "row mt-2 mb-1 p-4");
                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "d-flex flex-row align-items-center justify-content-between mt-3");
                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "class", "col-2");
                    builder.OpenElement(68, "img");
                    builder.AddAttribute(69, "src", userCourse.Course.CourseImageUrl);
                    builder.AddAttribute(70, "class", "course-small-img figure-img img-fluid rounded");
                    builder.AddAttribute(71, "alt", "Course image");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\r\n                                    ");
                    builder.OpenElement(73, "div");
                    builder.AddAttribute(74, "class", "col-5 ps-2");
                    builder.OpenElement(75, "h4");
                    builder.AddContent(76, userCourse.Course.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(77, "\r\n                                        ");
                    builder.AddContent(78, userCourse.Course.LongDescription);
                    builder.AddMarkupContent(79, "\r\n                                        ");
                    builder.OpenElement(80, "table");
                    builder.AddMarkupContent(81, "<tr><td class=\"pe-3\">Duration</td>\r\n                                                <td class=\"pe-3\">Availability</td></tr>\r\n                                            ");
                    builder.OpenElement(82, "tr");
                    builder.OpenElement(83, "td");
                    // Same whole-hour duration and the same parse rules as the not-started branch.
                    builder.AddContent(84, (int)TimeSpan.Parse(userCourse.Course.ExpectedDuration).TotalHours);
                    builder.AddContent(85, " Hours");
                    builder.CloseElement();
                    builder.AddMarkupContent(86, "\r\n                                                ");
                    // Here availability is a fixed cell added as one markup block, not a computed
                    // "Till" date.
                    builder.AddMarkupContent(87, "<td><b class=\"till-text\">Not available at the moment</b></td>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(88, "\r\n                                    ");
                    builder.OpenElement(89, "div");
                    builder.AddAttribute(90, "class", "col-5 ps-3 d-flex flex-column justify-content-center align-items-center");
                    builder.OpenElement(91, "p");
                    builder.AddAttribute(92, "class", "course-date mb-2");
                    builder.AddContent(93, Localizer["Closed"].Value);
                    builder.AddContent(94, ": ");
                    // The null-conditional never yields null here, because this branch is entered
                    // only when EnrollEnd is set.
                    builder.AddContent(95, userCourse.EnrollEnd?.ToString("dd/MM/yy HH:mm"));
                    builder.CloseElement();
                    builder.AddMarkupContent(96, "\r\n                                        ");
                    builder.OpenElement(97, "button");
                    builder.AddAttribute(98, "class", "btn btn-lg btn-secondary");
                    // The foreach variable is fresh on each iteration, so each button's lambda
                    // sends its own course. Creating the callback with this as receiver makes the
                    // component re-render after the handler completes.
                    builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UserVM.SendLocalEmail(userCourse)));
                    builder.AddContent(100, Localizer["Request extension"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (!userCourse.EnrollEnd.HasValue)
                {
                    // Perpetual course
                    builder.OpenElement(101, "div");
                    // Reached when CurrentTime is at or after EnrollStart and EnrollEnd is null.
                    builder.AddAttribute(102, "class", "rounded bg-light shadow ");
                    builder.OpenElement(103, "div");
                    builder.AddAttribute(104, "class", "row mt-2 mb-1 p-4");
                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "d-flex flex-row align-items-center justify-content-between text-decoration-none");
                    builder.OpenElement(107, "div");
                    builder.AddAttribute(108, "class", "col-2");
                    builder.OpenElement(109, "img");
                    builder.AddAttribute(110, "src", userCourse.Course.CourseImageUrl);
                    builder.AddAttribute(111, "class", "course-small-img figure-img img-fluid rounded");
                    builder.AddAttribute(112, "alt", "Course image");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(113, "\r\n                                    ");
                    builder.OpenElement(114, "div");
                    builder.AddAttribute(115, "class", "col-5 ps-2");
                    builder.OpenElement(116, "h4");
                    builder.AddContent(117, userCourse.Course.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(118, "\r\n                                        ");
                    builder.AddContent(119, userCourse.Course.LongDescription);
                    builder.AddMarkupContent(120, "\r\n                                        <div class=\"margin-b-24\"></div>\r\n                                        ");
                    builder.AddMarkupContent(121, "<span class=\"dark-gunmetal-4 poppins type-content-size\">Availability</span>\r\n                                        ");
                    builder.AddMarkupContent(122, "<div><span class=\"background-royal-orange-6 poppins b-radius-16 type-content-size\" style=\"padding: 4px 16px;\"><strong>Perpetual</strong></span></div>");
                    builder.CloseElement();
                    builder.AddMarkupContent(123, "\r\n                                    ");
                    builder.OpenElement(124, "div");
                    builder.AddAttribute(125, "class", "col-5 ps-3 d-flex flex-column align-items-end");
                    builder.OpenElement(126, "div");
                    builder.AddAttribute(127, "class", "p-2 ");
                    builder.OpenElement(128, "a");
                    builder.AddAttribute(129, "class", "background-ocean-green b-radius-20");
                    builder.AddAttribute(130, "style", "padding: 10px 32px;text-decoration: none;");
                    // The link target is whatever URL OpenCourseStatistics returns for the course
                    // and group ids. The open-course branch builds its link with the same call.
                    builder.AddAttribute(131, "href", UserVM.OpenCourseStatistics(userCourse.Course.CourseId, userCourse.GroupId));
                    builder.OpenElement(132, "strong");
                    builder.AddAttribute(133, "style", "font-size: 16px;");
                    builder.AddAttribute(134, "class", "poppins");
                    builder.AddContent(135, Localizer["Continue learning"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // Open course with an end date
                    builder.OpenElement(136, "div");
                    // Reached when EnrollEnd is set and EnrollStart <= CurrentTime <= EnrollEnd,
                    // so the EnrollEnd.Value reads below cannot throw.
                    builder.AddAttribute(137, "class", "rounded shadow ");
                    builder.OpenElement(138, "div");
                    builder.AddAttribute(139, "class", "row mt-2 mb-1 p-4");
                    // In this branch the whole card is the link, whereas the perpetual branch
                    // links only its button.
                    builder.OpenElement(140, "a");
                    builder.AddAttribute(141, "href", UserVM.OpenCourseStatistics(userCourse.Course.CourseId, userCourse.GroupId));
                    builder.AddAttribute(142, "class", "course-link-active d-flex flex-row align-items-center justify-content-between text-decoration-none mt-3");
                    builder.OpenElement(143, "div");
                    builder.AddAttribute(144, "class", "col-2");
                    builder.OpenElement(145, "img");
                    builder.AddAttribute(146, "src", userCourse.Course.CourseImageUrl);
                    builder.AddAttribute(147, "class", "course-small-img figure-img img-fluid rounded");
                    builder.AddAttribute(148, "alt", "Course image");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(149, "\r\n                                    ");
                    builder.OpenElement(150, "div");
                    builder.AddAttribute(151, "class", "col-5 ps-2");
                    builder.OpenElement(152, "h4");
                    builder.AddContent(153, userCourse.Course.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(154, "\r\n                                        ");
                    builder.AddContent(155, userCourse.Course.LongDescription);
                    builder.AddMarkupContent(156, "\r\n                                        <div class=\"margin-b-24\"></div>\r\n                                        ");
                    builder.OpenElement(157, "table");
                    builder.AddMarkupContent(158, "<tr><td class=\"pe-3\">Duration</td>\r\n                                                <td class=\"pe-3\">Availability</td></tr>\r\n                                            ");
                    builder.OpenElement(159, "tr");
                    builder.OpenElement(160, "td");
                    builder.AddContent(161, (int)TimeSpan.Parse(userCourse.Course.ExpectedDuration).TotalHours);
                    builder.AddContent(162, " Hours");
                    builder.CloseElement();
                    // Sequence 196 sits outside the ascending order of this branch but is unique
                    // within it, so keep it unchanged.
                    builder.OpenElement(196, "td");
                    if (userCourse.EnrollEnd.HasValue)
                    {
                        builder.OpenElement(163, "b");
                        builder.AddAttribute(164, "class", "till-text");
                        builder.AddContent(165, "Till ");
                        builder.AddContent(166, userCourse.EnrollEnd.Value.ToString("dd MMMM yyyy"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(167, "<b class=\"till-text\">Perpetual</b>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(168, "\r\n                                    ");
                    builder.OpenElement(169, "div");
                    builder.AddAttribute(170, "class", "col-5 ps-3 d-flex flex-column");
                    builder.OpenElement(171, "h6");
                    builder.AddAttribute(172, "class", "mb-0");
                    builder.AddContent(173, Localizer["Course lifespan"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(174, "\r\n                                        ");
                    builder.OpenComponent<TelerikProgressBar>(175);
                    builder.AddComponentParameter(176, "Class", "progressBar w-100 my-2");
                    // Progress is elapsed hours over total hours. Example: EnrollStart at hour 0,
                    // EnrollEnd at hour 100 and CurrentTime at hour 25 give Value 25 and Max 100,
                    // a quarter-filled bar. Because this branch keeps CurrentTime between the two
                    // bounds, Value stays within 0..Max.
                    builder.AddComponentParameter(177, "Value", (userCourse.CurrentTime - userCourse.EnrollStart).TotalHours);
                    builder.AddComponentParameter(178, "Max", (userCourse.EnrollEnd.Value - userCourse.EnrollStart).TotalHours);
                    builder.AddComponentParameter(179, "ChildContent", (RenderFragment)(progressBuilder =>
                    {
                        // Hides the bar's built-in text label so only the fill is shown.
                        progressBuilder.OpenComponent<ProgressBarLabel>(180);
                        progressBuilder.AddComponentParameter(181, "Visible", false);
                        progressBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(182, "\r\n                                        ");
                    builder.OpenElement(183, "div");
                    builder.AddAttribute(184, "class", "d-flex flex-row justify-content-between");
                    builder.OpenElement(185, "p");
                    builder.AddAttribute(186, "class", "course-date mb-0");
                    builder.AddContent(187, Localizer["Opened"].Value);
                    builder.AddContent(188, ": ");
                    builder.AddContent(189, userCourse.EnrollStart.ToString("dd/MM/yy HH:mm"));
                    builder.CloseElement();
                    builder.AddMarkupContent(190, "\r\n                                            ");
                    builder.OpenElement(191, "p");
                    builder.AddAttribute(192, "class", "course-date mb-0");
                    builder.AddContent(193, Localizer["Closes"].Value);
                    builder.AddContent(194, ": ");
                    builder.AddContent(195, userCourse.EnrollEnd?.ToString("dd/MM/yy HH:mm"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // Close, in order, the column, row and outer div opened before the loop. They must
            // match those three opens exactly, or the render tree is unbalanced.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Set before the first await because Blazor can render as soon as this method yields.
            // The LocalizedString converts implicitly to its text.
            title = Localizer["Enrolled Courses"];
            try
            {
                // Runs first. UpdateLastLoginDate is reached only if this call and the claim parse
                // both succeed.
                await UserVM.InitializeViewModel(AuthenticationState);
                AuthenticationState authState = await AuthenticationState;
                // The claim type must match exactly. If the claim is absent, FirstOrDefault
                // returns null and .Value throws NullReferenceException, and int.Parse throws on
                // non-numeric text. The general catch below handles both cases and leads to login.
                int MarvinUserId = int.Parse(authState.User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId").Value);
                await UserCourseApi.UpdateLastLoginDate(MarvinUserId);

            }
            catch (AccessTokenNotAvailableException ex)
            {
                // Navigates to the interactive sign-in URL carried by the exception, so the user
                // can obtain a token and come back.
                ex.Redirect();
            }
            catch (UnauthorizedAccessException ex)
            {
                // The catches run from specific to general, and C# rejects a catch placed after a
                // more general one, so the Exception catch must stay last. Every case except a
                // missing token ends in the same session clear and login redirect.
                await HandleUnauthorizedAccessAsync();
            }
            catch (HttpRequestException ex)
            {
                await HandleUnauthorizedAccessAsync();
            }
            catch (Exception ex)
            {
                await HandleUnauthorizedAccessAsync();
            }
        }
        protected override void OnParametersSet()
        {
        }

        protected async Task HandleUnauthorizedAccessAsync()
        {
            // Awaited before navigating so the JavaScript function named clearSessionStorage
            // finishes first. If the call throws, for instance because no such function is
            // defined, the navigation below does not happen.
            await JSRuntime.InvokeVoidAsync("clearSessionStorage");
            // The path is resolved against the app's base URI. forceLoad false keeps navigation
            // inside the client-side router instead of reloading the page.
            NavigationManager.NavigateTo("authentication/login", forceLoad: false);
        }
    }
}
