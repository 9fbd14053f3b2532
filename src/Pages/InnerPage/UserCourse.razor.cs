/*
 * Renders a page of courses in a grid grouped by course name, where each course row expands into a
 * nested grid of the users enrolled in that course. Courses, enrollments and the isBusy flag come
 * from the injected view model, which is initialized once when the component starts, using the
 * cascading authentication state. While isBusy is set, a loader takes the place of the grids. The
 * nested grid's add and delete commands call the view model with the captured course id.
 * SelectedValue is shared state: the Mail dropdown editor writes it, and both the display-name
 * editor and the create handler read it. Each row's command buttons disable deletion when the user
 * belongs to a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using APIServices.Models;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// Only authenticated users can reach this route, and the page is placed inside the big page
    /// layout.
    /// </summary>
    [Authorize]
    [Route("/CourseUsers")]
    [Layout(typeof(Shared.Layouts.BigPageLayout))]
    public class UserCourse : ComponentBase
    {
        [Inject]
        private IUserCourseViewModel UserCourseVm { get; set; } = default!;
        [Inject]
        private IStringLocalizer<UserCourse> Localizer { get; set; } = default!;
        [CascadingParameter]
        private Task<AuthenticationState>? AuthenticationState { get; set; }
        /// <summary>
        /// Holds the localized heading. It is empty until OnInitializedAsync sets it, so any render
        /// before that produces an empty page title.
        /// </summary>
        private string title = "";
        public string Name { get; set; }
        /// <summary>
        /// This single value serves every detail grid at once, so choosing a user in one course's
        /// editor also changes what the other courses' editors show.
        /// </summary>
        public int? SelectedValue { get; set; } 
        /// <summary>
        /// Supplies the outer grid's starting state, so courses appear grouped by CourseName from
        /// the first render instead of waiting for the user to drag a column into the group panel.
        /// </summary>
        private void OnStateInitHandler(GridStateEventArgs<CourseDto> args)
        {
            // An empty CollapsedGroups list means every course group starts expanded.
            var state = new GridState<CourseDto>
            {
                GroupDescriptors = new List<GroupDescriptor>()
                {
                    new GroupDescriptor { Member = "CourseName", MemberType = typeof(string) }
                },
                CollapsedGroups = new List<int> { }
            };

            args.GridState = state;
        }

        protected override async Task OnInitializedAsync()
        {
            title = Localizer["Course Enrollments"];
            try
            {
                // The cascading task is passed through unchanged and may be null when no
                // authentication state is cascaded.
                await UserCourseVm.InitializeViewModel(AuthenticationState);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the browser to sign in. Execution then continues, so
                // SelectedValue is still read from whatever the view model holds.
                exception.Redirect();
            }
            // The first user in UsersInCourse, across all courses, is preselected so the Add
            // editor opens with a value; if the list is empty this stays null and Save adds
            // nobody.
            SelectedValue = UserCourseVm.UsersInCourse.FirstOrDefault()?.UserId;
        }

        protected override void OnParametersSet()
        {
        }

        /// <summary>
        /// Sequence numbers are fixed literals because Blazor's diffing matches frames by them.
        /// When editing, keep each number constant and unique within its builder rather than
        /// computing it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
            builder.CloseComponent();

            builder.OpenComponent<NavBarMain>(4);
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");
            builder.OpenComponent<SideBar>(8);
            builder.CloseComponent();

            // The flag is checked on every render, so once the view model finishes loading and the
            // component re-renders, the loader is replaced by the grid.
            if (UserCourseVm.isBusy)
            {
                builder.OpenComponent<Loader>(9);
                builder.AddAttribute(10, "LoadingText", (string)Localizer["Loading Course Enrollments"]);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "table-responsive col-sm");

                builder.OpenElement(13, "h1");
                // The heading text passes through the localizer again, using the already-localized
                // title as its key.
                builder.AddContent(14, (string)Localizer[title]);
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "overflow-scroll");

                builder.OpenComponent<TelerikGrid<CourseDto>>(18);
                builder.AddAttribute(19, "Data", UserCourseVm.Courses);
                builder.AddAttribute(20, "Pageable", true);
                builder.AddAttribute(21, "Groupable", true);
                builder.AddAttribute(22, "FilterMode", GridFilterMode.FilterMenu);
                // Wiring OnStateInit is what applies the grouping from OnStateInitHandler. Without
                // it, the grid opens ungrouped.
                builder.AddAttribute(23, "OnStateInit", EventCallback.Factory.Create<GridStateEventArgs<CourseDto>>(this,
                    (GridStateEventArgs<CourseDto> args) => OnStateInitHandler(args)));
                builder.AddAttribute(24, "GridColumns", (RenderFragment)(columnsBuilder =>
                {
                    columnsBuilder.OpenComponent<GridColumn>(25);
                    columnsBuilder.AddAttribute(26, "Field", nameof(CourseDto.CourseName));
                    columnsBuilder.AddAttribute(27, "Title", (string)Localizer["Course Name"]);
                    columnsBuilder.CloseComponent();
                }));
                // Each expanded course row builds its own nested grid, with that row's CourseDto
                // captured in the lambda.
                builder.AddAttribute(28, "DetailTemplate", (RenderFragment<CourseDto>)(course => detailBuilder => BuildCourseUsersGrid(detailBuilder, course)));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the row div opened before the SideBar. Both the loader branch and the grid
            // branch must leave their own elements balanced for this to match.
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the enrollment grid for one course, with in-cell editing, add and delete
        /// commands, and editor templates tied to SelectedValue.
        /// </summary>
        private void BuildCourseUsersGrid(RenderTreeBuilder builder, CourseDto course)
        {
            builder.OpenComponent<TelerikGrid<CourseUser>>(29);
            // The filter is re-evaluated on each render. For example, a user with CourseId 7
            // appears only under course 7, and changes to UsersInCourse show up on the next
            // render.
            builder.AddAttribute(30, "Data", UserCourseVm.UsersInCourse.Where(u => u.CourseId == course.CourseId));
            builder.AddAttribute(31, "Pageable", true);
            builder.AddAttribute(32, "Sortable", true);
            builder.AddAttribute(33, "EditMode", GridEditMode.Incell);
            // The new enrollment uses SelectedValue from the dropdown, not the grid's edited item,
            // so the user chosen in the Mail editor decides who is added; with no user picked,
            // Save adds nobody.
            builder.AddAttribute(34, "OnCreate", EventCallback.Factory.Create<GridCommandEventArgs>(this,
                () => SelectedValue is int userId ? UserCourseVm.CreateCourseUser(course.CourseId, userId) : Task.CompletedTask));
            // The command args are passed through so the view model can identify the deleted row,
            // while the course id comes from the captured course.
            builder.AddAttribute(35, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this,
                (GridCommandEventArgs args) => UserCourseVm.DeleteCourseUser(course.CourseId, args)));
            builder.AddAttribute(36, "GridToolBar", (RenderFragment)(toolBarBuilder =>
            {
                toolBarBuilder.OpenComponent<GridCommandButton>(37);
                toolBarBuilder.AddAttribute(38, "Command", "Add");
                // Alongside the button's Add command, the click sets the view model's
                // isAddingNewUser flag.
                toolBarBuilder.AddAttribute(39, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this,
                    () => { UserCourseVm.isAddingNewUser = true; }));
                toolBarBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(41, "<i class=\"fas fa-plus black\"></i>");
                    buttonBuilder.AddContent(42, (string)Localizer["Add New User"]);
                }));
                toolBarBuilder.CloseComponent();
            }));
            builder.AddAttribute(43, "GridColumns", (RenderFragment)(columnsBuilder =>
            {
                columnsBuilder.OpenComponent<GridColumn>(44);
                columnsBuilder.AddAttribute(45, "Field", nameof(CourseUser.Mail));
                columnsBuilder.AddAttribute(46, "Title", (string)Localizer["User Name"]);
                // The editor ignores the edited item and binds to the page-wide SelectedValue
                // instead.
                columnsBuilder.AddAttribute(47, "EditorTemplate", (RenderFragment<object>)(item => editorBuilder =>
                {
                    // Lists every entry in UsersInCourse, valued by UserId and labelled by Mail.
                    // Value, ValueChanged and ValueExpression together form a two-way binding to
                    // SelectedValue.
                    editorBuilder.OpenComponent<TelerikDropDownList<CourseUser, int?>>(48);
                    editorBuilder.AddAttribute(49, "Data", UserCourseVm.UsersInCourse);
                    editorBuilder.AddAttribute(50, "ValueField", "UserId");
                    editorBuilder.AddAttribute(51, "TextField", "Mail");
                    editorBuilder.AddAttribute(52, "Enabled", true);
                    editorBuilder.AddAttribute(53, "Width", "100%");
                    editorBuilder.AddAttribute(54, "Value", SelectedValue);
                    editorBuilder.AddAttribute(55, "ValueChanged", EventCallback.Factory.Create<int?>(this,
                        (int? value) => { SelectedValue = value; }));
                    editorBuilder.AddAttribute(56, "ValueExpression", (Expression<Func<int?>>)(() => SelectedValue));
                    editorBuilder.CloseComponent();
                }));
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<GridColumn>(58);
                columnsBuilder.AddAttribute(59, "Field", nameof(CourseUser.UserName));
                columnsBuilder.AddAttribute(60, "Title", (string)Localizer["Display Name"]);
                columnsBuilder.AddAttribute(61, "EditorTemplate", (RenderFragment<object>)(item => editorBuilder =>
                {
                    // Shows the display name for the current selection instead of an input. For
                    // example, with SelectedValue 12 it shows the UserName of the first entry
                    // whose UserId is 12; with no match, the content is null and nothing appears.
                    if (SelectedValue.HasValue)
                    {
                        editorBuilder.AddContent(62, UserCourseVm.UsersInCourse.FirstOrDefault(u => u.UserId == SelectedValue)?.UserName);
                    }
                }));
                columnsBuilder.CloseComponent();

                columnsBuilder.OpenComponent<GridCommandColumn>(64);
                // Hands each row's item to BuildCommandButtons so the Delete button can depend on
                // that row's group membership.
                columnsBuilder.AddAttribute(65, "ChildContent", (RenderFragment<object>)(item => commandBuilder => BuildCommandButtons(commandBuilder, item)));
                columnsBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits Save, then an enabled or disabled Delete, then Cancel. Save and Cancel appear only
        /// while the row is being edited.
        /// </summary>
        private void BuildCommandButtons(RenderTreeBuilder builder, object item)
        {
            builder.OpenComponent<GridCommandButton>(66);
            builder.AddAttribute(67, "Command", "Save");
            builder.AddAttribute(68, "Class", "btn btn-success");
            builder.AddAttribute(69, "ShowInEdit", true);
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(71, (string)Localizer["Save"]);
            }));
            builder.CloseComponent();

            // An item that is not a CourseUser becomes null here and falls into the deletable
            // branch.
            var courseUser = item as CourseUser;
            // A GroupId of null or 0 counts as having no group, so the row gets a working Delete.
            // A GroupId of 3 yields a disabled button labelled User In Group.
            if (courseUser == null || courseUser.GroupId == null || courseUser.GroupId == 0)
            {
                builder.OpenComponent<GridCommandButton>(72);
                builder.AddAttribute(73, "class", "btn btn-sm btn-danger");
                builder.AddAttribute(74, "Command", "Delete");
                builder.AddAttribute(75, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(76, "<i class=\"fas fa-trash-alt\"></i>");
                    buttonBuilder.AddContent(77, (string)Localizer["Delete"]);
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<GridCommandButton>(78);
                builder.AddAttribute(79, "class", "btn btn-sm btn-danger");
                // The disabled button keeps the Delete command, but Enabled false stops it from
                // firing, so OnDelete is never reached for grouped users.
                builder.AddAttribute(80, "Enabled", false);
                builder.AddAttribute(81, "Command", "Delete");
                builder.AddAttribute(82, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(83, "<i class=\"fas fa-trash-alt\"></i>");
                    buttonBuilder.AddContent(84, (string)Localizer["User In Group"]);
                }));
                builder.CloseComponent();
            }

            // Cancel is shown only in edit mode. It abandons the in-cell edit without calling
            // OnCreate, so SelectedValue keeps whatever was last chosen.
            builder.OpenComponent<GridCommandButton>(85);
            builder.AddAttribute(86, "class", "btn btn-sm btn-light");
            builder.AddAttribute(87, "Command", "Cancel");
            builder.AddAttribute(88, "ShowInEdit", true);
            builder.AddAttribute(89, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(90, "<i class=\"fas fa-ban\"></i>");
                buttonBuilder.AddContent(91, (string)Localizer["Cancel"]);
            }));
            builder.CloseComponent();
        }

    }
}
