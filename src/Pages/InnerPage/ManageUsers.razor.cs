/*
 * Renders the user administration page, guarded by the Supervisor authorization policy, by
 * building its render tree by hand over an injected view model. The view model holds all of the
 * page state: the user list, the row being edited, organizations, modal flags, and the
 * registration and import settings. OnInitializedAsync loads the view model with the cascaded
 * authentication state, and until UserDtos is non-null a loader stands in for the grid. Grid edits
 * and deletes, the add-user submit, delete confirmation and file import each forward to a view
 * model handler. The page writes bound values and captured component references back into the view
 * model, and the current user's userRole decides whether organizations are picked from a list or
 * shown as plain text.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Serilog;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;

namespace BelraNo.Client.Pages.InnerPage;

/// <summary>
/// Main component for the manage users page.
/// </summary>
[Authorize(Policy = "Supervisor")]
[Layout(typeof(BigPageLayout))]
[Route("/users/manage")]
public class ManageUsers : ComponentBase
{
    /// <summary>
    /// Injected view model for the manage users page
    /// </summary>
    [Inject] private IManageUserViewModel ManageUserVM { get; set; }

    /// <summary>
    /// Localized string with all the translations
    /// </summary>
    [Inject] private IStringLocalizer<ManageUsers> Localizer { get; set; }

    /// <summary>
    /// Title, translated once each time the page is created.
    /// </summary>
    private string title;

    /// <summary>
    /// Supplied by an enclosing authentication state provider and handed, still as an unawaited
    /// task, to the view model during initialization.
    /// </summary>
    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Blazor renders once when the awaited call yields and again when this task completes, so
    /// BuildRenderTree must cope with a view model that is not yet loaded; the UserDtos null check
    /// handles that case.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Set before the await so the PageTitle in the first render already has text while the
        // users are still loading.
        title = Localizer["Users"];
        try
        {
            // The null-forgiving operator only silences the nullability warning; a missing
            // cascading value would still reach the view model as null.
            await ManageUserVM.InitializeViewModel(AuthenticationState!);
        }
        catch (AccessTokenNotAvailableException exception)
        {
            // Redirect sends the browser into the authentication flow to obtain a token.
            // Initialization is then left unfinished, so the page keeps showing the loader until
            // navigation happens.
            exception.Redirect();
        }
    }

    protected override void OnParametersSet()
    {
    }

    /// <summary>
    /// Each frame's sequence number is fixed in source order and must be unique within this
    /// builder, because Blazor's diff matches frames across renders by these numbers. The nested
    /// fragments continue the same series, for example the toolbar's 29 to 44 between 28 and 45,
    /// and the column builders' 46 to 150 before 151. Reusing a number or computing one at run time
    /// would make the diff rebuild or mismatch elements. The notification, add-user form and both
    /// windows sit after the closing of the row and main column, outside the grid layout.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle writes its child content into the document head, so the browser tab shows the
        // localized title.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, " ");
        builder.OpenComponent<NavBarMain>(4);
        builder.CloseComponent();
        builder.AddMarkupContent(5, " ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row h-100");
        builder.OpenComponent<SideBar>(8);
        builder.CloseComponent();
        builder.AddMarkupContent(9, " ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col-12 col-md-9");
        builder.OpenElement(12, "h1");
        builder.AddAttribute(13, "class", "text-center");
        builder.AddContent(14, Localizer[title].Value);
        builder.CloseElement();
        // Null means not loaded yet. A loaded but empty list still takes the else branch and shows
        // an empty grid.
        if (ManageUserVM.UserDtos == null)
        {
            builder.OpenComponent<Loader>(15);
            builder.AddComponentParameter(16, "LoadingText", Localizer["Loading users"].Value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "w-100");
            // Inline edit mode swaps the cells of the edited row for the EditorTemplates defined
            // in BuildColumns. The grid's built-in Save and Delete commands raise OnUpdate and
            // OnDelete, and the view model receives the GridCommandEventArgs that carry the row
            // item.
            builder.OpenComponent<TelerikGrid<UserInfoDto>>(19);
            builder.AddComponentParameter(20, "Data", ManageUserVM.UserDtos);
            builder.AddComponentParameter(21, "EditMode", GridEditMode.Inline);
            builder.AddComponentParameter(22, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageUserVM.UpdateHandler));
            builder.AddComponentParameter(23, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageUserVM.DeleteHandler));
            builder.AddComponentParameter(24, "Pageable", true);
            // OnStateInit fires while the grid builds its initial state, before it shows data, so
            // the view model gets its one chance to set the starting grid state.
            builder.AddComponentParameter(25, "OnStateInit", EventCallback.Factory.Create<GridStateEventArgs<UserInfoDto>>(this, OnGridStateInit));
            builder.AddComponentParameter(26, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddComponentParameter(27, "Class", "k-overflow-y-scroll k-overflow-x-scroll user-list");
            // Toolbar and columns are passed as render fragments that the grid invokes inside its
            // own subtree when it renders.
            builder.AddAttribute(28, "GridToolBarTemplate", (RenderFragment)BuildToolbar);
            builder.AddAttribute(45, "GridColumns", (RenderFragment)BuildColumns);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(151, " ");

        builder.OpenComponent<TelerikNotification>(152);
        builder.AddComponentParameter(153, "Class", "telerik-notification");
        // Reference capture runs only after this component has rendered, so CreateUserRef is null
        // during OnInitializedAsync and the first render. The view model can use it only from
        // later event handlers.
        builder.AddComponentReferenceCapture(154, reference => ManageUserVM.CreateUserRef = (TelerikNotification)reference);
        builder.CloseComponent();
        builder.AddMarkupContent(155, " ");

        // OnValidSubmit fires only when the validators in the form report no errors for
        // RegisterParameters, and only then is HandleValidSubmit called. The modal markup itself
        // lives inside the form's child content, so the submit button is inside the form.
        builder.OpenComponent<EditForm>(156);
        builder.AddComponentParameter(157, "Model", ManageUserVM.RegisterParameters);
        builder.AddComponentParameter(158, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ManageUserVM.HandleValidSubmit));
        builder.AddAttribute(159, "ChildContent", (RenderFragment<EditContext>)BuildAddUserForm);
        builder.CloseComponent();
        builder.AddMarkupContent(264, " ");

        builder.OpenComponent<TelerikWindow>(265);
        builder.AddComponentParameter(266, "Modal", true);
        // Visible reads deleteModalShow, and VisibleChanged writes it back when the window's own
        // Close action hides it. This keeps the flag and the window in step; without the
        // write-back, the next render would reopen a window the user had closed.
        builder.AddComponentParameter(267, "Visible", ManageUserVM.deleteModalShow);
        builder.AddComponentParameter(268, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
        {
            ManageUserVM.deleteModalShow = value;
        }));
        // Title, action and content fragments are supplied separately because the window renders
        // each one in its own region.
        builder.AddAttribute(269, "WindowTitle", (RenderFragment)BuildDeleteTitle);
        builder.AddAttribute(272, "WindowActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<WindowAction>(273);
            actionsBuilder.AddComponentParameter(274, "Name", "Close");
            actionsBuilder.CloseComponent();
        }));
        builder.AddAttribute(275, "WindowContent", (RenderFragment)BuildDeleteContent);
        builder.CloseComponent();
        builder.AddMarkupContent(297, " ");

        // Import window, fixed at 1000 by 600 pixels, centered and modal. It opens when the
        // toolbar's Import button sets ShowImportModal, and VisibleChanged copies closes back into
        // that flag.
        builder.OpenComponent<TelerikWindow>(298);
        builder.AddComponentParameter(299, "Class", "demo-window");
        builder.AddComponentParameter(300, "Width", "1000px");
        builder.AddComponentParameter(301, "Height", "600px");
        builder.AddComponentParameter(302, "Centered", true);
        builder.AddComponentParameter(303, "Modal", true);
        builder.AddComponentParameter(304, "Visible", ManageUserVM.ShowImportModal);
        builder.AddComponentParameter(305, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
        {
            ManageUserVM.ShowImportModal = value;
        }));
        builder.AddAttribute(306, "WindowTitle", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddMarkupContent(307, "<strong>Creating data</strong>");
        }));
        builder.AddAttribute(308, "WindowActions", (RenderFragment)BuildImportActions);
        builder.AddAttribute(312, "WindowContent", (RenderFragment)BuildImportContent);
        // Gives the view model the window instance after render, so it can act on the window
        // directly rather than only through ShowImportModal.
        builder.AddComponentReferenceCapture(420, reference => ManageUserVM.TelerikWindow = (TelerikWindow)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// Adapter that hands the grid's state-init event to the view model unchanged.
    /// </summary>
    private void OnGridStateInit(GridStateEventArgs<UserInfoDto> args)
    {
        ManageUserVM.OnStateInitHandler(args);
    }

    /// <summary>
    /// The Add button has no Blazor handler. Its data-bs-toggle and data-bs-target attributes let
    /// the Bootstrap script open the element with id addUser, which BuildAddUserForm renders.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "class", "btn btn-sm btn-secondary add-student-btn");
        builder.AddAttribute(32, "data-bs-toggle", "modal");
        builder.AddAttribute(33, "data-bs-target", "#addUser");
        builder.AddMarkupContent(34, "<i class=\"fas fa-plus text-light\"></i>");
        builder.AddContent(35, Localizer["Add"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(36, " ");
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "class", "btn btn-sm btn-secondary");
        // Setting ShowImportModal inside an EventCallback makes Blazor re-render this component
        // afterwards, and that re-render makes the import window visible.
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            ManageUserVM.ShowImportModal = true;
        }));
        builder.AddContent(41, Localizer["Import"].Value);
        builder.CloseElement();
        // The spacer pushes the search box to the far end of the toolbar.
        builder.AddMarkupContent(42, " <span class=\"k-toolbar-spacer\"></span> ");
        builder.OpenComponent<GridSearchBox>(43);
        // The search box waits for 200 milliseconds without typing before it filters, so each
        // keystroke does not trigger a search.
        builder.AddComponentParameter(44, "DebounceDelay", 200);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each Field string must match a UserInfoDto property name exactly, because the grid looks the
    /// value up by name. Columns with Editable false stay read-only in edit mode. Columns with an
    /// EditorTemplate show that template instead of the default editor.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridColumn>(46);
        builder.AddComponentParameter(47, "Field", "UserName");
        builder.AddComponentParameter(48, "Title", Localizer["Username"].Value);
        builder.AddComponentParameter(49, "Width", "150px");
        // EditorTemplate fragments receive the edited row as a plain object, which each builder
        // below casts back to UserInfoDto.
        builder.AddAttribute(50, "EditorTemplate", (RenderFragment<object>)BuildUserNameEditor);
        builder.CloseComponent();
        builder.AddMarkupContent(54, " ");
        builder.OpenComponent<GridColumn>(55);
        builder.AddComponentParameter(56, "Field", "OrganizationName");
        builder.AddComponentParameter(57, "Title", Localizer["Organization"].Value);
        builder.AddComponentParameter(58, "Width", "150px");
        builder.AddAttribute(59, "EditorTemplate", (RenderFragment<object>)BuildOrganizationEditor);
        builder.CloseComponent();
        builder.AddMarkupContent(73, " ");
        builder.OpenComponent<GridColumn>(74);
        builder.AddComponentParameter(75, "Field", "UserRole");
        builder.AddComponentParameter(76, "Title", Localizer["Access"].Value);
        builder.AddComponentParameter(77, "Width", "150px");
        builder.AddAttribute(78, "EditorTemplate", (RenderFragment<object>)BuildUserRoleEditor);
        builder.CloseComponent();
        builder.AddMarkupContent(86, " ");
        builder.OpenComponent<GridColumn>(87);
        builder.AddComponentParameter(88, "Field", "AccessOpen");
        builder.AddComponentParameter(89, "Title", Localizer["Access open"].Value);
        builder.AddComponentParameter(90, "Width", "150px");
        builder.AddAttribute(91, "EditorTemplate", (RenderFragment<object>)BuildAccessOpenEditor);
        builder.CloseComponent();
        builder.AddMarkupContent(99, " ");
        builder.OpenComponent<GridColumn>(100);
        builder.AddComponentParameter(101, "Field", "UserID");
        builder.AddComponentParameter(102, "Title", Localizer["Identification"].Value);
        builder.AddComponentParameter(103, "Editable", false);
        builder.AddComponentParameter(104, "Width", "100px");
        builder.CloseComponent();
        builder.AddMarkupContent(105, " ");
        builder.OpenComponent<GridColumn>(106);
        builder.AddComponentParameter(107, "Field", "LastLoginDate");
        builder.AddComponentParameter(108, "Title", Localizer["Last logged in"].Value);
        builder.AddComponentParameter(109, "Editable", false);
        builder.AddComponentParameter(110, "Width", "200px");
        builder.CloseComponent();
        builder.AddMarkupContent(111, " ");
        builder.OpenComponent<GridColumn>(112);
        builder.AddComponentParameter(113, "Field", "AccessDateCreated");
        builder.AddComponentParameter(114, "Title", Localizer["Created"].Value);
        builder.AddComponentParameter(115, "Editable", false);
        builder.AddComponentParameter(116, "Width", "200px");
        builder.CloseComponent();
        builder.AddMarkupContent(117, " ");
        builder.OpenComponent<GridCommandColumn>(118);
        builder.AddComponentParameter(119, "Width", "100px");
        builder.AddAttribute(120, "ChildContent", (RenderFragment<object>)BuildCommandButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// Rendering this template has a side effect: it records the row being edited in
    /// CurrentlyEditedUser. The name is then shown as a heading rather than an input, so it cannot
    /// be changed inline. If the context is not a UserInfoDto, the as cast yields null and reading
    /// UserName throws.
    /// </summary>
    private RenderFragment BuildUserNameEditor(object context) => editorBuilder =>
    {
        ManageUserVM.CurrentlyEditedUser = context as UserInfoDto;
        editorBuilder.OpenElement(51, "h5");
        editorBuilder.AddAttribute(52, "class", "mb-0");
        editorBuilder.AddContent(53, ManageUserVM.CurrentlyEditedUser.UserName);
        editorBuilder.CloseElement();
    };

    /// <summary>
    /// Admins get a select bound to CurrentlyEditedUserOrganization; everyone else sees the row's
    /// organization name as plain text. This builder reads CurrentlyEditedUser without setting it,
    /// so it relies on the UserName column's template having already recorded the same row.
    /// </summary>
    private RenderFragment BuildOrganizationEditor(object context) => editorBuilder =>
    {
        if (ManageUserVM.userRole == UserRole.Admin)
        {
            editorBuilder.OpenElement(60, "select");
            editorBuilder.AddAttribute(61, "class", "form-select shadow-none");
            // BindConverter formats the nullable id as text for the select's value, giving an
            // empty string for null.
            editorBuilder.AddAttribute(62, "value", BindConverter.FormatValue(ManageUserVM.CurrentlyEditedUserOrganization, culture: null));
            // CreateBinder parses the chosen option's text back to int? and stores it. The current
            // value is also passed in so the binder can compare against it.
            editorBuilder.AddAttribute(63, "onchange", EventCallback.Factory.CreateBinder(this, (int? value) =>
            {
                ManageUserVM.CurrentlyEditedUserOrganization = value;
            }, ManageUserVM.CurrentlyEditedUserOrganization, culture: null));
            // Tells the diff that onchange updates the value attribute, so Blazor keeps the DOM
            // value and the bound field in step, as two-way binding does.
            editorBuilder.SetUpdatesAttributeName("value");
            editorBuilder.OpenElement(64, "option");
            // Placeholder option: it is initially selected but disabled and hidden, so the select
            // starts blank and the user cannot choose it again.
            editorBuilder.AddAttribute(65, "value", "none");
            editorBuilder.AddAttribute(66, "selected");
            editorBuilder.AddAttribute(67, "disabled");
            editorBuilder.AddAttribute(68, "hidden");
            editorBuilder.CloseElement();
            foreach (OrganizationDto organization in ManageUserVM.Organizations)
            {
                editorBuilder.OpenElement(69, "option");
                // The option value is the numeric OrganizationId, and the binder turns it back
                // into an int when the user picks that option.
                editorBuilder.AddAttribute(70, "value", organization.OrganizationId);
                editorBuilder.AddContent(71, organization.LongName);
                editorBuilder.CloseElement();
            }
            editorBuilder.CloseElement();
            // Return stops the fragment here, so the read-only name below is rendered only for
            // non-admins.
            return;
        }
        editorBuilder.AddContent(72, ManageUserVM.CurrentlyEditedUser.OrganizationName);
    };

    /// <summary>
    /// The select appears only when the current user's role is at least the edited user's role, by
    /// the enum's underlying values. Otherwise the cell renders nothing in edit mode, so no role
    /// change is possible for that row. Options come from GetViewRole for the current user's role
    /// and carry role names, which CreateBinder&lt;UserRole&gt; parses back to the enum by name.
    /// </summary>
    private RenderFragment BuildUserRoleEditor(object context) => editorBuilder =>
    {
        ManageUserVM.CurrentlyEditedUser = context as UserInfoDto;
        if (ManageUserVM.userRole >= ManageUserVM.CurrentlyEditedUser.UserRole)
        {
            editorBuilder.OpenElement(79, "select");
            editorBuilder.AddAttribute(80, "class", "form-select shadow-none");
            editorBuilder.AddAttribute(81, "value", BindConverter.FormatValue(ManageUserVM.CurrentlyEditedUser.UserRole, culture: null));
            editorBuilder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder<UserRole>(this, value =>
            {
                // Writes straight into the UserRole of the object recorded as CurrentlyEditedUser,
                // which the next OnUpdate then carries to the view model.
                ManageUserVM.CurrentlyEditedUser.UserRole = value;
            }, ManageUserVM.CurrentlyEditedUser.UserRole, culture: null));
            editorBuilder.SetUpdatesAttributeName("value");
            foreach (string role in ManageUserVM.GetViewRole(ManageUserVM.userRole))
            {
                editorBuilder.OpenElement(83, "option");
                editorBuilder.AddAttribute(84, "value", role);
                editorBuilder.AddContent(85, role);
                editorBuilder.CloseElement();
            }
            editorBuilder.CloseElement();
        }
    };

    /// <summary>
    /// Drop-down of the bool values in BoolOptions, bound to the edited row's AccessOpen.
    /// ValueExpression is required alongside Value and ValueChanged so the input can identify the
    /// field it edits; without it, the component cannot bind.
    /// </summary>
    private RenderFragment BuildAccessOpenEditor(object context) => editorBuilder =>
    {
        ManageUserVM.CurrentlyEditedUser = context as UserInfoDto;
        editorBuilder.OpenComponent<TelerikDropDownList<bool, bool>>(92);
        editorBuilder.AddComponentParameter(93, "Data", ManageUserVM.BoolOptions);
        editorBuilder.AddComponentParameter(94, "DefaultText", "");
        editorBuilder.AddComponentParameter(95, "Width", "100%");
        editorBuilder.AddComponentParameter(96, "Value", ManageUserVM.CurrentlyEditedUser.AccessOpen);
        editorBuilder.AddComponentParameter(97, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
        {
            ManageUserVM.CurrentlyEditedUser.AccessOpen = value;
        }));
        editorBuilder.AddComponentParameter(98, "ValueExpression", (Expression<Func<bool>>)(() => ManageUserVM.CurrentlyEditedUser.AccessOpen));
        editorBuilder.CloseComponent();
    };

    /// <summary>
    /// Save and Cancel have ShowInEdit set, so they appear only on a row in edit mode, while Edit
    /// and Delete appear otherwise. The Command names are the grid's built-in commands: Edit opens
    /// inline editing, Save raises OnUpdate, Delete raises OnDelete, and Cancel discards the edit.
    /// </summary>
    private RenderFragment BuildCommandButtons(object context) => commandBuilder =>
    {
        commandBuilder.OpenComponent<GridCommandButton>(121);
        commandBuilder.AddComponentParameter(122, "class", "btn btn-sm btn-secondary shadow-none");
        commandBuilder.AddComponentParameter(123, "Command", "Save");
        commandBuilder.AddComponentParameter(124, "ShowInEdit", true);
        commandBuilder.AddAttribute(125, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(126, "<i class=\"far fa-save\"></i>");
            contentBuilder.AddContent(127, Localizer["Save"].Value);
        }));
        commandBuilder.CloseComponent();
        commandBuilder.AddMarkupContent(128, " ");
        commandBuilder.OpenComponent<GridCommandButton>(129);
        commandBuilder.AddComponentParameter(130, "class", "btn btn-sm btn-warning shadow-none");
        commandBuilder.AddComponentParameter(131, "Command", "Edit");
        commandBuilder.AddAttribute(132, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(133, "<i class=\"far fa-edit text-light\"></i>");
            contentBuilder.AddContent(134, Localizer["Edit"].Value);
        }));
        commandBuilder.CloseComponent();
        commandBuilder.AddMarkupContent(135, " ");
        commandBuilder.OpenComponent<GridCommandButton>(136);
        commandBuilder.AddComponentParameter(137, "class", "btn btn-sm btn-danger shadow-none");
        commandBuilder.AddComponentParameter(138, "Command", "Delete");
        commandBuilder.AddComponentParameter(139, "Icon", SvgIcon.Trash);
        commandBuilder.AddAttribute(140, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(141, "<i class=\"far fa-edit text-light\"></i>");
            contentBuilder.AddContent(142, Localizer["Delete"].Value);
        }));
        commandBuilder.CloseComponent();
        commandBuilder.AddMarkupContent(143, " ");
        commandBuilder.OpenComponent<GridCommandButton>(144);
        commandBuilder.AddComponentParameter(145, "class", "btn btn-sm btn-danger shadow-none");
        commandBuilder.AddComponentParameter(146, "Command", "Cancel");
        commandBuilder.AddComponentParameter(147, "Icon", SvgIcon.Cancel);
        commandBuilder.AddComponentParameter(148, "ShowInEdit", true);
        commandBuilder.AddAttribute(149, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddContent(150, Localizer["Cancel"].Value);
        }));
        commandBuilder.CloseComponent();
    };

    /// <summary>
    /// Bootstrap modal wrapped by the EditForm; its id addUser is what the toolbar's Add button
    /// targets. DataAnnotationsValidator checks the attributes on RegisterParameters when the form
    /// submits and as fields change. Only Email has a ValidationMessage under it, so errors on
    /// other fields show nothing inline.
    /// </summary>
    private RenderFragment BuildAddUserForm(EditContext context) => formBuilder =>
    {
        formBuilder.OpenElement(160, "div");
        formBuilder.AddAttribute(161, "class", "modal fade");
        formBuilder.AddAttribute(162, "id", "addUser");
        formBuilder.AddAttribute(163, "tabindex", "-1");
        formBuilder.AddAttribute(164, "aria-labelledby", "exampleModalLabel");
        formBuilder.AddAttribute(165, "aria-hidden", "true");
        formBuilder.OpenElement(166, "div");
        formBuilder.AddAttribute(167, "class", "modal-dialog");
        formBuilder.OpenElement(168, "div");
        formBuilder.AddAttribute(169, "class", "modal-content");
        formBuilder.OpenElement(170, "div");
        formBuilder.AddAttribute(171, "class", "modal-header");
        formBuilder.OpenElement(172, "h4");
        formBuilder.AddAttribute(173, "class", "modal-title");
        formBuilder.AddMarkupContent(174, "<i class=\"far fa-plus\"></i>");
        formBuilder.AddContent(175, Localizer["Add User"].Value);
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(176, " <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"></button>");
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(177, " ");
        formBuilder.OpenElement(178, "div");
        formBuilder.AddAttribute(179, "class", "modal-body");
        formBuilder.OpenComponent<DataAnnotationsValidator>(180);
        formBuilder.CloseComponent();
        formBuilder.AddMarkupContent(181, " ");
        formBuilder.OpenElement(182, "div");
        formBuilder.AddAttribute(183, "class", "form-row p-3");

        formBuilder.OpenElement(184, "div");
        formBuilder.AddAttribute(185, "class", "form-group");
        formBuilder.OpenElement(186, "label");
        formBuilder.AddContent(187, Localizer["Email"].Value);
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(188, " ");
        formBuilder.OpenComponent<InputText>(189);
        formBuilder.AddComponentParameter(190, "class", "form-control");
        // Value, ValueChanged and ValueExpression spell out two-way binding. ValueExpression lets
        // InputText locate Email in the EditContext, so validation state and messages attach to
        // that field.
        formBuilder.AddComponentParameter(191, "Value", ManageUserVM.RegisterParameters.Email);
        formBuilder.AddComponentParameter(192, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
        {
            ManageUserVM.RegisterParameters.Email = value;
        }));
        formBuilder.AddComponentParameter(193, "ValueExpression", (Expression<Func<string>>)(() => ManageUserVM.RegisterParameters.Email));
        formBuilder.CloseComponent();
        formBuilder.AddMarkupContent(194, " ");
        formBuilder.OpenComponent<ValidationMessage<string>>(195);
        formBuilder.AddComponentParameter(196, "For", (Expression<Func<string>>)(() => ManageUserVM.RegisterParameters.Email));
        formBuilder.CloseComponent();
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(197, " ");

        formBuilder.OpenElement(198, "div");
        formBuilder.AddAttribute(199, "class", "form-group");
        formBuilder.OpenElement(200, "label");
        formBuilder.AddContent(201, Localizer["Display Name"].Value);
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(202, " ");
        formBuilder.OpenComponent<InputText>(203);
        formBuilder.AddComponentParameter(204, "class", "form-control");
        formBuilder.AddComponentParameter(205, "Value", ManageUserVM.RegisterParameters.DisplayName);
        formBuilder.AddComponentParameter(206, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
        {
            ManageUserVM.RegisterParameters.DisplayName = value;
        }));
        formBuilder.AddComponentParameter(207, "ValueExpression", (Expression<Func<string>>)(() => ManageUserVM.RegisterParameters.DisplayName));
        formBuilder.CloseComponent();
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(208, " ");

        formBuilder.OpenElement(209, "div");
        formBuilder.AddAttribute(210, "class", "form-group");
        formBuilder.OpenElement(211, "label");
        formBuilder.AddAttribute(212, "class", "form-check-label");
        formBuilder.AddContent(213, Localizer["Organization"].Value);
        formBuilder.CloseElement();
        // Admins pick the new user's organization, which is stored in
        // ExtraParameters.OrganizationId rather than in RegisterParameters. That keeps the choice
        // outside the model that the form validates. Non-admins get their organization name as
        // text instead.
        if (ManageUserVM.userRole == UserRole.Admin)
        {
            formBuilder.OpenElement(214, "select");
            formBuilder.AddAttribute(215, "class", "form-select shadow-none");
            formBuilder.AddAttribute(216, "value", BindConverter.FormatValue(ManageUserVM.ExtraParameters.OrganizationId, culture: null));
            // Parses the chosen option into a non-nullable int. The placeholder's text "none" is
            // not a number, so it does not parse into a new id.
            formBuilder.AddAttribute(217, "onchange", EventCallback.Factory.CreateBinder(this, (int value) =>
            {
                ManageUserVM.ExtraParameters.OrganizationId = value;
            }, ManageUserVM.ExtraParameters.OrganizationId, culture: null));
            formBuilder.SetUpdatesAttributeName("value");
            formBuilder.OpenElement(218, "option");
            formBuilder.AddAttribute(219, "value", "none");
            formBuilder.AddAttribute(220, "selected");
            formBuilder.CloseElement();
            foreach (OrganizationDto organization in ManageUserVM.Organizations)
            {
                // Options are matched to OrganizationName by exact LongName text, and the match is
                // marked selected so the user's own organization is preselected.
                if (ManageUserVM.OrganizationName == organization.LongName)
                {
                    formBuilder.OpenElement(222, "option");
                    formBuilder.AddAttribute(223, "value", organization.OrganizationId);
                    formBuilder.AddAttribute(224, "selected");
                    formBuilder.AddContent(225, organization.LongName);
                    formBuilder.CloseElement();
                }
                else
                {
                    formBuilder.OpenElement(226, "option");
                    formBuilder.AddAttribute(227, "value", organization.OrganizationId);
                    formBuilder.AddContent(228, organization.LongName);
                    formBuilder.CloseElement();
                }
            }
            formBuilder.CloseElement();
        }
        else
        {
            // No organization value is written for non-admins here, so
            // ExtraParameters.OrganizationId keeps whatever the view model gave it.
            formBuilder.OpenElement(230, "label");
            formBuilder.AddAttribute(231, "class", "form-check-label");
            formBuilder.AddContent(232, ": ");
            formBuilder.AddContent(233, ManageUserVM.OrganizationName);
            formBuilder.CloseElement();
        }
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(234, " ");

        formBuilder.OpenElement(235, "div");
        formBuilder.AddAttribute(236, "class", "form-group");
        formBuilder.OpenElement(237, "label");
        formBuilder.AddContent(238, Localizer["Access"].Value);
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(239, " ");
        formBuilder.OpenElement(240, "select");
        formBuilder.AddAttribute(241, "class", "form-select");
        // Role of the new user, limited to the names GetViewRole returns for the current user's
        // role and parsed back to UserRole by name.
        formBuilder.AddAttribute(242, "value", BindConverter.FormatValue(ManageUserVM.RegisterParameters.UserRole, culture: null));
        formBuilder.AddAttribute(243, "onchange", EventCallback.Factory.CreateBinder<UserRole>(this, value =>
        {
            ManageUserVM.RegisterParameters.UserRole = value;
        }, ManageUserVM.RegisterParameters.UserRole, culture: null));
        formBuilder.SetUpdatesAttributeName("value");
        foreach (string role in ManageUserVM.GetViewRole(ManageUserVM.userRole))
        {
            formBuilder.OpenElement(244, "option");
            formBuilder.AddAttribute(245, "value", role);
            formBuilder.AddContent(246, role);
            formBuilder.CloseElement();
        }
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(247, " ");

        formBuilder.OpenElement(248, "div");
        formBuilder.AddAttribute(249, "class", "d-flex justify-content-end");
        formBuilder.OpenElement(250, "div");
        formBuilder.AddAttribute(251, "class", "p-3");
        // The submit button carries data-bs-dismiss only while the entries pass validation, so an
        // invalid form keeps the modal open and shows its messages.
        formBuilder.OpenElement(252, "button");
        formBuilder.AddAttribute(253, "type", "submit");
        formBuilder.AddAttribute(254, "class", "btn btn-sm btn-secondary");
        // TryValidateObject runs on every render, with validateAllProperties set, against the
        // current RegisterParameters. An attribute value of null makes Blazor omit the attribute
        // altogether. For example, once the entered values satisfy every annotation, the next
        // render adds data-bs-dismiss="modal", and clicking Add both submits the form and lets
        // Bootstrap close the dialog.
        formBuilder.AddAttribute(255, "data-bs-dismiss", System.ComponentModel.DataAnnotations.Validator.TryValidateObject(ManageUserVM.RegisterParameters, new(ManageUserVM.RegisterParameters), null, true) ? "modal" : null);
        formBuilder.AddContent(256, Localizer["Add"].Value);
        formBuilder.CloseElement();
        formBuilder.AddMarkupContent(257, " ");
        formBuilder.OpenElement(258, "button");
        formBuilder.AddAttribute(259, "type", "button");
        formBuilder.AddAttribute(260, "class", "btn btn-sm btn-light");
        // This button has only the Bootstrap dismiss attribute and no Blazor handler, so it hides
        // the dialog without touching RegisterParameters.
        formBuilder.AddAttribute(261, "data-bs-dismiss", "modal");
        formBuilder.AddMarkupContent(262, "<i class=\"fas fa-ban\"></i>");
        formBuilder.AddContent(263, Localizer["Close"].Value);
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();
        formBuilder.CloseElement();
    };

    /// <summary>
    /// Bold, localized title shown in the delete confirmation window.
    /// </summary>
    private void BuildDeleteTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(270, "strong");
        builder.AddContent(271, Localizer["Delete user"].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Reads UserToDelete.DisplayName, so UserToDelete must be set whenever this content renders.
    /// Cancel calls CloseDeleteModal and Confirm calls ConfirmDelete; both go through
    /// EventCallbacks, so the page re-renders after each one.
    /// </summary>
    private void BuildDeleteContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(276, "div");
        builder.AddAttribute(277, "class", "k-content k-window-content k-dialog-content");
        builder.AddMarkupContent(278, " Are you sure you want to delete user: ");
        builder.AddContent(279, ManageUserVM.UserToDelete.DisplayName);
        builder.AddMarkupContent(280, "? ");
        builder.CloseElement();
        builder.AddMarkupContent(281, " ");
        builder.OpenElement(282, "div");
        builder.AddAttribute(283, "class", "d-flex justify-content-center course-creator-modal");
        builder.OpenComponent<TelerikButton>(284);
        builder.AddComponentParameter(285, "Class", "btn btn-sm btn-dark mx-2");
        builder.AddComponentParameter(286, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageUserVM.CloseDeleteModal));
        builder.AddAttribute(287, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(288, "<i class=\"fas fa-ban white\" aria-hidden=\"true\"></i>");
            contentBuilder.AddContent(289, Localizer["Cancel"].Value);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(290, " ");
        builder.OpenComponent<TelerikButton>(291);
        builder.AddComponentParameter(292, "Class", "btn btn-sm btn-danger mx-2");
        builder.AddComponentParameter(293, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageUserVM.ConfirmDelete));
        builder.AddAttribute(294, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(295, "<i class=\"fas fa-trash white\" aria-hidden=\"true\"></i>");
            contentBuilder.AddContent(296, Localizer["Confirm"].Value);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The close action also calls CloseImportModal, in addition to the VisibleChanged write-back,
    /// so the view model can clean up when the window is closed from its title bar.
    /// </summary>
    private void BuildImportActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WindowAction>(309);
        builder.AddComponentParameter(310, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageUserVM.CloseImportModal));
        builder.AddComponentParameter(311, "Name", "Close");
        builder.CloseComponent();
    }

    /// <summary>
    /// Admins choose the import's target organization into ImportOrganizationId; others see their
    /// organization name as a heading. Below that come the role for imported users, a file input
    /// whose selection goes to LoadFile, the grid of ImportUserDtos, and Import and Cancel buttons.
    /// ImportUserDtos must be non-null whenever this renders, because Any() is called on it.
    /// </summary>
    private void BuildImportContent(RenderTreeBuilder builder)
    {
        if (ManageUserVM.userRole == UserRole.Admin)
        {
            builder.OpenElement(313, "select");
            builder.AddAttribute(314, "class", "form-select shadow-none");
            // Same preselection rule as the add-user form: the option whose LongName equals
            // OrganizationName gets the selected attribute.
            builder.AddAttribute(315, "value", BindConverter.FormatValue(ManageUserVM.ImportOrganizationId, culture: null));
            builder.AddAttribute(316, "onchange", EventCallback.Factory.CreateBinder(this, (int value) =>
            {
                ManageUserVM.ImportOrganizationId = value;
            }, ManageUserVM.ImportOrganizationId, culture: null));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(317, "option");
            builder.AddAttribute(318, "value", "none");
            builder.AddAttribute(319, "selected");
            builder.CloseElement();
            foreach (OrganizationDto organization in ManageUserVM.Organizations)
            {
                if (ManageUserVM.OrganizationName == organization.LongName)
                {
                    builder.OpenElement(320, "option");
                    builder.AddAttribute(321, "value", organization.OrganizationId);
                    builder.AddAttribute(322, "selected");
                    builder.AddContent(323, organization.LongName);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(324, "option");
                    builder.AddAttribute(325, "value", organization.OrganizationId);
                    builder.AddContent(326, organization.LongName);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(327, "h3");
            builder.AddContent(328, ManageUserVM.OrganizationName);
            builder.CloseElement();
        }
        builder.OpenElement(329, "label");
        builder.AddContent(330, Localizer["Access"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(331, " ");
        builder.OpenElement(332, "select");
        builder.AddAttribute(333, "class", "form-select");
        builder.AddAttribute(334, "value", BindConverter.FormatValue(ManageUserVM.ImportUserRole, culture: null));
        // The role chosen here is stored in ImportUserRole, separate from the add-user form's
        // RegisterParameters.UserRole.
        builder.AddAttribute(335, "onchange", EventCallback.Factory.CreateBinder<UserRole>(this, value =>
        {
            ManageUserVM.ImportUserRole = value;
        }, ManageUserVM.ImportUserRole, culture: null));
        builder.SetUpdatesAttributeName("value");
        foreach (string role in ManageUserVM.GetViewRole(ManageUserVM.userRole))
        {
            builder.OpenElement(336, "option");
            builder.AddAttribute(337, "value", role);
            builder.AddContent(338, role);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(339, " ");

        builder.OpenElement(340, "div");
        builder.AddAttribute(341, "class");
        builder.AddMarkupContent(342, "<label class=\"mb-0 form-label\">Import users from file</label> ");
        builder.OpenComponent<InputFile>(343);
        // LoadFile receives InputFileChangeEventArgs when the user picks a file. The file is read
        // inside the view model, not by this component.
        builder.AddComponentParameter(344, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ManageUserVM.LoadFile));
        builder.AddComponentParameter(345, "class", "mb-3 form-control");
        builder.AddComponentParameter(346, "type", "file");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(347, " ");

        builder.OpenComponent<TelerikGrid<UserInfoDto>>(348);
        builder.AddComponentParameter(349, "Data", ManageUserVM.ImportUserDtos);
        builder.AddComponentParameter(350, "Pageable", true);
        builder.AddComponentParameter(351, "Sortable", true);
        // In-cell mode edits one cell at a time. Each committed cell raises OnUpdate, which goes
        // to EditUser, and Delete raises OnDelete, which goes to DeleteUser.
        builder.AddComponentParameter(352, "EditMode", GridEditMode.Incell);
        builder.AddComponentParameter(353, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageUserVM.EditUser));
        builder.AddComponentParameter(354, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, ManageUserVM.DeleteUser));
        builder.AddAttribute(355, "GridColumns", (RenderFragment)BuildImportColumns);
        // Captured after render so the view model can reach the import grid instance; the
        // reference stays null until the import window's content has rendered once.
        builder.AddComponentReferenceCapture(406, reference => ManageUserVM.TelerikGrid = (TelerikGrid<UserInfoDto>)reference);
        builder.CloseComponent();
        builder.AddMarkupContent(407, " ");

        builder.OpenComponent<TelerikButton>(408);
        builder.AddComponentParameter(409, "Class", "btn btn-sm btn-dark mx-2");
        builder.AddComponentParameter(410, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageUserVM.Import));
        // Recomputed on every render, so Import becomes clickable only after at least one user row
        // is present in ImportUserDtos.
        builder.AddComponentParameter(411, "Enabled", ManageUserVM.ImportUserDtos.Any());
        builder.AddAttribute(412, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddContent(413, Localizer["Import"].Value);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(414, " ");
        builder.OpenComponent<TelerikButton>(415);
        builder.AddComponentParameter(416, "Class", "btn btn-sm btn-dark mx-2 close-import-modal");
        // The Cancel button uses the same CloseImportModal handler as the window's Close action.
        builder.AddComponentParameter(417, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageUserVM.CloseImportModal));
        builder.AddAttribute(418, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddContent(419, Localizer["Cancel"].Value);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The titles here are fixed English text rather than localizer lookups. OrganizationName
    /// cannot be edited in the cells, while user name, role and display name can.
    /// </summary>
    private void BuildImportColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridColumn>(356);
        builder.AddComponentParameter(357, "Field", "UserName");
        builder.AddComponentParameter(358, "Title", "User Name");
        builder.CloseComponent();
        builder.AddMarkupContent(359, " ");
        builder.OpenComponent<GridColumn>(360);
        builder.AddComponentParameter(361, "Field", "OrganizationName");
        builder.AddComponentParameter(362, "Title", "Organization");
        builder.AddComponentParameter(363, "Editable", false);
        builder.CloseComponent();
        builder.AddMarkupContent(364, " ");
        builder.OpenComponent<GridColumn>(365);
        builder.AddComponentParameter(366, "Field", "UserRole");
        builder.AddComponentParameter(367, "Title", "Access");
        builder.CloseComponent();
        builder.AddMarkupContent(368, " ");
        builder.OpenComponent<GridColumn>(369);
        builder.AddComponentParameter(370, "Field", "DisplayName");
        builder.AddComponentParameter(371, "Title", "Display Name");
        builder.CloseComponent();
        builder.AddMarkupContent(372, " ");
        builder.OpenComponent<GridCommandColumn>(373);
        builder.AddComponentParameter(374, "Width", "100px");
        builder.AddAttribute(375, "ChildContent", (RenderFragment<object>)BuildImportCommandButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// Same four built-in grid commands as the main grid, with Save and Cancel visible only while a
    /// row is being edited. Their Save and Delete raise this grid's OnUpdate and OnDelete, which go
    /// to EditUser and DeleteUser.
    /// </summary>
    private RenderFragment BuildImportCommandButtons(object context) => commandBuilder =>
    {
        commandBuilder.OpenComponent<GridCommandButton>(376);
        commandBuilder.AddComponentParameter(377, "class", "btn btn-sm btn-secondary shadow-none");
        commandBuilder.AddComponentParameter(378, "Command", "Save");
        commandBuilder.AddComponentParameter(379, "ShowInEdit", true);
        commandBuilder.AddAttribute(380, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(381, "<i class=\"far fa-save\"></i>");
            contentBuilder.AddContent(382, Localizer["Save"].Value);
        }));
        commandBuilder.CloseComponent();
        commandBuilder.AddMarkupContent(383, " ");
        commandBuilder.OpenComponent<GridCommandButton>(384);
        commandBuilder.AddComponentParameter(385, "class", "btn btn-sm btn-warning shadow-none");
        commandBuilder.AddComponentParameter(386, "Command", "Edit");
        commandBuilder.AddAttribute(387, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(388, "<i class=\"far fa-edit text-light\"></i>");
            contentBuilder.AddContent(389, Localizer["Edit"].Value);
        }));
        commandBuilder.CloseComponent();
        commandBuilder.AddMarkupContent(390, " ");
        commandBuilder.OpenComponent<GridCommandButton>(391);
        commandBuilder.AddComponentParameter(392, "class", "btn btn-sm btn-danger shadow-none");
        commandBuilder.AddComponentParameter(393, "Command", "Delete");
        commandBuilder.AddComponentParameter(394, "Icon", SvgIcon.Trash);
        commandBuilder.AddAttribute(395, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(396, "<i class=\"far fa-edit text-light\"></i>");
            contentBuilder.AddContent(397, Localizer["Delete"].Value);
        }));
        commandBuilder.CloseComponent();
        commandBuilder.AddMarkupContent(398, " ");
        commandBuilder.OpenComponent<GridCommandButton>(399);
        commandBuilder.AddComponentParameter(400, "class", "btn btn-sm btn-danger shadow-none");
        commandBuilder.AddComponentParameter(401, "Command", "Cancel");
        commandBuilder.AddComponentParameter(402, "Icon", SvgIcon.Cancel);
        commandBuilder.AddComponentParameter(403, "ShowInEdit", true);
        commandBuilder.AddAttribute(404, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddContent(405, Localizer["Cancel"].Value);
        }));
        commandBuilder.CloseComponent();
    };
}
