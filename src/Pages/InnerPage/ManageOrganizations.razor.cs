/*
 * Renders a page, built by hand as a render tree, where a signed-in user views and edits
 * organizations in a Telerik grid. On initialization it reads the user's role from a claim and the
 * user's organization name from a cache, then passes both to the injected view model, which loads
 * the data. Each render reads the view model's organizations, loading flag and modal flags. Grid
 * create, update, delete, view, image-setup and upload events are sent back to the view model's
 * handlers. Two modal windows, for delete confirmation and image cropping, bind their visibility
 * to view model flags in both directions.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.Extensions.Localization;
using Telerik.DataSource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Telerik.Blazor;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using APIServices.Implementations;
using BelraNo.Client.ViewModels.Implementations;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;

namespace BelraNo.Client.Pages.InnerPage;

/// <summary>
/// Access goes through the "Supervisor" authorization policy, and the page renders inside
/// BigPageLayout at the /organizations/manage route.
/// </summary>
[Authorize(Policy = "Supervisor")]
[Route("/organizations/manage")]
[Layout(typeof(BigPageLayout))]
public class ManageOrganizations : ComponentBase
{
    /// <summary>
    /// Awaited once in OnInitializedAsync to read the role claim of the current user.
    /// </summary>
    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationState { get; set; }
    /// <summary>
    /// Dereferenced with the null-forgiving operator in OnInitializedAsync, so the container must
    /// register UserInfoCache.
    /// </summary>
    [Inject]
    private UserInfoCache? userInfoCache { get; set; }
    /// <summary>
    /// Shared state between this page and its handlers: the organization list, the loading flag,
    /// the modal flags, the organization picked for deletion and the notification reference.
    /// </summary>
    [Inject]
    private IManageOrganizationViewModel ManageOrgVM { get; set; }
    [Inject]
    private IStringLocalizer<ManageOrganizations> Localizer { get; set; }

    /// <summary>
    /// Holds the localized page title, set at the start of OnInitializedAsync. The heading passes
    /// it through the localizer a second time; when no entry matches, the standard localizer
    /// returns the key unchanged.
    /// </summary>
    private string title;
    /// <summary>
    /// Left at the enum's default value if the claim does not parse. It decides whether each row
    /// gets a Delete button.
    /// </summary>
    private UserRole userRole;

    /// <summary>
    /// Sequence numbers are hard-coded literals so that Blazor's diffing can match frames across
    /// renders. Each number must stay tied to its source position; computing them would make the
    /// diff treat unchanged frames as new.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
        builder.CloseComponent();

        builder.OpenComponent<NavBarMain>(4);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex flex-row flex-wrap");
        builder.OpenComponent<SideBar>(8);
        builder.CloseComponent();
        // Only the grid area is swapped for the loader. The notification and the two windows below
        // are built on every render, so the toast reference capture runs whether or not data is
        // loading.
        if (ManageOrgVM.IsLoading)
        {
            builder.OpenComponent<Loader>(9);
            builder.AddComponentParameter(10, "LoadingText", (string)Localizer["Loading organizations"]);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12 col-md-9 ps-md-1 d-flex flex-column");
            builder.OpenElement(13, "h1");
            builder.AddAttribute(14, "class");
            builder.AddContent(15, (string)Localizer[title]);
            builder.CloseElement();

            // Inline editing fires OnCreate, OnUpdate and OnDelete with GridCommandEventArgs that
            // carry the edited row. Persisting the change and refreshing Organizations is left to
            // the view model handlers.
            builder.OpenComponent<TelerikGrid<OrganizationDto>>(17);
            builder.AddComponentParameter(18, "Data", ManageOrgVM.Organizations);
            builder.AddComponentParameter(19, "Pageable", true);
            builder.AddComponentParameter(20, "Sortable", true);
            builder.AddComponentParameter(21, "Resizable", true);
            builder.AddComponentParameter(22, "PageSize", 20);
            builder.AddComponentParameter(23, "EditMode", GridEditMode.Inline);
            builder.AddComponentParameter(24, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddComponentParameter(25, "OnCreate", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageOrgVM.CreateOrg));
            builder.AddComponentParameter(26, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageOrgVM.UpdateOrg));
            builder.AddComponentParameter(27, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageOrgVM.DeleteOrg));
            // The toolbar and the column set come from separate builder methods. Their frames live
            // in their own fragments, so their sequence numbers only need to be stable within each
            // method.
            builder.AddComponentParameter(28, "GridToolBarTemplate", (RenderFragment)BuildToolBar);
            builder.AddComponentParameter(39, "GridColumns", (RenderFragment)BuildColumns);
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenComponent<TelerikNotification>(121);
        builder.AddComponentParameter(122, "Class", "telerik-notification");
        // Hands the rendered notification component to the view model, so view model code can show
        // toasts without holding a reference to the page.
        builder.AddComponentReferenceCapture(123, value => ManageOrgVM.NotificationToast = (TelerikNotification)value);
        builder.CloseComponent();

        builder.OpenComponent<TelerikWindow>(125);
        builder.AddComponentParameter(126, "Modal", true);
        // The window's Close action raises VisibleChanged, and the lambda writes the new value
        // back to deleteModalShow. Without it the flag would stay true, and the next render would
        // open the window again.
        builder.AddComponentParameter(127, "Visible", ManageOrgVM.deleteModalShow);
        builder.AddComponentParameter(128, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { ManageOrgVM.deleteModalShow = value; }));
        builder.AddAttribute(129, "WindowTitle", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenElement(130, "strong");
            titleBuilder.AddContent(131, (string)Localizer["Delete organization"]);
            titleBuilder.CloseElement();
        }));
        builder.AddAttribute(132, "WindowActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<WindowAction>(133);
            actionsBuilder.AddComponentParameter(134, "Name", "Close");
            actionsBuilder.CloseComponent();
        }));
        // Content comes from BuildDeleteWindowContent, which reads ManageOrgVM.OrgToDelete.
        builder.AddAttribute(135, "WindowContent", (RenderFragment)BuildDeleteWindowContent);
        builder.CloseComponent();

        builder.OpenComponent<TelerikWindow>(158);
        builder.AddComponentParameter(159, "Modal", true);
        // Two-way bound to CropImageModalShow in the same way as the delete window.
        builder.AddComponentParameter(160, "Visible", ManageOrgVM.CropImageModalShow);
        builder.AddComponentParameter(161, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { ManageOrgVM.CropImageModalShow = value; }));
        builder.AddAttribute(162, "WindowTitle", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenElement(163, "strong");
            titleBuilder.AddContent(164, (string)Localizer["Crop organization image"]);
            titleBuilder.CloseElement();
        }));
        builder.AddAttribute(165, "WindowActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<WindowAction>(166);
            actionsBuilder.AddComponentParameter(167, "Name", "Close");
            actionsBuilder.CloseComponent();
        }));
        builder.AddAttribute(168, "WindowContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<UploadImage>(169);
            // UploadImage reports its result as a string through the Upload callback, and
            // ManageOrgVM.Upload handles that result.
            contentBuilder.AddComponentParameter(170, "Upload", EventCallback.Factory.Create<string>(this, ManageOrgVM.Upload));
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The Add command puts the grid into insert mode with a new row; OnCreate fires only when that
    /// row is saved.
    /// </summary>
    private void BuildToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridCommandButton>(29);
        builder.AddComponentParameter(30, "class", "btn btn-sm btn-secondary");
        builder.AddComponentParameter(31, "Command", "Add");
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddMarkupContent(33, "<i class=\"fas fa-plus\"></i>");
            buttonBuilder.AddContent(34, (string)Localizer["Add a new organization"]);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(35, "<span class=\"k-toolbar-spacer\"></span>");
        builder.OpenComponent<GridSearchBox>(36);
        builder.AddComponentParameter(37, "Class", "align-self-end");
        // The search box filters the grid's Data in place. The 200 ms debounce waits for typing to
        // pause before re-filtering.
        builder.AddComponentParameter(38, "DebounceDelay", 200);
        builder.CloseComponent();
    }

    /// <summary>
    /// The columns are Logo, Name, Long Name, Parent Organization and a command column. Field names
    /// must match OrganizationDto property names, since the grid binds, sorts and filters by those
    /// strings.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridColumn>(40);
        builder.AddComponentParameter(41, "Field", "LogoURL");
        builder.AddComponentParameter(42, "Title", (string)Localizer["Logo"]);
        builder.AddComponentParameter(43, "Width", "275px");
        // The template receives the row item as object and casts it to OrganizationDto to read the
        // logo URL for the img tag.
        builder.AddAttribute(44, "Template", (RenderFragment<object>)(context => logoBuilder =>
        {
            var org = context as OrganizationDto;
            logoBuilder.OpenElement(45, "img");
            logoBuilder.AddAttribute(46, "src", org.LogoURL);
            logoBuilder.AddAttribute(47, "class", "company-logo");
            logoBuilder.AddAttribute(48, "alt", "Company logo");
            logoBuilder.CloseElement();
        }));
        builder.AddAttribute(49, "EditorTemplate", (RenderFragment<object>)(context => editorBuilder =>
        {
            editorBuilder.OpenComponent<TelerikButton>(50);
            editorBuilder.AddComponentParameter(51, "Class", "btn btn-secondary");
            // In edit mode the logo cell shows a button instead of a text input. The button hands
            // the row being edited to ImageModalShow, and what happens next is up to the view
            // model.
            editorBuilder.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ManageOrgVM.ImageModalShow(context as OrganizationDto)));
            editorBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(54, (string)Localizer["Setup Image"])));
            editorBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(56);
        builder.AddComponentParameter(57, "Field", "Name");
        builder.AddComponentParameter(58, "Title", (string)Localizer["Name"]);
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(60);
        builder.AddComponentParameter(61, "Field", "LongName");
        builder.AddComponentParameter(62, "Title", (string)Localizer["Long Name"]);
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(64);
        builder.AddComponentParameter(65, "Field", "OrganizationParentId");
        builder.AddComponentParameter(66, "Title", (string)Localizer["Parent Organization"]);
        builder.AddAttribute(67, "Template", (RenderFragment<object>)(context => parentBuilder =>
        {
            var org = context as OrganizationDto;
            // A row with no parent renders an empty div instead of a blank paragraph.
            if (!org.OrganizationParentId.HasValue)
            {
                parentBuilder.AddMarkupContent(68, "<div></div>");
                return;
            }
            parentBuilder.OpenElement(69, "p");
            parentBuilder.AddAttribute(70, "class", "mb-0");
            // The parent name is looked up in the currently loaded list; a parent outside it (a
            // Supervisor's own organization's parent) shows no name.
            parentBuilder.AddContent(71, ManageOrgVM.Organizations.FirstOrDefault(o => o.OrganizationId == org.OrganizationParentId)?.Name);
            parentBuilder.CloseElement();
        }));
        builder.AddAttribute(72, "EditorTemplate", (RenderFragment<object>)(context => editorBuilder =>
        {
            var org = context as OrganizationDto;
            // Only the row itself is left out of the parent choices. For example, with
            // organizations 1, 2 and 3 loaded, editing 2 offers 1 and 3.
            var otherOrgs = ManageOrgVM.Organizations.Where(o => o.OrganizationId != org.OrganizationId).ToList();
            editorBuilder.OpenComponent<TelerikDropDownList<OrganizationDto, int?>>(73);
            editorBuilder.AddComponentParameter(74, "Class", "w-100");
            editorBuilder.AddComponentParameter(75, "Data", otherOrgs);
            // Choosing the default text maps to a null value, which clears the parent.
            editorBuilder.AddComponentParameter(76, "DefaultText", "No Parent Org");
            editorBuilder.AddComponentParameter(77, "TextField", "Name");
            editorBuilder.AddComponentParameter(78, "ValueField", "OrganizationId");
            editorBuilder.AddComponentParameter(79, "Value", org.OrganizationParentId);
            // Writes the picked id straight onto the row object the grid is editing, so OnUpdate
            // or OnCreate sees it in the event item. ValueExpression gives the dropdown the
            // field's identity for validation.
            editorBuilder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? value) => { org.OrganizationParentId = value; }));
            editorBuilder.AddComponentParameter(81, "ValueExpression", (Expression<Func<int?>>)(() => org.OrganizationParentId));
            editorBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GridCommandColumn>(83);
        builder.AddAttribute(84, "ChildContent", (RenderFragment<object>)(context => commandBuilder =>
        {
            commandBuilder.OpenComponent<GridCommandButton>(85);
            commandBuilder.AddComponentParameter(86, "class", "btn btn-sm btn-warning shadow-none");
            commandBuilder.AddComponentParameter(87, "Command", "Edit");
            commandBuilder.AddAttribute(88, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(89, "<i class=\"far fa-edit text-white\"></i>");
                buttonBuilder.AddContent(90, (string)Localizer["Edit"]);
            }));
            commandBuilder.CloseComponent();
            // Checked each time the command cell renders. The Delete button appears only when the
            // parsed role is SuperAdmin; every other role, including a failed parse, gets Edit,
            // Save, Cancel and View.
            if (userRole == UserRole.SuperAdmin)
            {
                commandBuilder.OpenComponent<GridCommandButton>(91);
                commandBuilder.AddComponentParameter(92, "class", "btn btn-sm btn-danger shadow-none");
                commandBuilder.AddComponentParameter(93, "Command", "Delete");
                // With ShowInEdit false, Delete and View are hidden while a row is in edit mode.
                // Save and Cancel set it to true and appear in edit mode.
                commandBuilder.AddComponentParameter(94, "ShowInEdit", false);
                commandBuilder.AddAttribute(95, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(96, "<i class=\"fas fa-trash-alt \"></i>");
                    buttonBuilder.AddContent(97, (string)Localizer["Delete"]);
                }));
                commandBuilder.CloseComponent();
            }
            commandBuilder.OpenComponent<GridCommandButton>(98);
            commandBuilder.AddComponentParameter(99, "class", "btn btn-sm btn-secondary shadow-none");
            commandBuilder.AddComponentParameter(100, "Command", "Save");
            commandBuilder.AddComponentParameter(101, "Icon", SvgIcon.Save);
            commandBuilder.AddComponentParameter(102, "ShowInEdit", true);
            commandBuilder.AddAttribute(103, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(104, (string)Localizer["Save"])));
            commandBuilder.CloseComponent();

            commandBuilder.OpenComponent<GridCommandButton>(106);
            commandBuilder.AddComponentParameter(107, "class", "btn btn-sm btn-danger shadow-none");
            commandBuilder.AddComponentParameter(108, "Command", "Cancel");
            commandBuilder.AddComponentParameter(109, "Icon", SvgIcon.Cancel);
            commandBuilder.AddComponentParameter(110, "ShowInEdit", true);
            commandBuilder.AddAttribute(111, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(112, (string)Localizer["Cancel"])));
            commandBuilder.CloseComponent();

            commandBuilder.OpenComponent<GridCommandButton>(114);
            commandBuilder.AddComponentParameter(115, "Class", "btn btn-sm btn-secondary shadow-none");
            // View uses OnClick instead of a built-in command, so the grid takes no action itself.
            // goToOrg receives the args, which hold the clicked row.
            commandBuilder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this, (GridCommandEventArgs args) => { ManageOrgVM.goToOrg(args); }));
            commandBuilder.AddComponentParameter(117, "ShowInEdit", false);
            commandBuilder.AddAttribute(118, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(119, (string)Localizer["View"])));
            commandBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the body of the delete confirmation window. The text reads
    /// ManageOrgVM.OrgToDelete.Name, so OrgToDelete must be set whenever this content is rendered.
    /// </summary>
    private void BuildDeleteWindowContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "k-content k-window-content k-dialog-content");
        builder.AddMarkupContent(138, "Are you sure you want to delete organization ");
        builder.AddContent(139, ManageOrgVM.OrgToDelete.Name);
        builder.AddMarkupContent(140, "?");
        builder.CloseElement();

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "d-flex justify-content-center course-creator-modal");
        builder.OpenComponent<TelerikButton>(144);
        builder.AddComponentParameter(145, "Class", "btn btn-sm btn-dark mx-2");
        // Cancel calls CloseDeleteModal and Confirm calls ConfirmDelete. Clearing deleteModalShow
        // and removing the organization are left to those handlers.
        builder.AddComponentParameter(146, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageOrgVM.CloseDeleteModal));
        builder.AddAttribute(147, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddMarkupContent(148, "<i class=\"fas fa-ban white\" aria-hidden=\"true\"></i>");
            buttonBuilder.AddContent(149, (string)Localizer["Cancel"]);
        }));
        builder.CloseComponent();
        builder.OpenComponent<TelerikButton>(151);
        builder.AddComponentParameter(152, "Class", "btn btn-sm btn-danger mx-2");
        builder.AddComponentParameter(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageOrgVM.ConfirmDelete));
        builder.AddAttribute(154, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddMarkupContent(155, "<i class=\"fas fa-trash white\" aria-hidden=\"true\"></i>");
            buttonBuilder.AddContent(156, (string)Localizer["Confirm"]);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Blazor renders once at the first await. Setting title before awaiting lets that render show
    /// the page title while authentication and user info are still pending.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        title = Localizer["Organizations"];
        var auth = await AuthenticationState;
        // The principal must carry an "extension_MarvinRole" claim. If it does not, FirstOrDefault
        // returns null and reading Value throws before the view model is initialized.
        var role = auth.User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole").Value;
        // Parsing ignores case, so "superadmin" yields UserRole.SuperAdmin. The result is not
        // checked; on failure userRole is set to the default UserRole value and the page
        // continues.
        Enum.TryParse(role, true, out userRole);

        try
        {
            // The cached user info supplies the organization name, which the view model receives
            // together with the role to decide which organizations to load.
            var userInfo = await userInfoCache!.GetUserInfo();
            await ManageOrgVM.InitializeViewModel(userRole, userInfo.OrganizationName);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Redirect sends the browser to the sign-in flow to get a token, leaving the view
            // model uninitialized on this visit.
            exception.Redirect();
        }
    }

    protected override void OnParametersSet()
    {

    }
}
