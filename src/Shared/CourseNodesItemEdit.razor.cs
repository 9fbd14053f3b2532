/*
 * Renders the editing panel for one course-node content item and wires every button to a shared
 * edit view model that holds the actual state. The parent's parameters and callbacks are handed to
 * that view model through InitializeViewModel on first initialization and ParametersSetViewModel
 * on each parameter update. BuildRenderTree then reads the title, current content, publish status,
 * preview flag and dialog visibility back from the view model. The publish status picks the
 * actions: a draft can be previewed, saved, published or discarded, and published content can be
 * unpublished and, unless it is an assessment, edited. For a draft the editor is chosen by content
 * type, while preview or published content gets a read-only view.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using BelraNo.Client.ViewModels.Interfaces;
using Marvin.Models.Dtos;
using Telerik.Blazor.Components;
using APIServices.Interfaces;
using AutoMapper;
using Marvin.Models.Constants;

namespace BelraNo.Client.Shared
{
    public partial class CourseNodesItemEdit : ComponentBase
    {
        /// <summary>
        /// The parameters below are not rendered directly; both lifecycle methods forward all of
        /// them, in this order, to the view model, which the render code then reads from.
        /// </summary>
        [Parameter]
        public int userId { get; set; }

        [Parameter]
        public string courseId { get; set; }

        [Parameter]
        public int currentNodeId { get; set; }

        [Parameter]
        public Dictionary<int, CourseNodeDto> courseContents { get; set; }

        [Parameter]
        public CourseNodeDto currentNodeForEditing { get; set; }

        [Parameter]
        public List<ContentDto> currentVariantContentList { get; set; }

        [Parameter]
        public ContentDto currentContent { get; set; }

        /// <summary>
        /// Parent callbacks are also passed into the view model, so it can ask the parent to change
        /// node, variant or content or to show a toast.
        /// </summary>
        [Parameter]
        public EventCallback<CourseNodeDto> changeNode { get; set; }

        [Parameter]
        public EventCallback<(string type, string message)> showNotificationToast { get; set; }

        [Parameter]
        public EventCallback<int> switchVariant { get; set; }

        [Parameter]
        public EventCallback<int> switchContent { get; set; }

        [Parameter]
        public EventCallback<ContentDto> addContent { get; set; }

        [Parameter]
        public EventCallback<ContentDto> editContent { get; set; }

        [Parameter]
        public EventCallback<ContentDto> deleteContent { get; set; }


        /// <summary>
        /// Holds all editing state read by BuildRenderTree, such as CurrentContent, NodeTitle,
        /// previewMode and the dialog visibility flags; every click handler here mutates it.
        /// </summary>
        [Inject]
        private ICourseNodesEditViewModel CourseNodesEditVM { get; set; }

        [Inject]
        private IMapper mapper { get; set; }

        [Inject]
        private IUserApi IUserApi { get; set; }

        [Inject]
        private ICourseNodeApi ICourseNodeApi { get; set; }

        [Inject]
        private IUserCourseApi IUserCourseApi { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IStringLocalizer<CourseNodesItemEdit> Localizer { get; set; }

        [Inject]
        private IConfiguration Configuration { get; set; }

        /// <summary>
        /// Set by the reference capture on the quiz editor during rendering, and otherwise left at
        /// its default null, so it only points at a live editor while an assessment draft is shown
        /// outside preview.
        /// </summary>
        private CourseNodesItemEditQuiz courseNodesItemEditQuiz { get; set; }

        #region "Draft & Content"

        /// <summary>
        /// Saves the draft. A quiz first goes through the quiz component's own validation, and is
        /// saved only when Validate returns true; the courseNodesItemEditQuiz reference is captured
        /// while the quiz editor is rendered, which is the draft, non-preview assessment case.
        /// </summary>
        private void ValidateDraft()
        {
            // Only the quiz editor has a Validate step; every other content type is saved straight
            // away.
            if (CourseNodesEditVM.CurrentContent.ContentType == ContentType.Assessment) // If its an assessment
            {
                if (courseNodesItemEditQuiz.Validate())
                    CourseNodesEditVM.SaveDraft();             
            }
            else
                CourseNodesEditVM.SaveDraft();
        }

        #endregion

        #region "Rendering"

        /// <summary>
        /// Builds the markup by hand, so each sequence number must stay a fixed literal for its
        /// source position; Blazor diffs renders by these numbers, and reusing or computing them
        /// would make it patch the wrong elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The content is read once per render; when its status is neither Draft nor Published,
            // both flags are false and no action buttons or editor appear.
            var content = CourseNodesEditVM.CurrentContent;
            bool isDraft = content.PublishStatus == PublishStatusValues.Draft;
            bool isPublished = content.PublishStatus == PublishStatusValues.Published;

            // Node title and author comment
            builder.OpenElement(0, "div");
            // Top row: node title editor on the left, author comment on the right, wrapping to
            // full width on small screens.
            builder.AddAttribute(1, "class", "d-flex flex-row flex-wrap justify-content-between");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "align-self-center col-12 col-md-6");
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "label");
            builder.AddAttribute(6, "for", "nodeTitle");
            builder.AddAttribute(7, "class", "ms-2");
            builder.AddContent(8, Localizer["Node Title"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "d-flex flex-row align-items-center");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-10 pe-2");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "placeholder", "Title");
            builder.AddAttribute(16, "class", "form-control form-control-lg");
            builder.AddAttribute(17, "name", "node");
            builder.AddAttribute(18, "type", "text");
            // The browser enforces the 50-character limit on typed input; values set through the
            // view model are not limited here.
            builder.AddAttribute(19, "maxlength", "50");
            builder.AddAttribute(20, "value", BindConverter.FormatValue(CourseNodesEditVM.NodeTitle));
            // The binder writes NodeTitle on every keystroke (oninput), not just on blur, and
            // SetUpdatesAttributeName lets Blazor treat the element's value as already updated by
            // the browser so the diff does not overwrite it.
            builder.AddAttribute(21, "oninput", EventCallback.Factory.CreateBinder(this, value => CourseNodesEditVM.NodeTitle = value, CourseNodesEditVM.NodeTitle));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // While the title save is running, a spinner takes the place of the save button, so it
            // can't be clicked a second time.
            if (CourseNodesEditVM.IsSavingNodeTitle)
            {
                builder.AddMarkupContent(22, "<div class=\"save-node-title-box d-flex align-items-center justify-content-center shadow-none rounded-2\"><div class=\"save-node-title-spinner spinner-border text-white\" role=\"status\"><span class=\"visually-hidden\">Saving...</span></div></div>");
            }
            else
            {
                builder.OpenElement(23, "div");
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", "save-node-title-box shadow-none rounded-2");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.SaveNodeTitle()));
                builder.AddMarkupContent(27, "<i class=\"fas fa-floppy-o text-white\" aria-hidden=\"true\"></i>");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "col-12 col-md-6 d-flex flex-column align-items-end");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "d-flex flex-column col-12 col-md-11");
            builder.OpenElement(33, "div");
            builder.OpenElement(34, "label");
            builder.AddAttribute(35, "for", "contentComment");
            builder.AddAttribute(36, "class", "ms-1");
            builder.AddContent(37, Localizer["Author Comment"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<TelerikTextArea>(39);
            builder.AddComponentParameter(40, "Class", "col-12 rounded");
            // The author comment can only be edited while the content is a draft; published
            // content shows it read-only.
            builder.AddComponentParameter(41, "Enabled", isDraft);
            builder.AddComponentParameter(42, "Value", content.LastUpdateAuthorComment);
            // Value, ValueChanged and ValueExpression together are what @bind-Value expands to;
            // the change is written straight into CurrentContent on the view model.
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CourseNodesEditVM.CurrentContent.LastUpdateAuthorComment = value));
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => CourseNodesEditVM.CurrentContent.LastUpdateAuthorComment));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Draft and publish actions
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "d-flex flex-row mt-2 mb-3 gap-2 justify-content-between align-items-center");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "d-flex flex-column gap-2");
            // Draft actions: the preview toggle is always shown; the save, publish and discard
            // buttons are hidden while previewing.
            if (isDraft)
            {
                builder.OpenElement(50, "div");
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "class", "btn btn-sm btn-dark px-3 shadow-none");
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.previewMode = !CourseNodesEditVM.previewMode));
                // The label follows the flag: with previewMode false it offers "Show Preview",
                // with it true "Exit Preview".
                builder.AddContent(54, Localizer[!CourseNodesEditVM.previewMode ? "Show Preview" : "Exit Preview"].Value);
                builder.CloseElement();
                builder.CloseElement();

                if (!CourseNodesEditVM.previewMode)
                {
                    builder.OpenElement(55, "div");
                    builder.OpenElement(56, "button");
                    builder.AddAttribute(57, "type", "button");
                    builder.AddAttribute(58, "class", "btn btn-dark px-3");
                    // Goes through ValidateDraft so that quiz content is validated before it is
                    // saved.
                    builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ValidateDraft));
                    builder.AddContent(60, Localizer["Save Draft"].Value);
                    builder.CloseElement();
                    builder.OpenElement(62, "button");
                    builder.AddAttribute(63, "type", "button");
                    builder.AddAttribute(64, "class", "btn btn-secondary px-3 mx-1");
                    // Publishing is two steps: this only opens the confirmation window below,
                    // whose Publish button calls PublishDraft.
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.ShowConfirmPublishWindow = true));
                    builder.AddContent(66, Localizer["Publish Draft"].Value);
                    builder.CloseElement();
                    builder.OpenElement(68, "button");
                    builder.AddAttribute(69, "type", "button");
                    builder.AddAttribute(70, "class", "btn btn-danger px-3");
                    // Discarding runs at once, with no confirmation window, unlike publish and
                    // unpublish.
                    builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.DiscardDraft()));
                    builder.AddContent(72, Localizer["Discard Draft"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (isPublished)
            {
                builder.OpenElement(73, "div");
                // Published assessments can only be unpublished; the Edit Content button is
                // offered for the other content types only.
                if (content.ContentType != ContentType.Assessment)
                {
                    builder.OpenElement(74, "button");
                    builder.AddAttribute(75, "type", "button");
                    builder.AddAttribute(76, "class", "btn btn-dark px-3 me-1 shadow-none");
                    builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.EditContent()));
                    builder.AddContent(78, Localizer["Edit Content"].Value);
                    builder.CloseElement();
                }
                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "type", "button");
                builder.AddAttribute(81, "class", "btn btn-danger px-3 shadow-none");
                // Opens the ConfirmWindow further down, whose OnConfirm calls UnpublishContent and
                // whose OnCancel clears this flag again.
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.showConfirmWindow = true));
                builder.AddContent(83, Localizer["Unpublish Content"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(84, "<hr>");

            // Content editor or preview
            if (!CourseNodesEditVM.previewMode && isDraft)
            {
                if (content.ContentType == ContentType.Text)
                {
                    builder.OpenComponent<CourseNodesItemEditText>(85);
                    // The text editor takes the component's own courseId parameter here, whereas
                    // the goal branch below reads CourseId from the view model.
                    builder.AddComponentParameter(86, "courseId", courseId);
                    builder.AddComponentParameter(87, "node", CourseNodesEditVM.CurrentNodeForEditing);
                    builder.AddComponentParameter(88, "content", content);
                    builder.CloseComponent();
                }
                else if (content.ContentType == ContentType.Goal)
                {
                    builder.OpenElement(89, "h1");
                    builder.AddContent(90, Localizer["Goal"].Value);
                    builder.CloseElement();
                    builder.OpenComponent<CourseNodesItemEditText>(92);
                    builder.AddComponentParameter(93, "courseId", CourseNodesEditVM.CourseId);
                    builder.AddComponentParameter(94, "node", CourseNodesEditVM.CurrentNodeForEditing);
                    builder.AddComponentParameter(95, "content", content);
                    builder.CloseComponent();
                }
                else if (content.ContentType == ContentType.Assessment)
                {
                    builder.OpenElement(96, "h1");
                    builder.AddContent(97, Localizer["Quiz"].Value);
                    builder.CloseElement();
                    builder.OpenComponent<CourseNodesItemEditQuiz>(99);
                    builder.AddComponentParameter(100, "content", content);
                    // Gives the quiz editor a way to make the view model save its changes to the
                    // content.
                    builder.AddComponentParameter(101, "save", EventCallback.Factory.Create(this, () => CourseNodesEditVM.saveChangesToContent()));
                    // Stores the rendered quiz instance so ValidateDraft can call Validate on it;
                    // the capture only runs while this branch is rendered.
                    builder.AddComponentReferenceCapture(102, quiz => courseNodesItemEditQuiz = (CourseNodesItemEditQuiz)quiz);
                    builder.CloseComponent();
                }
                else if (content.ContentType == ContentType.OpenQuestion)
                {
                    builder.OpenElement(103, "h1");
                    builder.AddContent(104, Localizer["Open Question"].Value);
                    builder.CloseElement();
                    builder.OpenComponent<CourseNodesItemEditQuestion>(106);
                    builder.AddComponentParameter(107, "content", content);
                    builder.CloseComponent();
                }
            }
            else if (CourseNodesEditVM.previewMode || isPublished)
            {
                builder.OpenComponent<CourseContentView>(108);
                builder.AddComponentParameter(109, "currentContent", content);
                builder.AddComponentParameter(110, "userId", CourseNodesEditVM.UserId);
                // int.Parse throws a FormatException when the view model's CourseId is not an
                // integer string, so a non-numeric course id fails this render.
                builder.AddComponentParameter(111, "courseId", int.Parse(CourseNodesEditVM.CourseId));
                builder.CloseComponent();
            }

            builder.AddMarkupContent(112, "<hr>");

            // Creation and edit info
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "content-info-text d-flex flex-row justify-content-center mb-2");
            // A small spinner stands in for the timestamps while the user who last edited the
            // content is still being fetched.
            if (!CourseNodesEditVM.IsFetchingUser)
            {
                builder.OpenElement(115, "p");
                builder.AddAttribute(116, "class", "text-center mb-0");
                builder.AddContent(117, Localizer["Created at"].Value);
                builder.AddContent(118, " ");
                // In this custom format the '/' and ':' characters are replaced by the current
                // culture's date and time separators, and HH gives a 24-hour clock.
                builder.AddContent(119, content.CreateTime.ToString("yyyy/MM/dd HH:mm:ss"));
                builder.AddContent(120, " - ");
                builder.AddContent(121, Localizer["Last edited at"].Value);
                builder.AddContent(122, " ");
                builder.AddContent(123, content.LastUpdateTime.ToString("yyyy/MM/dd HH:mm:ss"));
                // A null value adds no text, so the "by" part is simply left out when no
                // last-editing user is known.
                builder.AddContent(125, CourseNodesEditVM.UserOfLastEditedContent != null
                    ? $"{Localizer["by"]} {CourseNodesEditVM.UserOfLastEditedContent.UserName}"
                    : null);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(126, "<div class=\"spinner-border spinner-border-sm text-dark\" role=\"status\"><span class=\"visually-hidden\">Fetching...</span></div>");
            }
            builder.CloseElement();

            builder.OpenComponent<TelerikNotification>(128);
            builder.AddComponentParameter(129, "Class", "telerik-notification");
            // The notification component is handed to the view model, which can then show toast
            // messages through it.
            builder.AddComponentReferenceCapture(130, notification => CourseNodesEditVM.NotificationToast = (TelerikNotification)notification);
            builder.CloseComponent();

            // Unpublish confirmation
            builder.OpenComponent<ConfirmWindow>(132);
            builder.AddComponentParameter(133, "ConfirmText", Localizer["Do you want to unpublish this content?"].Value);
            builder.AddComponentParameter(134, "ConfirmTitle", Localizer["Unpublish content"].Value);
            builder.AddComponentParameter(135, "OnConfirm", EventCallback.Factory.Create(this, () => CourseNodesEditVM.UnpublishContent()));
            builder.AddComponentParameter(136, "OnCancel", EventCallback.Factory.Create(this, () => CourseNodesEditVM.showConfirmWindow = false));
            // Visibility is driven only by showConfirmWindow, so the window opens and closes
            // through the unpublish button and the OnCancel handler.
            builder.AddComponentParameter(137, "Visible", CourseNodesEditVM.showConfirmWindow);
            builder.CloseComponent();

            // Publish confirmation
            builder.OpenComponent<TelerikWindow>(139);
            builder.AddComponentParameter(140, "Modal", true);
            builder.AddComponentParameter(141, "Width", "500px");
            builder.AddComponentParameter(142, "Visible", CourseNodesEditVM.ShowConfirmPublishWindow);
            // Keeps the view model's flag in sync when the Telerik window changes its own
            // visibility, for example when the user closes it from its title bar.
            builder.AddComponentParameter(143, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => CourseNodesEditVM.ShowConfirmPublishWindow = value));
            // The title and body are RenderFragments with their own builders; their sequence
            // numbers continue after the outer ones but only need to be fixed within each
            // fragment.
            builder.AddComponentParameter(144, "WindowTitle", (RenderFragment)(title =>
            {
                title.OpenElement(145, "strong");
                title.AddContent(146, Localizer["Confirm Publish"].Value);
                title.CloseElement();
            }));
            builder.AddComponentParameter(147, "WindowContent", (RenderFragment)(body =>
            {
                body.OpenElement(148, "div");
                body.AddAttribute(149, "class", "k-content k-window-content k-dialog-content");
                body.AddContent(150, Localizer["Are you sure you want to publish this content"].Value);
                // The question mark is appended after the localized text, so the localized string
                // should not include it.
                body.AddMarkupContent(151, "?");
                body.CloseElement();

                body.OpenElement(153, "div");
                body.AddAttribute(154, "class", "d-flex justify-content-center mt-2");

                body.OpenComponent<TelerikButton>(155);
                body.AddComponentParameter(156, "Class", "btn btn-sm btn-danger mx-2 text-white");
                // Cancel only hides the window; the draft is left unchanged.
                body.AddComponentParameter(157, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.ShowConfirmPublishWindow = false));
                body.AddComponentParameter(158, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddMarkupContent(159, "<i class=\"fas fa-ban white\" aria-hidden=\"true\"></i>");
                    button.AddContent(160, Localizer["Cancel"].Value);
                }));
                body.CloseComponent();

                body.OpenComponent<TelerikButton>(162);
                body.AddComponentParameter(163, "Class", "btn btn-sm btn-secondary mx-2 text-white");
                // Confirming calls PublishDraft; hiding the window afterwards is left to
                // ShowConfirmPublishWindow in the view model.
                body.AddComponentParameter(164, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CourseNodesEditVM.PublishDraft()));
                body.AddComponentParameter(165, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddMarkupContent(166, "<i class=\"fas fa-check white\" aria-hidden=\"true\"></i>");
                    button.AddContent(167, Localizer["Publish"].Value);
                }));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region "Lifecycle Events"

        /// <summary>
        /// Runs once when the component is first created, before the first OnParametersSetAsync,
        /// and sets up the view model from the initial parameter values.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                await CourseNodesEditVM.InitializeViewModel(userId,
                                                     courseId,
                                                     currentNodeId,
                                                     courseContents,
                                                     currentNodeForEditing,
                                                     currentVariantContentList,
                                                     currentContent,
                                                     changeNode,
                                                     showNotificationToast,
                                                     switchVariant,
                                                     switchContent,
                                                     addContent,
                                                     editContent,
                                                     deleteContent);
            }
            catch (Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException exception)
            {
                // When no access token can be obtained, Redirect sends the browser into the
                // authentication flow instead of rendering an uninitialized editor.
                exception.Redirect();
            }
        }

        /// <summary>
        /// Runs after initialization and again each time the parent passes new parameters, so a
        /// change of node or content is pushed into the view model before the next render; unlike
        /// initialization, token failures here are not caught.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await CourseNodesEditVM.ParametersSetViewModel(userId,
                                                 courseId,
                                                 currentNodeId,
                                                 courseContents,
                                                 currentNodeForEditing,
                                                 currentVariantContentList,
                                                 currentContent,
                                                 changeNode,
                                                 showNotificationToast,
                                                 switchVariant,
                                                 switchContent,
                                                 addContent,
                                                 editContent,
                                                 deleteContent);

            await base.OnParametersSetAsync();
        }

        #endregion
    }
}
