/*
 * Renders the signed-in user's course management page by building the Blazor render tree by hand,
 * and hands all data and actions to the injected course editor view model. On initialization it
 * sets the page title and asks the view model to load, passing the cascaded authentication state,
 * and redirects if no access token is available. While the view model's course list is null it
 * shows a loader, shows a warning when the list is empty, and otherwise renders one collapsible
 * card per course with synchronize, edit, export and delete buttons. Two notifications, a busy
 * window and a delete confirmation window follow the list, and their visibility flags and
 * component references live on the view model, so the view model drives them. The difficulty
 * chosen in any card is held in one component field shared by every card.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// Authorize makes the router require an authenticated user before this page renders, Route
    /// maps "/User/Course/" here, and this Layout attribute picks the layout for this page.
    /// </summary>
    [Authorize]
    [Layout(typeof(BigPageLayout))]
    [Route("/User/Course/")]
    public class UserCourseEditor : ComponentBase
    {
        /// <summary>
        /// Cascaded from an authentication state provider higher in the tree, and handed unawaited
        /// to the view model in OnInitializedAsync.
        /// </summary>
        [CascadingParameter]
        public Task<AuthenticationState> AuthenticationState { get; set; }

        /// <summary>
        /// Holds the course list, dialog flags, progress values and every click handler used below;
        /// each render reads it, and window VisibleChanged callbacks write back into it.
        /// </summary>
        [Inject] private ICourseEditorViewModel CourseEditorVM { get; set; }
        [Inject] private IJSRuntime js { get; set; }

        [Inject] private IStringLocalizer<UserCourseEditor> Localizer { get; set; }

        #region FIELDS
        /// <summary>
        /// Assigned before the first await in OnInitializedAsync, so it is already set when the
        /// first render runs while the view model is still loading.
        /// </summary>
        private string title;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// One value for the whole page, starting at Medium: every card's drop-down shows it, and
        /// any card's Synchronize button sends it.
        /// </summary>
        int selectedVariantContentValue { get; set; } = (int)ContentVariantValues.Medium;

        /// <summary>
        /// Row type for the Telerik drop-down, which reads these properties by the names passed as
        /// TextField and ValueField, so renaming a property also means changing those strings.
        /// </summary>
        public class DifficultyLevel
        {
            public int ContentVariantValue { get; set; }
            public string ContentVariantName { get; set; }
        }

        /// <summary>
        /// Three fixed options that map display names to ContentVariantValues as ints. The names
        /// are shown as written, not through the localizer.
        /// </summary>
        IEnumerable<DifficultyLevel> difficultyLevels = new List<DifficultyLevel>()
        {
            new DifficultyLevel { ContentVariantName = "Simple", ContentVariantValue = (int)ContentVariantValues.Easy },
            new DifficultyLevel { ContentVariantName = "Normal", ContentVariantValue = (int)ContentVariantValues.Medium },
            new DifficultyLevel { ContentVariantName = "Difficult", ContentVariantValue = (int)ContentVariantValues.Hard }
        };
        #endregion

        /// <summary>
        /// Builds the page title, the main navigation, then a row holding the sidebar and a column
        /// with the heading, the add button and the course list, followed by the overlay
        /// components. Sequence numbers are fixed literals so Blazor's diff can match frames
        /// between renders, so keep each number tied to its call when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle takes its text as child content, so the title is wrapped in a
            // RenderFragment rather than passed as a plain parameter.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            builder.OpenComponent<NavBarMain>(4);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row justify-content-center h-100");
            builder.OpenComponent<SideBar>(8);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\r\n    ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-sm");
            builder.OpenElement(12, "h1");
            builder.AddAttribute(13, "class", "text-center");
            builder.AddContent(14, Localizer["My Courses"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "d-flex justify-content-end mb-3 gap-2 w-100");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "btn btn-sm btn-secondary me-1");
            // Created with this component as receiver, so ComponentBase re-renders the page after
            // the handler runs, and again after its task completes if it returns one.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseEditorVM.addCourse()));
            builder.AddMarkupContent(22, "<i class=\"fas fa-plus text-light\"></i>");
            builder.AddContent(23, Localizer["Add a new course"].Value);
            builder.CloseElement();
            builder.CloseElement();

            RenderCourseList(builder);

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(107, "\r\n\r\n\r\n\r\n");

            // Rendered after the layout div has closed, so the notifications and windows sit
            // outside the course column.
            RenderNotifications(builder);
            RenderBusyWindow(builder);
            RenderDeleteWindow(builder);
        }

        /// <summary>
        /// Null is checked before Count: null means the courses are not loaded yet, and calling
        /// Count on it would throw, while an empty list means loading finished with no courses.
        /// </summary>
        private void RenderCourseList(RenderTreeBuilder builder)
        {
            if (CourseEditorVM.apiCourses == null)
            {
                builder.OpenComponent<Loader>(24);
                builder.AddComponentParameter(25, "LoadingText", Localizer["Loading courses"].Value);
                builder.CloseComponent();
                return;
            }

            if (CourseEditorVM.apiCourses.Count == 0)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "alert alert-warning");
                builder.AddAttribute(28, "role", "alert");
                builder.AddContent(29, Localizer["You are not signed in any courses yet"].Value);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "id", "courses");
            builder.AddAttribute(32, "class", "col w-100");
            // No key is set on the cards, so between renders Blazor matches them by position in
            // the view model's list.
            foreach (CourseDto course in CourseEditorVM.apiCourses)
            {
                RenderCourse(builder, course);
            }
            builder.CloseElement();
        }

        private void RenderCourse(RenderTreeBuilder builder, CourseDto course)
        {
            // Gives each card a distinct element id, for example CourseId 42 gives "course-42",
            // and the Expand button targets it as "#course-42".
            string collapseId = "course-" + course.CourseId.ToString();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "row mt-2 mb-1 rounded bg-light shadow");

            builder.OpenElement(35, "a");
            // The foreach variable is a fresh variable on each iteration, so each card's closures
            // keep their own course rather than the last one.
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await CourseEditorVM.goToCourse(course.CourseId)));
            builder.AddAttribute(37, "class", "card-link col-sm");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "row");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "rounded-2 col-sm-4 p-3");
            builder.OpenElement(42, "img");
            // The image URL comes from the view model for each course, not from a field read here.
            builder.AddAttribute(43, "src", CourseEditorVM.getCourseImage(course));
            builder.AddAttribute(44, "class", "figure-img img-fluid rounded");
            builder.AddAttribute(45, "alt", "courseImage");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n                                    ");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "col-sm card-title align-self-center");
            builder.OpenElement(49, "h4");
            builder.AddContent(50, course.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n                            ");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col my-2 align-self-center text-end mx-2");
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "class", "btn btn-secondary");
            builder.AddAttribute(56, "type", "button");
            // Expand and collapse are handled in the browser through Bootstrap's data attributes,
            // and no field in this component tracks whether a card is open.
            builder.AddAttribute(57, "data-bs-toggle", "collapse");
            builder.AddAttribute(58, "data-bs-target", "#" + collapseId);
            builder.AddAttribute(59, "aria-expanded", "false");
            builder.AddAttribute(60, "aria-controls", collapseId);
            builder.AddContent(61, Localizer["Expand"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n                        ");

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "collapse");
            builder.AddAttribute(65, "id", collapseId);
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "row collapsed-course-info rounded-bottom");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "col-sm-7 align-self-center px-3");
            builder.AddContent(70, course.ShortDescription);
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                                ");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "col-sm-5 d-flex align-self-center justify-content-end");

            builder.OpenElement(74, "div");
            // The item type is DifficultyLevel and the bound value type is int, which matches
            // ContentVariantValue and the shared selectedVariantContentValue.
            builder.OpenComponent<TelerikDropDownList<DifficultyLevel, int>>(75);
            builder.AddComponentParameter(76, "Data", difficultyLevels);
            builder.AddComponentParameter(77, "TextField", "ContentVariantName");
            builder.AddComponentParameter(78, "ValueField", "ContentVariantValue");
            builder.AddComponentParameter(79, "Value", selectedVariantContentValue);
            // Writing the new value back to the shared field completes the two-way binding.
            // Without this callback the drop-down would snap back to the old value on the next
            // render.
            builder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { selectedVariantContentValue = value; }));
            // Gives the Telerik component an expression that identifies the bound value, which it
            // expects alongside Value and ValueChanged.
            builder.AddComponentParameter(81, "ValueExpression", (Expression<Func<int>>)(() => selectedVariantContentValue));
            builder.CloseComponent();
            builder.AddMarkupContent(82, "\r\n                                        ");
            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "class", "btn btn-sm btn-secondary me-1");
            // The field is read when the button is clicked, not when the card is rendered, so the
            // level sent is the one selected at click time. With the default it sends
            // (int)ContentVariantValues.Medium.
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CourseEditorVM.SynchronizeCourse(course.CourseId, selectedVariantContentValue)));
            builder.AddMarkupContent(86, "<i class=\"fas fa-sync text-light\"></i>Synchronize\r\n                                        ");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(87, "\r\n                                    ");

            builder.OpenElement(88, "button");
            builder.AddAttribute(89, "class", "btn btn-sm btn-secondary me-1");
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CourseEditorVM.editCourse(course)));
            builder.AddMarkupContent(91, "<i class=\"fas fa-edit text-light\"></i>");
            builder.AddContent(92, Localizer["Edit"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(93, "\r\n                                    ");

            builder.OpenElement(94, "div");
            builder.OpenElement(95, "button");
            builder.AddAttribute(96, "class", "btn btn-sm btn-secondary me-1");
            // StateHasChanged is passed in so the view model can ask this component to re-render
            // from within the export.
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CourseEditorVM.ExportCourse(course.CourseId, StateHasChanged)));
            builder.AddMarkupContent(98, "<i class=\"fas fa-file-export text-light\"></i>");
            builder.AddContent(99, Localizer["Export"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(100, "\r\n                                    ");

            builder.OpenElement(101, "div");
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "class", "btn btn-sm btn-danger");
            // Only opens the confirmation window. ConfirmDelete is later called with no course, so
            // which course gets deleted depends on what the view model keeps from this call.
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => CourseEditorVM.DeleteCourseModal(course)));
            builder.AddMarkupContent(105, "<i class=\"fas fa-trash-alt\"></i>");
            builder.AddContent(106, Localizer["Delete"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Each reference capture stores the rendered TelerikNotification instance on the view
        /// model, so the view model can show messages through it. The properties are not set until
        /// this first render has produced the components.
        /// </summary>
        private void RenderNotifications(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikNotification>(108);
            builder.AddComponentParameter(109, "Class", "telerik-notification");
            builder.AddComponentReferenceCapture(110, reference => CourseEditorVM.UpdateCourseNotificationRef = (TelerikNotification)reference);
            builder.CloseComponent();
            builder.AddMarkupContent(111, "\r\n");
            builder.OpenComponent<TelerikNotification>(112);
            builder.AddComponentParameter(113, "Class", "demo-notification");
            builder.AddComponentReferenceCapture(114, reference => CourseEditorVM.ImportNotificationRef = (TelerikNotification)reference);
            builder.CloseComponent();
            builder.AddMarkupContent(115, "\r\n\r\n");
        }

        /// <summary>
        /// A modal, centered 500 by 300 window shown while IsBusyWorking is true. Both the window's
        /// own VisibleChanged and the Close action clear the flag, which hides it on the next
        /// render.
        /// </summary>
        private void RenderBusyWindow(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(116);
            builder.AddComponentParameter(117, "Class", "demo-window");
            builder.AddComponentParameter(118, "Width", "500px");
            builder.AddComponentParameter(119, "Height", "300px");
            builder.AddComponentParameter(120, "Centered", true);
            builder.AddComponentParameter(121, "Modal", true);
            builder.AddComponentParameter(122, "Visible", CourseEditorVM.IsBusyWorking);
            builder.AddComponentParameter(123, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => { CourseEditorVM.IsBusyWorking = visible; }));
            builder.AddAttribute(124, "WindowTitle", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddMarkupContent(125, "<strong>Creating data</strong>");
            }));
            builder.AddAttribute(126, "WindowActions", (RenderFragment)(actionsBuilder =>
            {
                actionsBuilder.OpenComponent<WindowAction>(127);
                actionsBuilder.AddComponentParameter(128, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { CourseEditorVM.IsBusyWorking = false; }));
                actionsBuilder.AddComponentParameter(129, "Name", "Close");
                actionsBuilder.CloseComponent();
            }));
            builder.AddAttribute(130, "WindowContent", (RenderFragment)(contentBuilder =>
            {
                // The two conditions are opposites, so the window shows exactly one of two things:
                // the progress bar, or the JSON import message.
                if (!CourseEditorVM.isImportingCourseContentsFromJson)
                {
                    contentBuilder.AddMarkupContent(131, "<br>\r\n            ");
                    contentBuilder.OpenElement(132, "p");
                    contentBuilder.AddContent(133, Localizer["Please wait a moment... this can take a few minutes."].Value);
                    contentBuilder.CloseElement();
                    contentBuilder.AddMarkupContent(134, "\r\n            ");
                    contentBuilder.OpenComponent<TelerikProgressBar>(135);
                    contentBuilder.AddComponentParameter(136, "Max", CourseEditorVM.MaxValue);
                    // Rounded to one decimal for display, for example a ProgressValue of 33.333 is
                    // shown as 33.3 against MaxValue.
                    contentBuilder.AddComponentParameter(137, "Value", Math.Round(CourseEditorVM.ProgressValue, 1));
                    contentBuilder.CloseComponent();
                }
                if (CourseEditorVM.isImportingCourseContentsFromJson)
                {
                    contentBuilder.AddMarkupContent(138, "<br>");
                    contentBuilder.OpenElement(139, "p");
                    contentBuilder.AddContent(140, Localizer["Importing course contents from Json."].Value);
                    contentBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(141, "\r\n\r\n");
        }

        /// <summary>
        /// Visibility follows deleteModalShow, and closing the window through its title bar writes
        /// false back through VisibleChanged.
        /// </summary>
        private void RenderDeleteWindow(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikWindow>(142);
            builder.AddComponentParameter(143, "Modal", true);
            builder.AddComponentParameter(144, "Visible", CourseEditorVM.deleteModalShow);
            builder.AddComponentParameter(145, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => { CourseEditorVM.deleteModalShow = visible; }));
            builder.AddAttribute(146, "WindowTitle", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.OpenElement(147, "strong");
                titleBuilder.AddContent(148, Localizer["Delete course"].Value);
                titleBuilder.CloseElement();
            }));
            builder.AddAttribute(149, "WindowActions", (RenderFragment)(actionsBuilder =>
            {
                // The Close action has no OnClick of its own and relies on the window's
                // VisibleChanged binding to clear deleteModalShow.
                actionsBuilder.OpenComponent<WindowAction>(150);
                actionsBuilder.AddComponentParameter(151, "Name", "Close");
                actionsBuilder.CloseComponent();
            }));
            builder.AddAttribute(152, "WindowContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(153, "div");
                contentBuilder.AddAttribute(154, "class", "k-content k-window-content k-dialog-content");
                contentBuilder.AddContent(155, Localizer["Are you sure you want to delete this course"].Value);
                contentBuilder.AddMarkupContent(156, "?\r\n        ");
                contentBuilder.CloseElement();
                contentBuilder.AddMarkupContent(157, "\r\n        ");
                contentBuilder.OpenElement(158, "div");
                contentBuilder.AddAttribute(159, "class", "d-flex justify-content-center course-creator-modal");

                contentBuilder.OpenComponent<TelerikButton>(160);
                contentBuilder.AddComponentParameter(161, "Class", "btn btn-sm btn-dark mx-2");
                // Both buttons pass view model methods as the callback with this component as
                // receiver, so the page re-renders after Cancel or Confirm runs and picks up the
                // new deleteModalShow value.
                contentBuilder.AddComponentParameter(162, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseEditorVM.CloseDeleteModal));
                contentBuilder.AddAttribute(163, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(164, "<i class=\"fas fa-ban white\" aria-hidden=\"true\"></i>");
                    buttonBuilder.AddContent(165, Localizer["Cancel"].Value);
                }));
                contentBuilder.CloseComponent();
                contentBuilder.AddMarkupContent(166, "\r\n            ");

                contentBuilder.OpenComponent<TelerikButton>(167);
                contentBuilder.AddComponentParameter(168, "Class", "btn btn-sm btn-danger mx-2");
                contentBuilder.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseEditorVM.ConfirmDelete));
                contentBuilder.AddAttribute(170, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(171, "<i class=\"fas fa-trash white\" aria-hidden=\"true\"></i>");
                    buttonBuilder.AddContent(172, Localizer["Confirm"].Value);
                }));
                contentBuilder.CloseComponent();

                contentBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // The localizer returns a LocalizedString, which converts implicitly to its string
            // value here.
            title = Localizer["Course Manager"];
            try
            {
                // The authentication task is passed as it is, and awaiting it is left to the view
                // model. Courses stay null until the view model fills them, so the loader shows
                // meanwhile.
                await CourseEditorVM.InitializeViewModel(AuthenticationState);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // AccessTokenNotAvailableException.Redirect sends the browser to the sign-in flow
                // to obtain a token, leaving the page instead of showing the error.
                exception.Redirect();
            }
            
        }

        protected override void OnParametersSet() { }
    }
}
