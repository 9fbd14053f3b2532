/*
 * Blazor page where authors create a new course or edit an existing one. Its render tree is built
 * by hand in code rather than from markup, and every piece of state and every action lives in an
 * injected view model. On start-up the page gives the view model its re-render callback and the
 * route id, then passes the parameters again each time they are set. Form fields read and write
 * the view model's data object, and a valid submit goes through the EditForm to addNewCourse.
 * Windows and modals open and close through view-model flags. Controls that only make sense for a
 * stored course depend on the view model's course id being nonzero, while the heading and the JSON
 * import depend on the route parameter.
 */
using AutoMapper;
using Blazored.LocalStorage;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using System.Linq.Expressions;
using System.Security.Claims;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;

namespace BelraNo.Client.Pages.InnerPage;

/// <summary>
/// Both route templates map to this one component. The first has no parameter, so courseId stays
/// null there, and that null is what the page treats as create mode.
/// </summary>
[Authorize(Policy = "Author")]
[Layout(typeof(PageLayout))]
[Route("/Manage/Courses/")]
[Route("/Manage/Courses/{courseId}/")]
public class CourseCreator : ComponentBase
{
    /// <summary>
    /// Passed to the view model as an unawaited task, so the view model awaits the authentication
    /// state itself.
    /// </summary>
    [CascadingParameter]
    public Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Route value taken as a string. The view model keeps its own numeric course id, and most
    /// conditionals below check that id instead of this one.
    /// </summary>
    [Parameter]    
    public string courseId { get; set; }

    [Inject] private ICourseCreatorViewModel CourseCreatorVM { get; set; }
    [Inject] private IStringLocalizer<CourseCreator> Localizer { get; set; }

