/*
 * Renders a Blazor page, built by hand on a render tree, where an organization's groups are listed
 * and edited, and where each group's courses and users are managed in nested grids. All data and
 * edit state live in the injected view model. The page only starts that model, then reads its
 * properties while rendering and routes grid commands, dropdown choices and dialog buttons back to
 * it. OnInitializedAsync starts the model's setup and the current-user lookup together.
 * OnParametersSetAsync then hands the route parameter and authentication state to the model again.
 * Dropdown editors write the chosen type, course, user or role into view-model properties, because
 * the create and update handlers get only the grid event or the group.
 */
using System.Linq.Expressions;
using Marvin.Models.Dtos;
using Marvin.Models.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;
using services = APIServices.Implementations;

namespace BelraNo.Client.Pages.InnerPage;

/// <summary>
/// The page answers on two routes. On the one without an organization segment, OrganizationId is
/// never set by the router and stays null when it reaches the view model.
/// </summary>
[Layout(typeof(BigPageLayout))]
[Authorize(Policy = "Teacher")]
[Route("/groups/manage")]
[Route("/{OrganizationId}/groups/manage")]
public class ManageGroupUsers : ComponentBase
{
    /// <summary>
    /// Supplies the signed-in user's info. Its role decides whether the back link and the add-group
    /// button are drawn.
    /// </summary>
    [Inject]
    private services.UserInfoCache userInfoCache { get; set; } = null!;

    /// <summary>
    /// Owns everything the page shows and edits: the organization, its groups, the per-group
    /// course, user and role dictionaries, the current dropdown selections, the two delete-dialog
    /// flags and the notification reference.
    /// </summary>
    [Inject]
    private IManageGroupUsersViewModel ManageOrgUsersVM { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ManageGroupUsers> Localizer { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Bound from the route and passed unchanged to the view model, both at initialization and on
    /// every later parameter set.
    /// </summary>
    [Parameter]
    public string OrganizationId { get; set; }

    /// <summary>
    /// The cascading task is handed to the view model as a task and never awaited here, so the
    /// model decides when to read the authentication state.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Filled only once both start-up tasks have finished. The render paths that read it use the
    /// null-forgiving operator, so they rely on it being set by the time the organization branch is
    /// drawn.
    /// </summary>
    private UserInfoDto? CurrentUser { get; set; }

    /// <summary>
    /// Resets the role selection when a user row enters edit mode. The role editor seeds from the
    /// row only while the id is 0. Example: after choosing role 3 on one row, editing a row whose
    /// role is 5 resets the id to 0, and the editor then loads 5 instead of keeping 3.
    /// </summary>
    private void EditUserGroupHandler(Telerik.Blazor.Components.GridCommandEventArgs args)
    {
        ManageOrgUsersVM.CurrentGroupRoleId = 0;
    }

    /// <summary>
    /// Forwards the grid's update event to the view model, which reads the chosen role from
    /// CurrentGroupRoleId and not from the event.
    /// </summary>
    private async Task UpdateUserGroupHandler(Telerik.Blazor.Components.GridCommandEventArgs args)
    {
       await ManageOrgUsersVM.UpdateUserGroup(args);
    }

    /// <summary>
    /// Set before the first await in OnInitializedAsync, so it is already filled when Blazor draws
    /// the first frame after that method yields.
    /// </summary>
    private string title;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The title is assigned synchronously on purpose. Everything before the first await
            // runs before the first render.
            title = Localizer["Groups"];
             // Both tasks are started before either is awaited, so the view model's setup and the
             // user lookup run at the same time rather than one after the other.
             Task taskOrg = ManageOrgUsersVM.InitializeViewModel(OrganizationId,AuthenticationState);
             Task<UserInfoDto> taskGetUser = userInfoCache.GetUserInfo();
                   // WhenAll rethrows a failure from either task. Only the missing-access-token
                   // case is handled below, and any other exception leaves the method.
                   await Task.WhenAll(taskOrg, taskGetUser);
            // Both tasks have finished by here, so reading Result returns at once and does not
            // block.
            CurrentUser = taskGetUser.Result;
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Redirect navigates to the login flow that the exception carries. CurrentUser stays
            // null in this case.
            exception.Redirect();
        }
    }