    /// <summary>
    /// The view model keeps no reference to this component, so it gets the render callback before
    /// anything else. Without that, updates the view model makes during its own async work would
    /// not show until the next event.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        CourseCreatorVM.StateHasChanged = StateHasChanged;
        try
        {
            await CourseCreatorVM.InitializeViewModel(courseId, AuthenticationState);
        }
        catch(Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException ex)
        {
            // Redirect navigates away to get a token, so the page does not go on initializing with
            // a half-loaded view model.
            ex.Redirect();
        }
    }

    /// <summary>
    /// Blazor calls this after OnInitializedAsync on first load, and again whenever the route value
    /// changes while the component stays mounted. An example is moving from the create URL to an
    /// edit URL. This call has no try/catch, unlike initialization.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await CourseCreatorVM.SetParameters(courseId, AuthenticationState);
    }

    /// <summary>
    /// Target of the crop window's UploadImage callback. The explicit re-render runs after the view
    /// model finishes, so the form shows whatever the upload changed.
    /// </summary>
    protected async Task Upload(string imageBase64)
    {
        await CourseCreatorVM.Upload(imageBase64);
        StateHasChanged();
    }

    /// <summary>
    /// Sequence numbers here are fixed literals so the renderer can diff each frame. Each helper is
    /// wrapped in a region, which lets it restart its numbering at 0 without clashing with the
    /// numbers here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NavBarMain>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "text-center");
        builder.OpenElement(3, "h2");
        // The heading depends on the route parameter. After a course is created on the create URL,
        // the heading stays "Create a new course" even once the view model holds an id.
        builder.AddContent(4, courseId == null ? Text("Create a new course") : Text("Edit course"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "course-creator-modal");
        builder.OpenComponent<EditForm>(7);
        // EditForm builds its EditContext over this object. If the view model replaces data with a
        // new instance, EditForm creates a fresh context and validation state is lost.
        builder.AddComponentParameter(8, "Model", CourseCreatorVM.data);
        // Runs only after every validator attached to the EditContext passes. The
        // DataAnnotationsValidator that provides those rules is rendered inside RenderOptions.
        builder.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, CourseCreatorVM.addNewCourse));
        // The lambda ignores the EditContext argument and returns RenderCourseForm as the
        // fragment. The form body still renders inside EditForm's cascading context, which the
        // ValidationMessage components and the validator need.
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment<EditContext>)(context => RenderCourseForm));
        builder.CloseComponent();
        // The organization selector sits outside the EditForm, so it is not part of submit
        // validation. It appears only once the view model holds a stored course id.
        if (CourseCreatorVM.courseId != 0)
        {
            builder.OpenRegion(11);
            RenderOrganizationSelector(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();

        // The crop and busy windows always stay in the tree; their Visible parameter shows or
        // hides them. The images modal below, in contrast, is added and removed as a whole.
        builder.OpenRegion(12);
        RenderCropImageWindow(builder);
        builder.CloseRegion();

        builder.OpenRegion(13);
        RenderBusyWindow(builder);
        builder.CloseRegion();

        if (CourseCreatorVM.isAddImagesVisible)
        {
            builder.OpenRegion(14);
            RenderCourseImagesModal(builder);
            builder.CloseRegion();
        }

        builder.OpenComponent<TelerikNotification>(15);
        builder.AddComponentParameter(16, "Class", "telerik-notification");
        // Reference capture runs after render and hands the Telerik notification instance to the
        // view model so it can show messages. Until the first render finishes, the view model's
        // reference is still unset.
        builder.AddComponentReferenceCapture(17, component => CourseCreatorVM.UpdateCourseNotificationRef = (TelerikNotification)component);
        builder.CloseComponent();

        builder.OpenComponent<TelerikNotification>(18);
        builder.AddComponentParameter(19, "Class", "demo-notification");
        builder.AddComponentReferenceCapture(20, component => CourseCreatorVM.ImportNotificationRef = (TelerikNotification)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the form body: two side-by-side columns in a row, then the checkbox options and the
    /// buttons.
    /// </summary>
    private void RenderCourseForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenRegion(2);
        RenderPresentationColumn(builder);
        builder.CloseRegion();
        builder.OpenRegion(3);
        RenderDetailsColumn(builder);
        builder.CloseRegion();
        builder.CloseElement();

        builder.OpenRegion(4);
        RenderOptions(builder);
        builder.CloseRegion();

        builder.OpenRegion(5);
        RenderFormButtons(builder);
        builder.CloseRegion();
    }

    /// <summary>
    /// Left column: course name, short description, and the course picture with its image controls.
    /// </summary>
    private void RenderPresentationColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col mb-3 mr-4 course-input");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-3");
        RenderLabel(builder, 4, "nameTextbox", "form-label", Text("Course Name"));
        // Bound on change, not on each keystroke, so data.CourseName updates when the field loses
        // focus or the user commits the value.
        RenderBoundTextField(builder, 5, "input", "nameTextbox", Text("Enter Course Name"), CourseCreatorVM.data.CourseName, value => CourseCreatorVM.data.CourseName = value);
        RenderValidationMessage(builder, 6, () => CourseCreatorVM.data.CourseName);
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "mb-3");
        RenderLabel(builder, 9, "shortDescription", "form-label", Text("Short Description"));
        // This field uses Telerik's textbox instead of the plain input helper. The Value,
        // ValueChanged and ValueExpression parameters together act as two-way binding and let the
        // component report to the EditContext.
        builder.OpenComponent<TelerikTextBox>(10);
        builder.AddComponentParameter(11, "Id", "shortDescription");
        builder.AddComponentParameter(12, "class", "form-control");
        builder.AddComponentParameter(13, "Placeholder", Text("Enter Short Description"));
        builder.AddComponentParameter(14, "Value", CourseCreatorVM.data.ShortDescription);
        builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CourseCreatorVM.data.ShortDescription = value));
        builder.AddComponentParameter(16, "ValueExpression", (Expression<Func<string>>)(() => CourseCreatorVM.data.ShortDescription));
        builder.CloseComponent();
        RenderValidationMessage(builder, 17, () => CourseCreatorVM.data.ShortDescription);
        builder.CloseElement();

        RenderLabel(builder, 18, "courseImageUrl", "form-label", Text("Course Picture"));

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "d-flex flex-row flex-wrap");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "img-selector");
        builder.OpenComponent<TelerikButton>(23);
        builder.AddComponentParameter(24, "Class", "btn btn-secondary");
        // Only sets the flag. The crop window reads CropImageModalShow on the re-render that
        // follows the click.
        builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseCreatorVM.CropImageModalShow = true));
        builder.AddComponentParameter(26, "ChildContent", TextFragment("Setup Image"));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "mt-3 d-flex flex-row align-items-center");
        builder.OpenElement(29, "img");
        // Shows the current image URL from the data object. When no image is set yet, the src is
        // whatever that property holds.
        builder.AddAttribute(30, "src", CourseCreatorVM.data.CourseImageUrl);
        builder.AddAttribute(31, "alt", "courseImage");
        builder.AddAttribute(32, "class", "h-50 w-50 course-tile-image");
        builder.CloseElement();
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "img-selector");
        // Picking an image that already belongs to the course needs a stored course, so this
        // button is hidden until the view model has an id.
        if (CourseCreatorVM.courseId != 0)
        {
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "btn btn-secondary btn-sm mt-3");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseCreatorVM.insertImage));
            builder.AddContent(39, Text("Select an image from the course"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Right column: name, long description, authors, expected duration, language and, in create
    /// mode only, the file import.
    /// </summary>
    private void RenderDetailsColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col mr-2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-3");
        RenderLabel(builder, 4, "shortNameTextbox", "form-label", Text("Name"));
        RenderBoundTextField(builder, 5, "input", "shortNameTextbox", Text("Enter Name"), CourseCreatorVM.data.Name, value => CourseCreatorVM.data.Name = value);
        RenderValidationMessage(builder, 6, () => CourseCreatorVM.data.Name);
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "mb-3");
        RenderLabel(builder, 9, "longDescription", "form-label", Text("Long Description"));
        // Same binding helper with a textarea. The helper leaves out the type attribute for
        // anything that is not an input.
        RenderBoundTextField(builder, 10, "textarea", "longDescription", Text("Enter Long Description"), CourseCreatorVM.data.LongDescription, value => CourseCreatorVM.data.LongDescription = value);
        RenderValidationMessage(builder, 11, () => CourseCreatorVM.data.LongDescription);
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "mb-3");
        RenderLabel(builder, 14, "authors", "form-label", Text("Authors"));
        RenderBoundTextField(builder, 15, "input", "authors", Text("Enter Authors"), CourseCreatorVM.data.Authors, value => CourseCreatorVM.data.Authors = value);
        RenderValidationMessage(builder, 16, () => CourseCreatorVM.data.Authors);
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "mb-3");
        RenderLabel(builder, 19, "expectedDuration", "form-label", Text("Expected Duration"));
        // Duration is held as the time-of-day part of a DateTime. With the 24-hour HH:mm format,
        // 01:30 means an hour and a half and 23:59 is the largest value that can be picked.
        builder.OpenComponent<TelerikTimePicker<DateTime>>(20);
        builder.AddComponentParameter(21, "Format", "HH:mm");
        // The minimum is one minute past midnight, so a duration of 00:00 is below the allowed
        // range.
        builder.AddComponentParameter(22, "Min", DateTime.MinValue.AddMinutes(1));
        builder.AddComponentParameter(23, "Value", CourseCreatorVM.data.ExpectedDuration);
        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => CourseCreatorVM.data.ExpectedDuration = value));
        builder.AddComponentParameter(25, "ValueExpression", (Expression<Func<DateTime>>)(() => CourseCreatorVM.data.ExpectedDuration));
        builder.CloseComponent();
        RenderValidationMessage(builder, 26, () => CourseCreatorVM.data.ExpectedDuration);
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "mb-3");
        RenderLabel(builder, 29, "language", "form-label", Text("Language"));
        // TextField and ValueField name LanguageDto properties as strings that the component
        // resolves at runtime. Renaming those properties would not cause a compile error. This
        // field has no ValidationMessage.
        builder.OpenComponent<TelerikDropDownList<LanguageDto, Guid>>(30);
        builder.AddComponentParameter(31, "Data", CourseCreatorVM.Languages);
        builder.AddComponentParameter(32, "TextField", "DisplayName");
        builder.AddComponentParameter(33, "ValueField", "GuidId");
        builder.AddComponentParameter(34, "Value", CourseCreatorVM.data.LanguageId);
        builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => CourseCreatorVM.data.LanguageId = value));
        builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<Guid>>)(() => CourseCreatorVM.data.LanguageId));
        builder.CloseComponent();
        builder.CloseElement();

        // Shown only on the create route, since the check is on the route parameter being null.
        if (courseId == null)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class");
            RenderLabel(builder, 39, "JSONInput", "mb-0 form-label", Text("Import course contents from JSON"));
            builder.OpenComponent<InputFile>(40);
            builder.AddComponentParameter(41, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, CourseCreatorVM.LoadFile));
            builder.AddComponentParameter(42, "class", "mb-3 form-control");
            // Restricts the browser's file picker to .zip files. The selected file goes to the
            // view model's LoadFile handler.
            builder.AddComponentParameter(43, "accept", ".zip");
            builder.AddComponentParameter(44, "type", "file");
            builder.AddComponentParameter(45, "id", "JSONInput");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Row of checkboxes for publish state, teacher presence, sections and self-registration,
    /// followed by the form's validator.
    /// </summary>
    private void RenderOptions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column align-items-end");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-row");

        RenderCheckBox(builder, 4, "mb-3 mr-3 course-input-checkbox", "publishStatus", "form-check-input",
            CourseCreatorVM.data.PublishStatus, value => CourseCreatorVM.data.PublishStatus = value,
            () => CourseCreatorVM.data.PublishStatus, Text("Publish"));
        RenderCheckBox(builder, 5, "mb-3 mr-3 course-input-checkbox", "teacherPresent", "form-check-input",
            CourseCreatorVM.data.teacherPresent, value => CourseCreatorVM.data.teacherPresent = value,
            () => CourseCreatorVM.data.teacherPresent, Text("Teacher Present"));
        RenderCheckBox(builder, 6, "mb-3 mr-3 course-input-checkbox", "hasSection", "form-check-input",
            CourseCreatorVM.data.HasSection, value => CourseCreatorVM.data.HasSection = value,
            () => CourseCreatorVM.data.HasSection, Text("Use Sections"));
        // Passing null as the class makes the helper skip the class parameter, so this checkbox
        // keeps the component's default styling.
        RenderCheckBox(builder, 7, "mb-3 course-input-checkbox", "selfRegistration", null,
            CourseCreatorVM.data.selfRegistration, value => CourseCreatorVM.data.selfRegistration = value,
            () => CourseCreatorVM.data.selfRegistration, Text("Auto Register"));

        // Adds data-annotation rules from the model's attributes to the EditContext. It renders no
        // visible output, so it only needs to be somewhere inside the EditForm.
        builder.OpenComponent<DataAnnotationsValidator>(8);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Submit, Cancel and, for a stored course, a button that goes on to edit the course contents.
    /// </summary>
    private void RenderFormButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-3 d-flex justify-content-end");

        builder.OpenElement(2, "div");
        builder.OpenComponent<TelerikButton>(3);
        // Marked as a submit button so a click submits the EditForm, which validates before
        // OnValidSubmit runs.
        builder.AddComponentParameter(4, "ButtonType", ButtonType.Submit);
        builder.AddComponentParameter(5, "class", "btn btn-sm btn-secondary");
        builder.AddComponentParameter(6, "ChildContent", TextFragment("Submit"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "px-3");
        builder.OpenComponent<TelerikButton>(9);
        // The braces make the lambda a statement that calls goBack and ignores any return value.
        builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseCreatorVM.goBack(); }));
        builder.AddComponentParameter(11, "Class", "btn btn-sm btn-dark");
        builder.AddComponentParameter(12, "ChildContent", TextFragment("Cancel"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        // The empty wrapper div is always rendered. Only its button depends on the view model
        // having a stored course id.
        if (CourseCreatorVM.courseId != 0)
        {
            builder.OpenComponent<TelerikButton>(14);
            builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseCreatorVM.goToCourse(); }));
            builder.AddComponentParameter(16, "Class", "btn btn-sm btn-dark ml-3");
            builder.AddComponentParameter(17, "ChildContent", TextFragment("Start editing the course"));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Only a SuperAdmin sees any controls here. Every other role gets just the empty outer and
    /// inner divs.
    /// </summary>
    private void RenderOrganizationSelector(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-end mb-3 org-selector");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "px-3");
        if (CourseCreatorVM.userRole == UserRole.SuperAdmin)
        {
            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "class", "form-select shadow-none");
            // Works like @bind by hand. The view model's value is formatted into the select, and
            // the change binder parses the chosen option back into the type of currentOrgId.
            builder.AddAttribute(6, "value", BindConverter.FormatValue(CourseCreatorVM.currentOrgId));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, value => CourseCreatorVM.currentOrgId = value, CourseCreatorVM.currentOrgId));
            // Tells the renderer that the binder owns the value attribute, so the DOM value and
            // the rendered value stay in sync after each change.
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(8, "option");
            // Placeholder option with value "0". It is hidden and disabled, so it shows only when
            // currentOrgId formats to "0" and cannot be picked again.
            builder.AddAttribute(9, "value", "0");
            builder.AddAttribute(10, "selected");
            builder.AddAttribute(11, "disabled");
            builder.AddAttribute(12, "hidden");
            builder.AddContent(13, Text("Select an organization"));
            builder.CloseElement();

            foreach (OrganizationDto organization in CourseCreatorVM.Organizations)
            {
                // Every iteration reuses the same sequence numbers. The renderer tells the options
                // apart by their position among the loop's output.
                builder.OpenElement(14, "option");
                builder.AddAttribute(15, "value", organization.OrganizationId);
                builder.AddContent(16, organization.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        if (CourseCreatorVM.userRole == UserRole.SuperAdmin)
        {
            builder.OpenElement(17, "div");
            builder.OpenComponent<TelerikButton>(18);
            builder.AddComponentParameter(19, "Class", "btn btn-secondary");
            // Sends the selected organization action to the view model. This button appears under
            // the same SuperAdmin check as the select.
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseCreatorVM.addNewOrgCourse));
            builder.AddComponentParameter(21, "ChildContent", TextFragment("Add course to organization"));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Modal window holding the image upload and crop component. Its visibility is two-way bound to
    /// CropImageModalShow.
    /// </summary>
    private void RenderCropImageWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddComponentParameter(1, "Modal", true);
        builder.AddComponentParameter(2, "Visible", CourseCreatorVM.CropImageModalShow);
        // Writing back from VisibleChanged means that closing the window with its Close action
        // also clears the flag. Otherwise the next render would reopen it.
        builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => CourseCreatorVM.CropImageModalShow = value));
        builder.AddComponentParameter(4, "WindowTitle", (RenderFragment)(title =>
        {
            title.OpenElement(0, "strong");
            title.AddContent(1, Text("Crop course image"));
            title.CloseElement();
        }));
        builder.AddComponentParameter(5, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(0);
            actions.AddComponentParameter(1, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddComponentParameter(6, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenComponent<UploadImage>(0);
            // The UploadImage component reports its result as a base64 string. That string passes
            // through this component's Upload method to the view model.
            content.AddComponentParameter(1, "Upload", EventCallback.Factory.Create<string>(this, Upload));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Progress window shown while IsBusyWorking is true. Both the close action and VisibleChanged
    /// clear that flag.
    /// </summary>
    private void RenderBusyWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddComponentParameter(1, "Class", "demo-window");
        builder.AddComponentParameter(2, "Width", "500px");
        builder.AddComponentParameter(3, "Height", "300px");
        builder.AddComponentParameter(4, "Centered", true);
        builder.AddComponentParameter(5, "Modal", true);
        builder.AddComponentParameter(6, "Visible", CourseCreatorVM.IsBusyWorking);
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => CourseCreatorVM.IsBusyWorking = value));
        builder.AddComponentParameter(8, "WindowTitle", (RenderFragment)(title =>
        {
            title.AddMarkupContent(0, "<strong>Creating data</strong>");
        }));
        builder.AddComponentParameter(9, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(0);
            // The close action sets the flag directly, so the window closes even if the view model
            // is still working.
            actions.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseCreatorVM.IsBusyWorking = false));
            actions.AddComponentParameter(2, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddComponentParameter(10, "WindowContent", (RenderFragment)(content =>
        {
            // The two blocks below test opposite conditions, so only one renders. The JSON branch
            // uses its own sequence numbers (6–8) so the two branches never share frames.
            if (!CourseCreatorVM.isImportingCourseContentsFromJson)
            {
                content.AddMarkupContent(0, "<br>");
                content.OpenElement(1, "p");
                content.AddContent(2, Text("Please wait a moment... this can take a few minutes."));
                content.CloseElement();
                content.OpenComponent<TelerikProgressBar>(3);
                content.AddComponentParameter(4, "Max", CourseCreatorVM.MaxValue);
                // Rounded to one decimal place for display only. For example, a ProgressValue of
                // 33.333 is sent to the bar as 33.3 out of MaxValue.
                content.AddComponentParameter(5, "Value", Math.Round(CourseCreatorVM.ProgressValue, 1));
                content.CloseComponent();
            }
            if (CourseCreatorVM.isImportingCourseContentsFromJson)
            {
                content.AddMarkupContent(6, "<br>");
                content.OpenElement(7, "p");
                content.AddContent(8, Text("Importing course contents from Json."));
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Bootstrap modal markup forced visible with the "show" class and display:block, with no
    /// JavaScript. Closing it means clearing isAddImagesVisible, which takes it out of the tree
    /// entirely.
    /// </summary>
    private void RenderCourseImagesModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal fade show");
        builder.AddAttribute(2, "id", "addCourse");
        builder.AddAttribute(3, "style", "display:block");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-dialog modal-fullscreen-lg-down modal-dialog-scrollable");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content course-creator-modal");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-header");
        builder.AddContent(10, Text("Images from the course"));
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "btn-close");
        builder.AddAttribute(14, "aria-label", "Close");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseCreatorVM.isAddImagesVisible = false; }));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "modal-body");
        // An empty image list shows a message instead of the grid.
        if (CourseCreatorVM.courseContentImages.Count == 0)
        {
            builder.OpenElement(18, "h4");
            builder.AddContent(19, Text("No images available for the course"));
            // The exclamation mark is added as separate content, so it is not part of the
            // localized key.
            builder.AddContent(20, "!");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(21, "div");
            // Each foreach iteration gets its own loop variable, so every click handler below acts
            // on its own image.
            foreach (CourseBlobPathDto image in CourseCreatorVM.courseContentImages)
            {
                builder.OpenElement(22, "div");
                builder.OpenElement(23, "img");
                builder.AddAttribute(24, "src", image.BlobPath);
                builder.AddAttribute(25, "alt", "courseImage");
                builder.AddAttribute(26, "class", "select-course-img w-25 h-25");
                // Clicking an image hands its blob path to the view model's addImage.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseCreatorVM.addImage(image.BlobPath); }));
                builder.CloseElement();
                builder.AddMarkupContent(28, " ");
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "btn btn-sm btn-secondary");
                // The course id is the view model's, which is set on the create route too once the
                // course is stored. This modal is reachable only for a stored course.
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async _ => await CourseCreatorVM.DeleteCourseImage(CourseCreatorVM.courseId, image.BlobPath)));
                builder.AddContent(32, Text("Remove"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenElement(33, "button");
        builder.AddAttribute(34, "type", "button");
        // The footer Close button does the same as the header close button.
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseCreatorVM.isAddImagesVisible = false));
        builder.AddAttribute(36, "class", "btn btn-secondary");
        builder.AddContent(37, Text("Close"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The region gives the label its own sequence space. That lets callers place it at any
    /// sequence number while its inner frames stay numbered 0–3.
    /// </summary>
    private static void RenderLabel(RenderTreeBuilder builder, int sequence, string forId, string cssClass, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "for", forId);
        builder.AddAttribute(2, "class", cssClass);
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderBoundTextField(RenderTreeBuilder builder, int sequence, string elementName, string id, string placeholder, string value, Action<string> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, elementName);
        if (elementName == "input")
        {
            // Only an input gets a type attribute; a textarea is rendered without one.
            builder.AddAttribute(1, "type", "text");
        }
        builder.AddAttribute(2, "id", id);
        builder.AddAttribute(3, "class", "form-control");
        builder.AddAttribute(4, "placeholder", placeholder);
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value));
        // The current value is passed as the binder's existing value. For strings no parsing can
        // fail, so setValue always gets the submitted text.
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Puts a Telerik checkbox and its label in a container div. The label's for attribute matches
    /// the Id given to the checkbox.
    /// </summary>
    private void RenderCheckBox(RenderTreeBuilder builder, int sequence, string containerClass, string id, string cssClass,
        bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, string labelText)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", containerClass);
        builder.OpenComponent<TelerikCheckBox<bool>>(2);
        builder.AddComponentParameter(3, "Id", id);
        if (cssClass != null)
        {
            builder.AddComponentParameter(4, "class", cssClass);
        }
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        // The value expression ties the checkbox to its model property in the EditContext, so
        // field-level validation and change tracking apply to it.
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.AddMarkupContent(8, " ");
        RenderLabel(builder, 9, id, "form-check-label", labelText);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The generic type comes from the expression. For example, the expected-duration field makes
    /// this a ValidationMessage&lt;DateTime&gt;, which shows messages for that one model member
    /// only.
    /// </summary>
    private static void RenderValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ValidationMessage<TValue>>(0);
        builder.AddComponentParameter(1, "For", field);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a render fragment used as button ChildContent. The localized lookup happens each time
    /// the fragment renders.
    /// </summary>
    private RenderFragment TextFragment(string key) => fragment => fragment.AddContent(0, Text(key));

    /// <summary>
    /// The string localizer's indexer returns a LocalizedString that converts to string. With the
    /// standard localizer, a missing key returns the key itself, so the English keys also serve as
    /// fallback text.
    /// </summary>
    private string Text(string key) => Localizer[key];
}