    /// <summary>
    /// Blazor calls this after OnInitializedAsync has completed on first load, and again whenever
    /// route parameters change while the component is reused, such as moving between two
    /// organization URLs. Each time, the view model receives the current id and authentication
    /// task.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await ManageOrgUsersVM.SetParameters(OrganizationId, AuthenticationState);
    }

    /// <summary>
    /// Opens the results page for one course of one group. Example: a row whose group id is 7 and
    /// course id is 12 navigates to the relative URL manageGroup/7/12, which NavigationManager
    /// resolves against the app's base address.
    /// </summary>
    private async Task ResultCommandOnClickHandler(GridCommandEventArgs args)
    {
        // The cast holds because this handler is attached only to the Results button inside the
        // TelerikGrid of GroupCourseDto rows.
        var groupId = (args.Item as GroupCourseDto)!.Group.GroupId;
        var courseId = (args.Item as GroupCourseDto)!.Course.CourseId;
        Navigation.NavigateTo($"manageGroup/{groupId}/{courseId}");
    }

    /// <summary>
    /// Every frame gets a fixed literal sequence number, and Blazor's diff matches frames by these
    /// numbers between renders. Each position therefore keeps its own number, and the helper
    /// methods continue one shared count instead of restarting it. A number reused at two positions
    /// would make the diff pair the wrong frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(pageTitle => pageTitle.AddContent(2, title)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n    ");
        builder.OpenComponent<NavBarMain>(4);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n    ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex flex-row flex-wrap");
        builder.OpenComponent<SideBar>(8);
        builder.CloseComponent();
        // While the view model is still loading, a loader replaces the whole content column. The
        // sidebar and the dialogs below are drawn either way.
        if (ManageOrgUsersVM.IsLoading)
        {
            builder.OpenComponent<Loader>(9);
            builder.AddComponentParameter(10, "LoadingText", Localizer["Loading organization"].Value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12 col-md-9 ps-md-1 d-flex flex-column orgEdit");
            // A finished load can still leave Organization null, for example when no organization
            // could be resolved from the route. In that case a message is shown instead of the
            // header and grid.
            if (ManageOrgUsersVM.Organization != null)
            {
                RenderOrganizationHeader(builder);
                RenderGroupsGrid(builder);
            }
            else
            {
                // The numbering jumps here because the header and grid helpers use the range in
                // between.
                builder.OpenElement(306, "h2");
                builder.AddAttribute(307, "class", "text-center");
                builder.AddContent(308, Localizer["No organization selected"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(309, "\r\n\r\n");
        builder.OpenComponent<TelerikNotification>(310);
        builder.AddComponentParameter(311, "Class", "telerik-notification");
        // The reference capture stores the rendered notification component in the view model, so
        // the model holds the toast instance after the first render.
        builder.AddComponentReferenceCapture(312, notification => ManageOrgUsersVM.NotificationToast = (TelerikNotification)notification);
        builder.CloseComponent();
        builder.AddMarkupContent(313, "\r\n\r\n");
        // Both confirmation windows are always part of the tree. Whether they show depends only on
        // the view model's visibility flags.
        RenderDeleteCourseWindow(builder);
        builder.AddMarkupContent(348, "\r\n\r\n    ");
        RenderDeleteGroupWindow(builder);
    }

    /// <summary>
    /// Draws the organization's logo and name. For a super admin it also draws a link back to the
    /// organizations list.
    /// </summary>
    private void RenderOrganizationHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row align-items-center mb-2");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "col");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "d-flex justify-content-start align-items-center");
        builder.OpenElement(19, "img");
        builder.AddAttribute(20, "src", ManageOrgUsersVM.Organization.LogoURL);
        builder.AddAttribute(21, "alt", "logo");
        builder.AddAttribute(22, "class", "orgImage");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n                            ");
        builder.OpenElement(24, "h1");
        builder.AddAttribute(25, "class", " p-3 ml-2");
        builder.AddContent(26, ManageOrgUsersVM.Organization.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // This test is exact equality, while the toolbar compares with >=. Only the SuperAdmin
        // role gets the back link here.
        if (CurrentUser!.UserRole == UserRole.SuperAdmin)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "col text-end");
            builder.OpenElement(29, "a");
            builder.AddAttribute(30, "href", "/organizations/manage");
            builder.AddAttribute(31, "class", "btn btn-secondary btn-sm");
            builder.AddContent(32, Localizer["Go back"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n                ");
        builder.OpenElement(34, "h2");
        builder.AddAttribute(35, "class", "text-center");
        builder.AddContent(36, Localizer["Organization groups"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n                ");
    }

    private void RenderGroupsGrid(RenderTreeBuilder builder)
    {
        // The top-level grid edits groups in place, one cell at a time. Create, update and delete
        // go straight to view-model methods, and each row expands into a detail view built by
        // RenderGroupDetail.
        builder.OpenComponent<TelerikGrid<GroupDto>>(38);
        builder.AddComponentParameter(39, "Data", ManageOrgUsersVM.OrganizationGroup);
        builder.AddComponentParameter(40, "Pageable", true);
        builder.AddComponentParameter(41, "Sortable", true);
        builder.AddComponentParameter(42, "Resizable", true);
        builder.AddComponentParameter(43, "EditMode", GridEditMode.Incell);
        builder.AddComponentParameter(44, "OnCreate", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageOrgUsersVM.CreateGroup));
        builder.AddComponentParameter(45, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageOrgUsersVM.UpdateGroup));
        builder.AddComponentParameter(46, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageOrgUsersVM.DeleteGroup));
        builder.AddComponentParameter(47, "PageSize", 20);
        builder.AddComponentParameter(48, "GridToolBarTemplate", (RenderFragment)RenderGroupsToolBar);
        builder.AddComponentParameter(59, "GridColumns", (RenderFragment)RenderGroupColumns);
        // The detail template receives each expanded row's GroupDto and returns a fragment that
        // renders that group's course and user grids.
        builder.AddComponentParameter(148, "DetailTemplate", (RenderFragment<GroupDto>)(group => detail => RenderGroupDetail(detail, group)));
        builder.CloseComponent();
    }

    private void RenderGroupsToolBar(RenderTreeBuilder toolbar)
    {
        // Relies on the numeric order of the UserRole enum. Any role whose value is at or above
        // Admin sees the add button, and lower roles get only the search box.
        if (CurrentUser!.UserRole >= UserRole.Admin)
        {
            toolbar.OpenComponent<GridCommandButton>(49);
            toolbar.AddComponentParameter(50, "class", "btn btn-sm btn-secondary");
            toolbar.AddComponentParameter(51, "Command", "Add");
            toolbar.AddComponentParameter(52, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(53, "<i class=\"fas fa-plus\"></i>");
                content.AddContent(54, Localizer["Add a new group"].Value);
            }));
            toolbar.CloseComponent();
        }
        // The Telerik toolbar spacer takes up the free width, so the search box that follows sits
        // at the far end of the toolbar.
        toolbar.AddMarkupContent(55, "<span class=\"k-toolbar-spacer\"></span>\r\n                        ");
        toolbar.OpenComponent<GridSearchBox>(56);
        toolbar.AddComponentParameter(57, "Class", "align-self-end");
        // A 200 ms debounce means the grid filters only after typing pauses for that long, not on
        // every keystroke.
        toolbar.AddComponentParameter(58, "DebounceDelay", 200);
        toolbar.CloseComponent();
    }

    /// <summary>
    /// Column templates receive the row as an object. Each template casts it back to GroupDto,
    /// which always matches because the grid is typed on GroupDto.
    /// </summary>
    private void RenderGroupColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<GridColumn>(60);
        columns.AddComponentParameter(61, "Field", "Name");
        columns.AddComponentParameter(62, "Title", Localizer["Name"].Value);
        columns.CloseComponent();
        columns.AddMarkupContent(63, "\r\n                        ");

        columns.OpenComponent<GridColumn>(64);
        columns.AddComponentParameter(65, "Field", "Description");
        columns.AddComponentParameter(66, "Title", Localizer["Description"].Value);
        columns.AddComponentParameter(67, "Template", (RenderFragment<object>)(context => cell =>
        {
            var item = context as GroupDto;
            // Null and empty descriptions both fall through to the localized placeholder text. Any
            // other value is shown as it is.
            if (item.Description == null || item.Description.Length == 0)
            {
                cell.OpenElement(68, "span");
                cell.AddContent(69, Localizer["No description available"].Value);
                cell.CloseElement();
                return;
            }
            cell.OpenElement(70, "span");
            cell.AddContent(71, item.Description);
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(72, "\r\n                        ");

        columns.OpenComponent<GridColumn>(73);
        columns.AddComponentParameter(74, "Field", "GroupType");
        columns.AddComponentParameter(75, "Title", Localizer["Group type"].Value);
        columns.AddComponentParameter(76, "Template", (RenderFragment<object>)(context => cell =>
        {
            var item = context as GroupDto;
            // Rows without a group type leave the cell empty.
            if (item.GroupType != null)
            {
                cell.OpenElement(77, "span");
                cell.AddContent(78, item.GroupType.Name);
                cell.CloseElement();
            }
        }));
        // The group-type editor keeps its value in the view model's CurrentGroupTypeId rather than
        // in the row, so the type choice is available where the group is saved.
        columns.AddComponentParameter(79, "EditorTemplate", (RenderFragment<object>)(context => editor =>
        {
            var item = context as GroupDto;
            // Seeds the selection from the row only when types are loaded and the row has a type.
            // Otherwise the previous CurrentGroupTypeId is kept. Example: editing a row whose type
            // id is 4 sets the selection to 4 before the dropdown is drawn.
            if (ManageOrgUsersVM.CurrentOrgGroupTypes.Count != 0 && item.GroupType != null)
            {
                ManageOrgUsersVM.CurrentGroupTypeId = item.GroupType.GroupTypeId;
            }
            // The dropdown shows type names but uses GroupTypeId as its int value.
            editor.OpenComponent<TelerikDropDownList<GroupTypeDto, int>>(80);
            editor.AddComponentParameter(81, "Class", "w-100");
            editor.AddComponentParameter(82, "Data", ManageOrgUsersVM.CurrentOrgGroupTypes);
            editor.AddComponentParameter(83, "TextField", "Name");
            editor.AddComponentParameter(84, "DefaultText", Localizer["No Group Type"].Value);
            editor.AddComponentParameter(85, "ValueField", "GroupTypeId");
            editor.AddComponentParameter(86, "Value", ManageOrgUsersVM.CurrentGroupTypeId);
            // The choice goes to the view model, which saving reads, and to the edited row, so the
            // next render seeds the dropdown with the choice rather than the old type.
            editor.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<int>(this, value =>
            {
                // Find returns null when no loaded type has the chosen id, and the row's GroupType
                // is then cleared.
                item.GroupType = ManageOrgUsersVM.CurrentOrgGroupTypes.Find(gt => gt.GroupTypeId == value);
                ManageOrgUsersVM.CurrentGroupTypeId = value;
            }));
            // The dropdown needs this expression because Value and ValueChanged are wired
            // separately rather than through binding syntax.
            editor.AddComponentParameter(88, "ValueExpression", (Expression<Func<int>>)(() => ManageOrgUsersVM.CurrentGroupTypeId));
            editor.CloseComponent();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(89, "\r\n                        ");

        columns.OpenComponent<GridColumn>(90);
        columns.AddComponentParameter(91, "Field", "GroupType");
        columns.AddComponentParameter(92, "Title", Localizer["Parent group"].Value);
        columns.AddComponentParameter(93, "Template", (RenderFragment<object>)(context => cell =>
        {
            var item = context as GroupDto;
            // Only rows with a parent id show a name. That name is looked up among the
            // organization's loaded groups by id.
            if (item.GroupParentId.HasValue)
            {
                cell.OpenElement(94, "span");
                cell.AddContent(95, ManageOrgUsersVM.OrganizationGroup.FirstOrDefault(g => g.GroupId == item.GroupParentId)!.Name);
                cell.CloseElement();
            }
        }));
        columns.AddComponentParameter(96, "EditorTemplate", (RenderFragment<object>)(context => editor =>
        {
            var editedGroup = context as GroupDto;
            // Leaves only the edited group out of the choices, so a group cannot be picked as its
            // own parent. The list is deferred and is evaluated when the dropdown enumerates it.
            var otherGroups = ManageOrgUsersVM.OrganizationGroup.Where(gr => gr.GroupId != editedGroup.GroupId);
            editor.OpenComponent<TelerikDropDownList<GroupDto, int?>>(97);
            editor.AddComponentParameter(98, "Class", "w-100");
            editor.AddComponentParameter(99, "Data", otherGroups);
            editor.AddComponentParameter(100, "TextField", "Name");
            editor.AddComponentParameter(101, "DefaultText", Localizer["No Parent Group"].Value);
            editor.AddComponentParameter(102, "ValueField", "GroupId");
            editor.AddComponentParameter(103, "Value", editedGroup.GroupParentId);
            // The parent choice is written straight into the edited row, unlike the group type,
            // which also goes through the view model.
            editor.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => editedGroup.GroupParentId = value));
            editor.AddComponentParameter(105, "ValueExpression", (Expression<Func<int?>>)(() => editedGroup.GroupParentId));
            editor.CloseComponent();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(106, "\r\n                        ");

        columns.OpenComponent<GridColumn>(107);
        columns.AddComponentParameter(108, "Field", "CreateTime");
        columns.AddComponentParameter(109, "Title", Localizer["Created"].Value);
        // Creation time is display-only. DateTime.MinValue, the value a new unsaved row carries by
        // default, is shown as an empty cell. Any other value is formatted as year/month/day with
        // a 24-hour time.
        columns.AddComponentParameter(110, "Editable", false);
        columns.AddComponentParameter(111, "Template", (RenderFragment<object>)(context => cell =>
        {
            var item = context as GroupDto;
            cell.OpenElement(112, "span");
            cell.AddAttribute(113, "class", "m-0");
            cell.AddContent(114, item.CreateTime == DateTime.MinValue ? null : item.CreateTime.ToString("yyyy/MM/dd HH:mm:ss"));
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(115, "\r\n                        ");

        // The Delete button is hidden while a row is in edit mode, and Save and Cancel appear only
        // in edit mode.
        columns.OpenComponent<GridCommandColumn>(116);
        columns.AddComponentParameter(117, "ChildContent", (RenderFragment<object>)(context => commands =>
        {
            commands.OpenComponent<GridCommandButton>(118);
            commands.AddComponentParameter(119, "class", "btn btn-sm btn-warning shadow-none");
            commands.AddComponentParameter(120, "Command", "Edit");
            commands.AddComponentParameter(121, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(122, "<i class=\"far fa-edit text-white\"></i>");
                content.AddContent(123, Localizer["Edit"].Value);
            }));
            commands.CloseComponent();
            commands.AddMarkupContent(124, "\r\n                            ");
            commands.OpenComponent<GridCommandButton>(125);
            commands.AddComponentParameter(126, "class", "btn btn-sm btn-danger shadow-none");
            commands.AddComponentParameter(127, "Command", "Delete");
            commands.AddComponentParameter(128, "ShowInEdit", false);
            commands.AddComponentParameter(129, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(130, "<i class=\"fas fa-trash-alt \"></i>");
                content.AddContent(131, Localizer["Delete"].Value);
            }));
            commands.CloseComponent();
            commands.AddMarkupContent(132, "\r\n                            ");
            commands.OpenComponent<GridCommandButton>(133);
            commands.AddComponentParameter(134, "class", "btn btn-sm btn-secondary shadow-none");
            commands.AddComponentParameter(135, "Command", "Save");
            commands.AddComponentParameter(136, "Icon", SvgIcon.Save);
            commands.AddComponentParameter(137, "ShowInEdit", true);
            commands.AddComponentParameter(138, "ChildContent", (RenderFragment)(content => content.AddContent(139, Localizer["Save"].Value)));
            commands.CloseComponent();
            commands.AddMarkupContent(140, "\r\n                                ");
            commands.OpenComponent<GridCommandButton>(141);
            commands.AddComponentParameter(142, "class", "btn btn-sm btn-danger shadow-none");
            commands.AddComponentParameter(143, "Command", "Cancel");
            commands.AddComponentParameter(144, "Icon", SvgIcon.Cancel);
            commands.AddComponentParameter(145, "ShowInEdit", true);
            commands.AddComponentParameter(146, "ChildContent", (RenderFragment)(content => content.AddContent(147, Localizer["Cancel"].Value)));
            commands.CloseComponent();
        }));
        columns.CloseComponent();
    }

    /// <summary>
    /// Builds the expanded view of one group from three view-model dictionaries keyed by group id.
    /// If the user dictionary has no entry for the group, the detail row stays empty.
    /// </summary>
    private void RenderGroupDetail(RenderTreeBuilder builder, GroupDto group)
    {
        int groupId = group.GroupId;
        var usersInGroup = ManageOrgUsersVM.UsersInGroup;
        var groupRolesPerGroup = ManageOrgUsersVM.GroupRolesPerGroup;
        var coursesInGroup = ManageOrgUsersVM.CoursesInGroup;
        if (!usersInGroup.ContainsKey(groupId))
        {
            return;
        }

        // The course dictionary is indexed directly, so it must contain the group id whenever the
        // user dictionary does.
        var courses = coursesInGroup[groupId];
        // Offers only organization courses not yet in this group, compared by CourseId. Example:
        // organization courses 1, 2 and 3 with course 2 already in the group leave 1 and 3. The
        // query is deferred, so it reflects the group's course list at the moment the dropdown
        // reads it.
        var newCourses = ManageOrgUsersVM.OrganizationCourses.Where(c => courses.All(cs => cs.Course.CourseId != c.CourseId));
        builder.OpenElement(149, "h4");
        builder.AddContent(150, Localizer["Group courses"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(151, "\r\n                                ");
        RenderGroupCoursesGrid(builder, group, courses, newCourses);
        builder.AddMarkupContent(226, "\r\n                                <br>");

        var users = usersInGroup[groupId];
        // Same filtering for users, by UserID, then sorted by user name. AsEnumerable keeps the
        // query deferred instead of materializing it.
        var newUsers = ManageOrgUsersVM.OrganizationUsers
            .Where(u => users.All(k => k.User.UserID != u.UserID))
            .OrderBy(item => item.UserName)
            .AsEnumerable();
        builder.OpenElement(227, "h4");
        builder.AddContent(228, Localizer["Group users"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(229, "\r\n                                ");
        RenderGroupUsersGrid(builder, group, users, newUsers, groupRolesPerGroup);
    }

    /// <summary>
    /// Courses of one group. OnCreate ignores the grid's event and passes only the group, so the
    /// course to add reaches the view model only through CurrentCourseName.
    /// </summary>
    private void RenderGroupCoursesGrid(RenderTreeBuilder builder, GroupDto group, List<GroupCourseDto> courses, IEnumerable<CourseDto> newCourses)
    {
        builder.OpenComponent<TelerikGrid<GroupCourseDto>>(152);
        builder.AddComponentParameter(153, "Data", courses);
        builder.AddComponentParameter(154, "EditMode", GridEditMode.Incell);
        builder.AddComponentParameter(155, "Pageable", true);
        builder.AddComponentParameter(156, "Sortable", true);
        builder.AddComponentParameter(157, "OnCreate", EventCallback.Factory.Create<GridCommandEventArgs>(this, () => ManageOrgUsersVM.addCourseToAGroup(group)));
        // Delete passes both the event, which carries the clicked row, and the owning group.
        builder.AddComponentParameter(158, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, args => ManageOrgUsersVM.RemoveCourseFromAGroup(args, group)));
        builder.AddComponentParameter(159, "PageSize", 10);
        builder.AddComponentParameter(160, "GridToolBarTemplate", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<GridCommandButton>(161);
            toolbar.AddComponentParameter(162, "Class", "btn btn-sm btn-secondary");
            toolbar.AddComponentParameter(163, "Command", "Add");
            toolbar.AddComponentParameter(164, "ChildContent", (RenderFragment)(content => content.AddContent(165, "Add an course to the group")));
            toolbar.CloseComponent();
            toolbar.AddMarkupContent(166, "\r\n                                        ");
            toolbar.OpenComponent<GridSearchBox>(167);
            toolbar.AddComponentParameter(168, "Class", "align-self-end");
            toolbar.AddComponentParameter(169, "DebounceDelay", 200);
            toolbar.CloseComponent();
        }));
        builder.AddComponentParameter(170, "GridColumns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<GridColumn>(171);
            columns.AddComponentParameter(172, "Field", "Course.Name");
            columns.AddComponentParameter(173, "Title", Localizer["Name"].Value);
            columns.AddComponentParameter(174, "EditorTemplate", (RenderFragment<object>)(context => editor =>
            {
                // The dropdown's value is the course name, not its id, so the selection is
                // identified by name in CurrentCourseName.
                editor.OpenComponent<TelerikDropDownList<CourseDto, string>>(175);
                editor.AddComponentParameter(176, "Data", newCourses);
                editor.AddComponentParameter(177, "TextField", "Name");
                editor.AddComponentParameter(178, "DefaultText", "No Course selected");
                editor.AddComponentParameter(179, "ValueField", "Name");
                editor.AddComponentParameter(180, "Value", ManageOrgUsersVM.CurrentCourseName);
                editor.AddComponentParameter(181, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ManageOrgUsersVM.CurrentCourseName = value));
                editor.AddComponentParameter(182, "ValueExpression", (Expression<Func<string>>)(() => ManageOrgUsersVM.CurrentCourseName));
                editor.CloseComponent();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(183, "\r\n                                    ");

            columns.OpenComponent<GridColumn>(184);
            columns.AddComponentParameter(185, "Field", "Course.Authors");
            columns.AddComponentParameter(186, "Title", "Authors");
            // In edit mode the authors cell shows only a localized label instead of an editor, so
            // the value cannot be changed here.
            columns.AddComponentParameter(187, "EditorTemplate", (RenderFragment<object>)(context => editor =>
            {
                editor.OpenElement(188, "span");
                editor.AddContent(189, Localizer["Authors"].Value);
                editor.CloseElement();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(190, "\r\n                                    ");

            columns.OpenComponent<GridColumn>(191);
            columns.AddComponentParameter(192, "Field", "Course.ShortDescription");
            columns.AddComponentParameter(193, "Title", "Description");
            // The description cell does the same in edit mode: a label, not an editor.
            columns.AddComponentParameter(194, "EditorTemplate", (RenderFragment<object>)(context => editor =>
            {
                editor.OpenElement(195, "span");
                editor.AddContent(196, Localizer["Description"].Value);
                editor.CloseElement();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(197, "\r\n                                    ");

            columns.OpenComponent<GridCommandColumn>(198);
            columns.AddComponentParameter(199, "ChildContent", (RenderFragment<object>)(context => commands =>
            {
                commands.OpenComponent<GridCommandButton>(200);
                commands.AddComponentParameter(201, "Command", "Save");
                commands.AddComponentParameter(202, "Class", "btn btn-success");
                commands.AddComponentParameter(203, "ShowInEdit", true);
                commands.AddComponentParameter(204, "ChildContent", (RenderFragment)(content => content.AddContent(205, Localizer["Save"].Value)));
                commands.CloseComponent();
                commands.AddMarkupContent(206, "\r\n                                            ");
                commands.OpenComponent<GridCommandButton>(207);
                commands.AddComponentParameter(208, "Command", "Cancel");
                commands.AddComponentParameter(209, "Class", "btn btn-sm btn-light");
                commands.AddComponentParameter(210, "ShowInEdit", true);
                commands.AddComponentParameter(211, "ChildContent", (RenderFragment)(content => content.AddContent(212, Localizer["Cancel"].Value)));
                commands.CloseComponent();
                commands.AddMarkupContent(213, "\r\n                                            ");
                commands.OpenComponent<GridCommandButton>(214);
                commands.AddComponentParameter(215, "Command", "Delete");
                commands.AddComponentParameter(216, "Class", "btn btn-danger");
                commands.AddComponentParameter(217, "ChildContent", (RenderFragment)(content => content.AddContent(218, Localizer["Delete"].Value)));
                commands.CloseComponent();
                commands.AddMarkupContent(219, "\r\n                                            ");
                // Results is a custom command. Its OnClick runs ResultCommandOnClickHandler with
                // the clicked row, which navigates away instead of editing.
                commands.OpenComponent<GridCommandButton>(220);
                commands.AddComponentParameter(221, "Command", "Results");
                commands.AddComponentParameter(222, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this, ResultCommandOnClickHandler));
                commands.AddComponentParameter(223, "Class", "btn btn-secondary");
                commands.AddComponentParameter(224, "ChildContent", (RenderFragment)(content => content.AddContent(225, "Results")));
                commands.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Users of one group, each with a group role. Create passes only the group, like the course
    /// grid, and the chosen user reaches the view model through CurrentUserName. Edit and update go
    /// through this component's handlers, so the role selection can be reset first.
    /// </summary>
    private void RenderGroupUsersGrid(RenderTreeBuilder builder, GroupDto group, List<UserGroupDto> users, IEnumerable<UserInfoDto> newUsers, Dictionary<int, List<GroupRoleDto>> groupRolesPerGroup)
    {
        int groupId = group.GroupId;
        builder.OpenComponent<TelerikGrid<UserGroupDto>>(230);
        builder.AddComponentParameter(231, "Data", users);
        builder.AddComponentParameter(232, "EditMode", GridEditMode.Incell);
        builder.AddComponentParameter(233, "Pageable", true);
        builder.AddComponentParameter(234, "Sortable", true);
        builder.AddComponentParameter(235, "OnCreate", EventCallback.Factory.Create<GridCommandEventArgs>(this, () => ManageOrgUsersVM.addUserToAGroup(group)));
        builder.AddComponentParameter(236, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, args => ManageOrgUsersVM.removeUserFromAGroup(args, group)));
        builder.AddComponentParameter(237, "OnEdit", EventCallback.Factory.Create<GridCommandEventArgs>(this, EditUserGroupHandler));
        builder.AddComponentParameter(238, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, UpdateUserGroupHandler));
        builder.AddComponentParameter(239, "PageSize", 10);
        builder.AddComponentParameter(240, "GridToolBarTemplate", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<GridCommandButton>(241);
            toolbar.AddComponentParameter(242, "Class", "btn btn-sm btn-secondary");
            toolbar.AddComponentParameter(243, "Command", "Add");
            toolbar.AddComponentParameter(244, "ChildContent", (RenderFragment)(content => content.AddContent(245, Localizer["Add an user to the group"].Value)));
            toolbar.CloseComponent();
            toolbar.AddMarkupContent(246, "\r\n                                        ");
            toolbar.OpenComponent<GridSearchBox>(247);
            toolbar.AddComponentParameter(248, "Class", "align-self-end");
            toolbar.AddComponentParameter(249, "DebounceDelay", 200);
            toolbar.CloseComponent();
        }));
        builder.AddComponentParameter(250, "GridColumns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<GridColumn>(251);
            columns.AddComponentParameter(252, "Field", "User.UserName");
            columns.AddComponentParameter(253, "Title", Localizer["Email"].Value);
            columns.AddComponentParameter(254, "EditorTemplate", (RenderFragment<object>)(context => editor =>
            {
                var userGroup = context as UserGroupDto;
                // A UserGroupId of 0 marks a row not yet saved. Only such rows get a dropdown of
                // users outside the group. A saved row shows its user name read-only, so the
                // membership's user cannot be swapped.
                if (userGroup?.UserGroupId == 0)
                {
                    editor.OpenComponent<TelerikDropDownList<UserInfoDto, string>>(255);
                    editor.AddComponentParameter(256, "Data", newUsers);
                    editor.AddComponentParameter(257, "TextField", "UserName");
                    editor.AddComponentParameter(258, "DefaultText", "No user selected");
                    // As with courses, the selection is carried by UserName, not by user id.
                    editor.AddComponentParameter(259, "ValueField", "UserName");
                    editor.AddComponentParameter(260, "Value", ManageOrgUsersVM.CurrentUserName);
                    editor.AddComponentParameter(261, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ManageOrgUsersVM.CurrentUserName = value));
                    editor.AddComponentParameter(262, "ValueExpression", (Expression<Func<string>>)(() => ManageOrgUsersVM.CurrentUserName));
                    editor.CloseComponent();
                    return;
                }
                editor.OpenElement(263, "span");
                editor.AddContent(264, userGroup.User.UserName);
                editor.CloseElement();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(265, "\r\n                                    ");

            columns.OpenComponent<GridColumn>(266);
            columns.AddComponentParameter(267, "Field", "GroupRole.Name");
            columns.AddComponentParameter(268, "Title", Localizer["Group Role"].Value);
            columns.AddComponentParameter(269, "EditorTemplate", (RenderFragment<object>)(context => editor =>
            {
                // A group with no entry in the role dictionary gets an empty role editor.
                if (!groupRolesPerGroup.ContainsKey(groupId))
                {
                    return;
                }
                var roles = groupRolesPerGroup[groupId];
                // Seeds from the row only while the selection is 0. A role picked during this edit
                // therefore survives later re-renders of the editor, and EditUserGroupHandler's
                // reset makes each new edit start from the row's own role.
                if (ManageOrgUsersVM.CurrentGroupRoleId == 0 && (context as UserGroupDto)?.GroupRole != null)
                {
                    ManageOrgUsersVM.CurrentGroupRoleId = (context as UserGroupDto).GroupRole.GroupRoleId;
                }
                editor.OpenComponent<TelerikDropDownList<GroupRoleDto, int>>(270);
                editor.AddComponentParameter(271, "Data", roles);
                editor.AddComponentParameter(272, "TextField", "Name");
                editor.AddComponentParameter(273, "DefaultText", "No group role selected");
                editor.AddComponentParameter(274, "ValueField", "GroupRoleId");
                editor.AddComponentParameter(275, "Value", ManageOrgUsersVM.CurrentGroupRoleId);
                editor.AddComponentParameter(276, "ValueChanged", EventCallback.Factory.Create<int>(this, value => ManageOrgUsersVM.CurrentGroupRoleId = value));
                editor.AddComponentParameter(277, "ValueExpression", (Expression<Func<int>>)(() => ManageOrgUsersVM.CurrentGroupRoleId));
                editor.CloseComponent();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(278, "\r\n                                    ");

            columns.OpenComponent<GridCommandColumn>(279);
            columns.AddComponentParameter(280, "ChildContent", (RenderFragment<object>)(context => commands =>
            {
                commands.OpenComponent<GridCommandButton>(281);
                commands.AddComponentParameter(282, "Command", "Edit");
                commands.AddComponentParameter(283, "Class", "btn btn-sm btn-warning");
                commands.AddComponentParameter(284, "ChildContent", (RenderFragment)(content => content.AddContent(285, Localizer["Edit"].Value)));
                commands.CloseComponent();
                commands.AddMarkupContent(286, "\r\n                                            ");
                commands.OpenComponent<GridCommandButton>(287);
                commands.AddComponentParameter(288, "Command", "Save");
                commands.AddComponentParameter(289, "Class", "btn btn-success");
                commands.AddComponentParameter(290, "ShowInEdit", true);
                commands.AddComponentParameter(291, "ChildContent", (RenderFragment)(content => content.AddContent(292, Localizer["Save"].Value)));
                commands.CloseComponent();
                commands.AddMarkupContent(293, "\r\n                                            ");
                commands.OpenComponent<GridCommandButton>(294);
                commands.AddComponentParameter(295, "Command", "Cancel");
                commands.AddComponentParameter(296, "Class", "btn btn-sm btn-light");
                commands.AddComponentParameter(297, "ShowInEdit", true);
                commands.AddComponentParameter(298, "ChildContent", (RenderFragment)(content => content.AddContent(299, Localizer["Cancel"].Value)));
                commands.CloseComponent();
                commands.AddMarkupContent(300, "\r\n                                            ");
                commands.OpenComponent<GridCommandButton>(301);
                commands.AddComponentParameter(302, "Command", "Delete");
                commands.AddComponentParameter(303, "Class", "btn btn-danger");
                commands.AddComponentParameter(304, "ChildContent", (RenderFragment)(content => content.AddContent(305, Localizer["Delete"].Value)));
                commands.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDeleteCourseWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(314);
        builder.AddComponentParameter(315, "Modal", true);
        // Visibility lives in the view model. VisibleChanged writes it back when the window's own
        // Close action hides it, so the flag and the window stay in step.
        builder.AddComponentParameter(316, "Visible", ManageOrgUsersVM.deleteCourseModalShow);
        builder.AddComponentParameter(317, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ManageOrgUsersVM.deleteCourseModalShow = visible));
        builder.AddComponentParameter(318, "WindowTitle", (RenderFragment)(header =>
        {
            header.OpenElement(319, "strong");
            header.AddContent(320, Localizer["Delete Group Course"].Value);
            header.CloseElement();
        }));
        builder.AddComponentParameter(321, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(322);
            actions.AddComponentParameter(323, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddComponentParameter(324, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(325, "div");
            content.AddAttribute(326, "class", "k-content k-window-content k-dialog-content");
            content.AddMarkupContent(327, "\r\n            Are you sure you want to delete ");
            // The message reads the course and group names from the view model, so both must be
            // set before the flag is raised.
            content.AddContent(328, ManageOrgUsersVM.CourseDelete.Name);
            content.AddContent(329, " from ");
            content.AddContent(330, ManageOrgUsersVM.CurrentGroup.Name);
            content.AddMarkupContent(331, "?\r\n        ");
            content.CloseElement();
            content.AddMarkupContent(332, "\r\n        ");
            content.OpenElement(333, "div");
            content.AddAttribute(334, "class", "d-flex justify-content-center course-creator-modal");
            content.OpenComponent<TelerikButton>(335);
            content.AddComponentParameter(336, "Class", "btn btn-sm btn-dark mx-2");
            // Cancel and Confirm both call the view model, which owns closing the window and
            // performing the removal.
            content.AddComponentParameter(337, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageOrgUsersVM.CloseDeleteCourseModal));
            content.AddComponentParameter(338, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(339, "<i class=\"fas fa-ban white\" aria-hidden=\"true\"></i>");
                button.AddContent(340, Localizer["Cancel"].Value);
            }));
            content.CloseComponent();
            content.AddMarkupContent(341, "\r\n                ");
            content.OpenComponent<TelerikButton>(342);
            content.AddComponentParameter(343, "Class", "btn btn-sm btn-danger mx-2");
            content.AddComponentParameter(344, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageOrgUsersVM.ConfirmDeleteCourse));
            content.AddComponentParameter(345, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(346, "<i class=\"fas fa-trash white\" aria-hidden=\"true\"></i>");
                button.AddContent(347, Localizer["Confirm"].Value);
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderDeleteGroupWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(349);
        builder.AddComponentParameter(350, "Modal", true);
        // The same two-way visibility pattern as the course window, driven by the group-delete
        // flag.
        builder.AddComponentParameter(351, "Visible", ManageOrgUsersVM.deleteGroupModalShow);
        builder.AddComponentParameter(352, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => ManageOrgUsersVM.deleteGroupModalShow = visible));
        builder.AddComponentParameter(353, "WindowTitle", (RenderFragment)(header =>
        {
            header.OpenElement(354, "strong");
            header.AddContent(355, Localizer["Delete Group"].Value);
            header.CloseElement();
        }));
        builder.AddComponentParameter(356, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(357);
            actions.AddComponentParameter(358, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddComponentParameter(359, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(360, "div");
            content.AddAttribute(361, "class", "k-content k-window-content k-dialog-content");
            content.AddMarkupContent(362, "\r\n            Are you sure you want to delete group ");
            // Reads the group name from GroupToDelete, so that must be set before the window is
            // shown.
            content.AddContent(363, ManageOrgUsersVM.GroupToDelete.Name);
            content.AddMarkupContent(364, "?\r\n        ");
            content.CloseElement();
            content.AddMarkupContent(365, "\r\n        ");
            content.OpenElement(366, "div");
            content.AddAttribute(367, "class", "d-flex justify-content-center course-creator-modal");
            content.OpenComponent<TelerikButton>(368);
            content.AddComponentParameter(369, "Class", "btn btn-sm btn-dark mx-2");
            content.AddComponentParameter(370, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageOrgUsersVM.CloseDeleteGroupModal));
            content.AddComponentParameter(371, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(372, "<i class=\"fas fa-ban white\" aria-hidden=\"true\"></i>");
                button.AddContent(373, Localizer["Cancel"].Value);
            }));
            content.CloseComponent();
            content.AddMarkupContent(374, "\r\n                ");
            content.OpenComponent<TelerikButton>(375);
            content.AddComponentParameter(376, "Class", "btn btn-sm btn-danger mx-2");
            // Confirm hands the deletion to the view model, and Cancel only closes the dialog
            // through it.
            content.AddComponentParameter(377, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageOrgUsersVM.ConfirmDeleteGroup));
            content.AddComponentParameter(378, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(379, "<i class=\"fas fa-trash white\" aria-hidden=\"true\"></i>");
                button.AddContent(380, Localizer["Confirm"].Value);
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
