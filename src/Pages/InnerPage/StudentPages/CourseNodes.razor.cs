/*
 * Renders the student view of one course node as a Blazor component whose render tree is built by
 * hand with a RenderTreeBuilder, and passes every user action to an injected view model that holds
 * the course, progress, survey, rating and difficulty state. On initialization the view model is
 * loaded from the route values and the authentication state, the node name becomes the page title,
 * and a page-close hook is registered through JS interop. Each later parameter change reloads the
 * title and the view model. Each render shows a loader, an error, or the navigation tree with the
 * node content, followed by five modal windows whose visibility is two-way bound to view-model
 * flags. The four difficulty dialogs share helper builders, and most of their choices end in
 * CloseDialog, which hides the end-of-module popup and moves to the next node if there is one;
 * retaking instead returns to the top of the current module.
 */
using APIServices.Interfaces;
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
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.Extensions;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage.StudentPages;

/// <summary>
/// Two routes reach this page. The shorter one has no groupId, so that parameter stays null and
/// BuildNodeContent falls back to group 2. All route values arrive as strings and are parsed only
/// where an int is needed.
/// </summary>
[Authorize]
[Layout(typeof(CourseLayout))]
[Route("/course/{courseId}/node/{nodeId}/{groupId}")]
[Route("/course/{courseId}/node/{nodeId}")]
public class CourseNodes : ComponentBase
{
    /// <summary>
    /// Inline styles shared by the four difficulty dialogs: one for each row of option buttons and
    /// one for the underlined text links, so the rows line up the same way in every dialog.
    /// </summary>
    private const string DialogRowStyle = "justify-content: flex-start; align-items: flex-start; gap: 16px; display: inline-flex";

    private const string DialogLinkStyle = "justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer";

    /// <summary>
    /// Raw HTML for the link labels. AddDialogOption emits it with AddMarkupContent, so it is
    /// rendered as HTML rather than escaped text.
    /// </summary>
    private const string RetakeTheModuleMarkup = "<div style=\"text-align: center; color: #212529; font-size: 16px; font-family: Poppins; font-weight: 400; text-decoration: underline; line-height: 21px; word-wrap: break-word\">Retake the module</div>";

    private const string DismissMarkup = "<div style=\"text-align: center; color: #212529; font-size: 16px; font-family: Poppins; font-weight: 400; text-decoration: underline; line-height: 21px; word-wrap: break-word\">Dismiss</div>";

    // STATE

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Kept as text. It is parsed with int.Parse for GetNodeName and CourseContentView, and it is
    /// also cascaded unparsed to descendants under the name "courseId".
    /// </summary>
    [Parameter]
    public string courseId { get; set; }

    /// <summary>
    /// Null when the shorter route matched. BuildNodeContent then substitutes "2" before parsing.
    /// </summary>
    [Parameter]
    public string groupId { get; set; }

    /// <summary>
    /// Parsed with int.Parse both for GetNodeName in the lifecycle methods and for
    /// CourseContentView, so a non-numeric value throws in each of those places.
    /// </summary>
    [Parameter]
    public string nodeId { get; set; }

    // OTHER PROPERTIES

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Holds the state this page renders. Rendering reads its properties, and event handlers write
    /// its flags. Because each EventCallback here is created with this component as receiver, the
    /// page re-renders after the handler runs, and the new flag values then reach the browser.
    /// </summary>
    [Inject]
    private ICourseNodesViewModel CourseNodesVM { get; set; }

    [Inject]
    private IStringLocalizer<CourseNodes> Localizer { get; set; }

    private bool logic = true;

    private string Query { get; set; }

    private string Answer { get; set; }

    /// <summary>
    /// True leaves the tree container without an extra class, and false appends "show" to it. Both
    /// the bars button in the node header and CourseNavTreeSmall's callback flip it.
    /// </summary>
    private bool collapseNavLeftMenu = true;

    private string NavLeftMenuCssClass => collapseNavLeftMenu ? "" : "show";

    /// <summary>
    /// Set from GetNodeName in both lifecycle methods and rendered inside PageTitle. It stays null
    /// until the first call returns.
    /// </summary>
    private string title;

    /// <summary>
    /// Captured from the focusable content row (tabindex 0) each time that row renders.
    /// </summary>
    private ElementReference contentRef;

    /// <summary>
    /// Starts as "d-none", which keeps the feedback panel holding CourseComments hidden until Give
    /// Feedback is clicked.
    /// </summary>
    private string componentClass = "d-none";

    private void ToggleComponent()
    {
        // Any value other than "d-none" switches back to "d-none", so successive clicks alternate
        // between hidden and "fade-in".
        componentClass = componentClass == "d-none" ? "fade-in" : "d-none";
    }

    private bool ShouldLevelUp()
    {
        // Compares DifficultyLevel values by their underlying enum numbers, so the direction
        // follows the order the enum assigns to its members. Equal levels make both this and
        // ShouldLowerDown return false.
        return CourseNodesVM.ProposedDifficultyLevel > CourseNodesVM.CurrentDifficultyLevel;
    }

    private bool ShouldLowerDown()
    {
        return CourseNodesVM.ProposedDifficultyLevel < CourseNodesVM.CurrentDifficultyLevel;
    }

    /// <summary>
    /// Builds a new list on every access. The dropdown projection below rebuilds from it each time
    /// it is read.
    /// </summary>
    private List<DifficultyLevel> DifficultyLevels => new List<DifficultyLevel>
    {
        DifficultyLevel.Beginner,
        DifficultyLevel.Intermediate,
        DifficultyLevel.Advanced
    };

    /// <summary>
    /// Text is the enum member name from ToString, not a localized string. For example, Value
    /// Beginner gets Text "Beginner".
    /// </summary>
    private List<DropDownListModel> DifficultyLevelsDropDown =>
        DifficultyLevels.Select(level => new DropDownListModel { Value = level, Text = level.ToString() }).ToList();

    /// <summary>
    /// A value/text pair so a dropdown can show difficulty levels by name while binding to the enum
    /// value.
    /// </summary>
    public class DropDownListModel
    {
        public DifficultyLevel Value { get; set; }
        public string Text { get; set; }
    }

    protected void ToggleNavLeftMenuButton()
    {
        // Runs through EventCallbacks created with this component as receiver, so the page
        // re-renders and NavLeftMenuCssClass picks up the new state.
        collapseNavLeftMenu = !collapseNavLeftMenu;
    }

    /// <summary>
    /// The numeric arguments are frame sequence numbers, which the renderer uses to match frames
    /// between renders. Each call site keeps a constant number, and the dialog helpers derive
    /// theirs from a base number passed in. Edits must keep every position's number unique and the
    /// same from render to render. Open and Close calls must balance inside each branch.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
        builder.CloseComponent();

        // The navbar is built only when the view model has nav links, so a null list removes the
        // navbar instead of passing null to it.
        if (CourseNodesVM.NavLinks != null)
        {
            builder.OpenComponent<NavBarMain>(3);
            builder.AddComponentParameter(4, "NavLinks", CourseNodesVM.NavLinks);
            builder.CloseComponent();
        }

        // IsLoading is checked first, so a loading state hides any Error. Course content, the
        // survey and the notification render only when neither applies.
        if (CourseNodesVM.IsLoading)
        {
            builder.OpenComponent<Loader>(5);
            builder.AddComponentParameter(6, "LoadingText", Localizer["Loading course"].Value);
            builder.CloseComponent();
        }
        else if (CourseNodesVM.Error != null)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "alert alert-danger");
            builder.AddAttribute(9, "role", "alert");
            builder.AddContent(10, CourseNodesVM.Error);
            builder.CloseElement();
        }
        else
        {
            // Renders the tree, the node and the feedback panel only after loading finished
            // without error, because these read CourseContents, SelectedItemNode and related
            // view-model data.
            BuildCourseContent(builder);

            // The survey window is built only when there is at least one question, since its
            // content loops over that list and indexes into it.
            if (!CourseNodesVM.IsLoading && CourseNodesVM.UserEngagementSurveyQuestions != null && CourseNodesVM.UserEngagementSurveyQuestions.Count > 0)
            {
                BuildEngagementWindow(builder);
            }

            builder.OpenComponent<TelerikNotification>(163);
            builder.AddComponentParameter(164, "Class", "telerik-notification");
            // Hands the TelerikNotification instance to the view model so its own code can show
            // toasts. The reference exists only after this branch has rendered at least once.
            builder.AddComponentReferenceCapture(165, reference => CourseNodesVM.NotificationToast = (TelerikNotification)reference);
            builder.CloseComponent();
        }

        // The five modal windows sit outside the loading and error branches. They are built on
        // every render, and only the view-model flags they bind decide whether they show.
        BuildEndOfCourseWindow(builder);
        // Whitespace-only text nodes between the windows, with their own sequence numbers so the
        // numbering stays constant.
        builder.AddMarkupContent(271, "\r\n\r\n");
        BuildLevelUpWindow(builder);
        builder.AddMarkupContent(319, "\r\n\r\n");
        BuildLowerDownWindow(builder);
        builder.AddMarkupContent(367, "\r\n\r\n\r\n");
        BuildLowestLevelWindow(builder);
        builder.AddMarkupContent(416, "\r\n\r\n");
        BuildHighestLevelWindow(builder);
    }

    /// <summary>
    /// Builds a two-column row. The left column holds the navigation tree and the hidden feedback
    /// panel. The right column holds the current node, or a warning when none is selected, followed
    /// by the Give Feedback button. The last CloseElement closes the row opened first.
    /// </summary>
    private void BuildCourseContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row");
        builder.AddAttribute(13, "tabindex", "0");
        // Replaces contentRef with the row's element reference each time the row renders.
        builder.AddElementReferenceCapture(14, reference => contentRef = reference);

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "id", "containerRight");
        // The class list gains "show" only while collapseNavLeftMenu is false, read through
        // NavLeftMenuCssClass.
        builder.AddAttribute(17, "class", "mobile-offcanvas tree-view col-sm-12 col-lg-4 px-2 py-0 " + NavLeftMenuCssClass);
        builder.OpenComponent<CourseNavTreeSmall>(18);
        // Wraps NavigateToNode in an Action<int> so the tree can call it with a node id. A plain
        // delegate does not trigger a re-render of this page the way an EventCallback with a
        // receiver does.
        builder.AddComponentParameter(19, "navigateToNode", new Action<int>(CourseNodesVM.NavigateToNode));
        builder.AddComponentParameter(20, "CourseContents", CourseNodesVM.CourseContents);
        builder.AddComponentParameter(21, "CurrentNodeId", CourseNodesVM.CurrentNodeId);
        builder.AddComponentParameter(22, "Error", CourseNodesVM.Error);
        builder.AddComponentParameter(23, "Visited", CourseNodesVM.CourseService.Visited);
        // Created with this page as receiver, so toggling from inside the tree re-renders the page
        // and the "show" class takes effect.
        builder.AddComponentParameter(24, "OnToggleNavNodesMenuButton", EventCallback.Factory.Create(this, ToggleNavLeftMenuButton));
        builder.CloseComponent();
        builder.AddMarkupContent(25, "\r\n            ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", componentClass);
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "content-inner bg-light border-radius p-3 p-xl-4 p-xxl-5 mb-4");
        builder.OpenComponent<CourseComments>(30);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(31, "\r\n        ");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col-sm-12 col-xl-8 px-2 py-0");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "content-inner bg-light border-radius p-3 p-xl-4 p-xxl-5 mb-4");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "px-2 px-lg-3 py-2 py-sm-3");
        // A CurrentNodeId of 0 is treated as "no node selected" and shows the warning instead of
        // node content.
        if (CourseNodesVM.CurrentNodeId != 0)
        {
            // Cascades the raw courseId string under the name "courseId". Descendants receive it
            // only if they ask for that name. Its child content is BuildNodeContent.
            builder.OpenComponent<CascadingValue<string>>(38);
            builder.AddComponentParameter(39, "Value", courseId);
            builder.AddComponentParameter(40, "Name", "courseId");
            builder.AddComponentParameter(41, "ChildContent", (RenderFragment)BuildNodeContent);
            builder.CloseComponent();
        }
        else
        {
            builder.AddMarkupContent(83, "<div class=\"alert alert-warning\" role=\"alert\">No Content Selected. Please click on any content on the right.</div>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(84, "\r\n                ");
        builder.OpenElement(85, "button");
        // Flips the feedback panel between hidden and fade-in through ToggleComponent, then
        // re-renders because this page is the receiver.
        builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleComponent));
        builder.AddContent(87, Localizer["Give Feedback"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs as the CascadingValue's child content, so it renders only when a node is selected. It
    /// builds a header row with the Edit and menu buttons, a scrollable CourseContentView sized to
    /// 65vh, and a footer with Previous and Next or Finish. Its three top-level child elements must
    /// close in order before the outer flex column closes.
    /// </summary>
    private void BuildNodeContent(RenderTreeBuilder content)
    {
        content.OpenElement(42, "div");
        content.AddAttribute(43, "class", "d-flex flex-column justify-content-between content-box w-100");

        content.OpenElement(44, "div");
        content.AddAttribute(45, "class", "d-flex gap-3 mb-2 align-items-center justify-content-end");
        // Only roles above Author who are also editors of this course see the Edit button.
        if (CourseNodesVM.userRole > UserRole.Author && CourseNodesVM.CurrentUserCourse.IsEditor)
        {
            content.OpenElement(46, "button");
            content.AddAttribute(47, "class", "btn btn-sm btn-dark shadow-none");
            // Opens the node management view for the current node through the view model, then
            // re-renders this page.
            content.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { CourseNodesVM.NavigateToNodeManage(CourseNodesVM.CurrentNodeId); }));
            content.AddContent(49, Localizer["Edit"].Value);
            content.CloseElement();
        }
        content.OpenElement(50, "button");
        // Same toggle as the tree's own callback. The d-xl-none class hides this button on
        // extra-large screens, where the tree column is always visible.
        content.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavLeftMenuButton));
        content.AddAttribute(52, "data-trigger-xxx", "containerRight");
        content.AddAttribute(53, "class", "btn btn-sm btn-dark d-xl-none tree-menu-trigger");
        content.AddAttribute(54, "type", "button");
        content.AddMarkupContent(55, "<i class=\"fas fa-bars\" aria-hidden=\"true\"></i>");
        content.CloseElement();
        content.CloseElement();

        content.AddMarkupContent(56, "\r\n                                ");
        content.OpenElement(57, "div");
        content.AddAttribute(58, "class", "row flex-grow-1");
        content.AddAttribute(59, "style", "overflow: auto; height: 65vh;");
        // CourseContentView receives the parsed ids and two answer callbacks. Answers go straight
        // to the view model's AnswerQuestion and AnswerQuiz, and this page re-renders afterward.
        content.OpenComponent<CourseContentView>(60);
        content.AddComponentParameter(61, "currentContent", CourseNodesVM.CurrentContent);
        // A missing groupId falls back to "2", while a non-numeric route value makes int.Parse
        // throw during rendering. Example: "/course/5/node/12" passes groupId 2, courseId 5 and
        // nodeId 12.
        content.AddComponentParameter(62, "groupId", int.Parse(groupId ?? "2"));
        content.AddComponentParameter(63, "courseId", int.Parse(courseId));
        content.AddComponentParameter(64, "userId", CourseNodesVM.userId);
        content.AddComponentParameter(65, "nodeId", int.Parse(nodeId));
        content.AddComponentParameter(66, "AnswerQuestion", EventCallback.Factory.Create<QuestionAnswerDto>(this, CourseNodesVM.AnswerQuestion));
        content.AddComponentParameter(67, "AnswerQuiz", EventCallback.Factory.Create<QuizAnswerDto>(this, CourseNodesVM.AnswerQuiz));
        content.CloseComponent();
        content.CloseElement();

        content.AddMarkupContent(68, "\r\n                                ");
        content.OpenElement(69, "div");
        content.AddAttribute(70, "class", "row d-flex flex-row justify-content-between p-4");
        content.OpenElement(71, "button");
        // With no previous node the button gets "invisible". It keeps its space in the flex row,
        // so the Next button stays on the right instead of shifting.
        content.AddAttribute(72, "class", "btn btn-lg btn-warning col col-sm-6 col-md-4 col-lg-3 col-xl-2 d-flex align-items-center justify-content-center " + (CourseNodesVM.SelectedItemNode.Previous == null ? "invisible" : ""));
        content.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseNodesVM.PreviousNodeButtonHandler));
        content.AddMarkupContent(74, "<i class=\"fas fa-arrow-left\"></i> ");
        content.AddContent(75, Localizer["Previous"].Value);
        content.CloseElement();
        content.AddMarkupContent(76, "\r\n                                    ");
        content.OpenElement(77, "button");
        content.AddAttribute(78, "class", "btn btn-lg btn-warning col col-sm-6 col-md-4 col-lg-3 col-xl-2 d-flex align-items-center justify-content-center");
        // Next and Finish share NextNodeButtonHandler. Only the label and arrow depend on whether
        // SelectedItemNode has a Next value.
        content.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseNodesVM.NextNodeButtonHandler));
        if (CourseNodesVM.SelectedItemNode.Next != null)
        {
            content.AddContent(80, Localizer["Next"].Value);
            content.AddMarkupContent(81, "<i class=\"fas fa-arrow-right\"></i>");
        }
        else
        {
            content.AddContent(82, Localizer["Finish"].Value);
        }
        content.CloseElement();
        content.CloseElement();

        content.CloseElement();
    }

    /// <summary>
    /// Builds the modal survey window. Visible reads EngagementPopup, and VisibleChanged writes the
    /// window's own visibility changes back to it, so closing the window in the UI updates the view
    /// model and later renders keep it closed.
    /// </summary>
    private void BuildEngagementWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(88);
        builder.AddComponentParameter(89, "Modal", true);
        builder.AddComponentParameter(90, "Class", "engagement-level col-11 col-md-10 col-lg-8 col-xl-7 col-xxl-5 rounded shadow p-5");
        builder.AddComponentParameter(91, "Visible", CourseNodesVM.EngagementPopup);
        builder.AddComponentParameter(92, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => { CourseNodesVM.EngagementPopup = visible; }));
        // WindowTitle and WindowContent are RenderFragments passed with AddAttribute. Their
        // lambdas run when the window renders its slots, each with its own builder and the
        // sequence numbers written inside the lambda.
        builder.AddAttribute(93, "WindowTitle", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenElement(94, "div");
            titleBuilder.AddAttribute(95, "class", "d-flex flex-column m-0");
            titleBuilder.OpenElement(96, "h4");
            titleBuilder.AddAttribute(97, "class", "m-0");
            titleBuilder.AddContent(98, Localizer["Engagement level"].Value);
            titleBuilder.CloseElement();
            titleBuilder.CloseElement();
        }));
        builder.AddAttribute(99, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(100, "p");
            content.AddAttribute(101, "class", "mb-2");
            // Both paragraphs are localized by their English text used as the resource key. The
            // period is added as a separate node, so the key is the sentence without it.
            content.AddContent(102, Localizer["At Meltevo we strive to build e-Learning software that utilizes AI technology to improve the learning experience for everyone, including disadvantaged students"].Value);
            content.AddContent(103, ".");
            content.CloseElement();
            content.AddMarkupContent(104, "\r\n                ");
            content.OpenElement(105, "p");
            content.AddAttribute(106, "class", "mb-3");
            content.AddContent(107, Localizer["Your answers to these questions help us fine-tune the content delivery and experience and improve our Machine Learning models"].Value);
            content.AddContent(108, ".");
            content.CloseElement();

            // For each question it emits a heading, "Not" and "Very" captions built from
            // QuestionAdjective, a radio group, and a row of number labels. The loop body reuses
            // the same sequence numbers on every iteration.
            for (int questionIndex = 0; questionIndex < CourseNodesVM.UserEngagementSurveyQuestions.Count; questionIndex++)
            {
                var question = CourseNodesVM.UserEngagementSurveyQuestions[questionIndex];

                content.OpenElement(109, "h5");
                content.AddAttribute(110, "class", "m-0");
                content.AddContent(111, question.Question);
                content.CloseElement();
                content.AddMarkupContent(112, "\r\n                    ");
                content.OpenElement(113, "div");
                content.AddAttribute(114, "class", "d-flex flex-row justify-content-between");
                content.OpenElement(115, "p");
                content.AddAttribute(116, "class", "m-0");
                content.AddContent(117, Localizer["Not"].Value);
                content.AddContent(118, " ");
                content.AddContent(119, question.QuestionAdjective);
                content.CloseElement();
                content.AddMarkupContent(120, "\r\n                        ");
                content.OpenElement(121, "p");
                content.AddAttribute(122, "class", "m-0");
                content.AddContent(123, Localizer["Very"].Value);
                content.AddContent(124, " ");
                content.AddContent(125, question.QuestionAdjective);
                content.CloseElement();
                content.CloseElement();

                content.AddMarkupContent(126, "\r\n                    ");
                content.OpenElement(127, "div");
                content.AddAttribute(128, "class", "checkboxes d-flex flex-row justify-content-between align-items-center mt-3");
                content.AddAttribute(129, "role", "group");
                content.AddAttribute(130, "aria-label", "Radio group");
                // Both the radio loop and the label loop run from Min to Max inclusive. With Min 1
                // and Max 5, each question gets five radios and the labels 1 through 5.
                for (int ratingValue = question.Min; ratingValue <= question.Max; ratingValue++)
                {
                    // Copies the loop variables so each onchange lambda captures its own question
                    // index and rating. Capturing questionIndex or ratingValue directly would give
                    // every handler the values left after the loop ended.
                    int index = questionIndex;
                    int rating = ratingValue;
                    // The id combines QuestionId and rating, so each label's for attribute targets
                    // its own radio. The name uses QuestionId alone, so radios of one question
                    // exclude each other while other questions stay independent.
                    var radioId = $"engagementradio {CourseNodesVM.UserEngagementSurveyQuestions[index].QuestionId} {rating}";

                    content.OpenElement(131, "div");
                    content.AddAttribute(132, "class", "engagement-level-checkbox bg-light");
                    content.OpenElement(133, "input");
                    content.AddAttribute(134, "class", "btn-check");
                    content.AddAttribute(135, "type", "radio");
                    // Passes the question's position in UserEngagementSurveyQuestions, not its
                    // QuestionId, together with the chosen rating value.
                    content.AddAttribute(136, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => { CourseNodesVM.updateEngagementResult(index, rating); }));
                    content.AddAttribute(137, "name", $"engagementradio {CourseNodesVM.UserEngagementSurveyQuestions[index].QuestionId}");
                    content.AddAttribute(138, "id", radioId);
                    content.CloseElement();
                    content.AddMarkupContent(139, "\r\n                                ");
                    content.OpenElement(140, "label");
                    content.AddAttribute(141, "class", "btn btn-outline-secondary rounded-0");
                    content.AddAttribute(142, "for", radioId);
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();

                content.AddMarkupContent(143, "\r\n                    ");
                content.OpenElement(144, "div");
                content.AddAttribute(145, "class", "checkboxes-labels d-flex flex-row justify-content-between mb-3");
                for (int ratingLabel = question.Min; ratingLabel <= question.Max; ratingLabel++)
                {
                    content.OpenElement(146, "p");
                    content.AddAttribute(147, "class", "m-0");
                    content.AddContent(148, ratingLabel);
                    content.CloseElement();
                }
                content.CloseElement();
            }

            // Shown while the view model's flag is set. This component only reads the flag.
            if (CourseNodesVM.HasNotAnsweredAllEngagementSurveyQuestionsWarning)
            {
                content.OpenElement(149, "div");
                content.AddAttribute(150, "class", "alert alert-danger");
                content.AddContent(151, Localizer["Please answer all questions before submitting"].Value);
                content.CloseElement();
            }

            content.OpenElement(152, "div");
            content.AddAttribute(153, "class", "d-flex flex-row justify-content-between mt-5");
            content.OpenElement(154, "button");
            content.AddAttribute(155, "class", "btn btn-sm btn-dark");
            // Both buttons pass straight to the view model. Which results are sent, and when the
            // popup closes, is decided there.
            content.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseNodesVM.doNotSubmitEngagementResults));
            content.AddContent(157, Localizer["Prefer not to answer"].Value);
            content.CloseElement();
            content.AddMarkupContent(158, "\r\n                    ");
            content.OpenElement(159, "button");
            content.AddAttribute(160, "class", "btn btn-sm btn-secondary");
            content.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseNodesVM.submitEngagementResults));
            content.AddContent(162, Localizer["Confirm"].Value);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the end-of-course window. Its content picks one of four states, checked in order:
    /// course not fully visited, visited but not yet rated, rated with a follow-up survey id, and
    /// rated with no survey. Visibility is two-way bound to ShowEndOfCoursePopup.
    /// </summary>
    private void BuildEndOfCourseWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(166);
        builder.AddComponentParameter(167, "Modal", true);
        builder.AddComponentParameter(168, "Class", "congratulationsModal col-11 col-md-8 col-lg-6 col-xl-5 col-xxl-4 rounded shadow py-5");
        builder.AddComponentParameter(169, "Visible", CourseNodesVM.ShowEndOfCoursePopup);
        builder.AddComponentParameter(170, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => { CourseNodesVM.ShowEndOfCoursePopup = visible; }));
        // An empty title fragment, so the window shows no title content.
        builder.AddAttribute(171, "WindowTitle", (RenderFragment)(_ => { }));
        builder.AddAttribute(172, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(173, "div");
            content.AddAttribute(174, "class", "d-flex flex-column align-items-center my-4");
            // Checked first, so a learner who has not visited every node never reaches the rating
            // form. For example, VisitedCount 8 with TotalCount 10 shows the unfinished message
            // and a Return button.
            if (CourseNodesVM.VisitedCount < CourseNodesVM.TotalCount)
            {
                content.OpenElement(175, "h5");
                content.AddAttribute(176, "class", "text-danger text-center");
                content.AddContent(177, Localizer["You have not yet finished the entire course"].Value);
                content.AddContent(178, ".");
                content.CloseElement();
                content.AddMarkupContent(179, "\r\n                ");
                content.OpenElement(180, "p");
                content.AddAttribute(181, "class", "text-center");
                content.AddContent(182, Localizer["Please navigate to a different course node"].Value);
                content.AddContent(183, ".");
                content.CloseElement();
                content.AddMarkupContent(184, "\r\n                ");
                content.OpenElement(185, "button");
                content.AddAttribute(186, "class", "btn btn-lg btn-dark mt-3");
                // Return only hides the window and does not navigate.
                content.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseNodesVM.ShowEndOfCoursePopup = false; }));
                content.AddContent(188, Localizer["Return"].Value);
                content.CloseElement();
            }
            else if (!CourseNodesVM.hasPostedRating)
            {
                // Reached once every node is visited and hasPostedRating is still false. It shows
                // the award icon, the congratulations text, the star rating, a comment box and
                // Confirm.
                content.AddMarkupContent(189, "<div class=\"d-flex justify-content-center py-5 mb-4\"><i class=\"fas fa-award w-100\"></i></div>\r\n                    ");
                content.OpenElement(190, "div");
                content.AddAttribute(191, "class", "d-flex flex-column align-items-center mb-4");
                content.OpenElement(192, "h4");
                content.AddAttribute(193, "class", "m-0");
                content.AddContent(194, Localizer["Congratulations"].Value);
                content.AddContent(195, ".");
                content.CloseElement();
                content.AddMarkupContent(196, "\r\n                        ");
                content.OpenElement(197, "p");
                content.AddAttribute(198, "class", "m-0");
                content.AddContent(199, Localizer["You have reached the end of the course"].Value);
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(200, "div");
                content.AddAttribute(201, "class", "d-flex flex-row-reverse justify-content-around rating-values p-3");
                // Walks the stars in reverse. With 5 ReviewStars, b from 0 to 4 gives index 5, 4,
                // 3, 2, 1. The container is flex-row-reverse, so they appear as 1 to 5 from left
                // to right.
                for (int b = 0; b < CourseNodesVM.ReviewStars.Count; b++)
                {
                    int index = CourseNodesVM.ReviewStars.Count - b;
                    content.OpenElement(202, "input");
                    content.AddAttribute(203, "type", "radio");
                    content.AddAttribute(204, "class", "rating-item");
                    content.AddAttribute(205, "name", "rating");
                    content.AddAttribute(206, "id", $"rating-{index}");
                    // index is a fresh local in each iteration, so each star's handler sends its
                    // own value to SetRating.
                    content.AddAttribute(207, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => { CourseNodesVM.SetRating(index); }));
                    content.CloseElement();
                    content.AddMarkupContent(208, "\r\n                            ");
                    content.OpenElement(209, "label");
                    content.AddAttribute(210, "for", $"rating-{index}");
                    // A star is filled ("fas") when the current rating is at least its index. For
                    // example, Rating 3 fills stars 1 to 3 and leaves 4 and 5 as outlines ("far").
                    content.AddAttribute(211, "class", (CourseNodesVM.Review.Rating >= index ? "fas" : "far") + " fa-star");
                    content.CloseElement();
                }
                content.CloseElement();

                content.AddMarkupContent(212, "\r\n                    ");
                content.OpenElement(213, "p");
                content.AddAttribute(214, "class", "mb-3");
                content.AddContent(215, Localizer["Click the stars to give the course a rating"].Value);
                content.CloseElement();
                content.AddMarkupContent(216, "\r\n                    ");
                content.OpenElement(217, "div");
                content.AddAttribute(218, "class", "commentbox p-3 pb-4");
                content.OpenElement(219, "textarea");
                content.AddAttribute(220, "class", "w-100 h-100 rounded");
                content.AddAttribute(221, "placeholder", Localizer["Comment"].Value);
                // A hand-written form of @bind. value shows the current Comment, and onchange
                // writes the new text back through a binder, so the comment updates when the
                // textarea fires change, not on every keystroke.
                content.AddAttribute(222, "value", BindConverter.FormatValue(CourseNodesVM.Review.Comment));
                content.AddAttribute(223, "onchange", EventCallback.Factory.CreateBinder(this, value => { CourseNodesVM.Review.Comment = value; }, CourseNodesVM.Review.Comment));
                // Marks "value" as the attribute this binding updates, as @bind does, so the
                // renderer accounts for the browser changing it.
                content.SetUpdatesAttributeName("value");
                content.CloseElement();
                content.CloseElement();

                // Shown while the view model's flag is set. The rating itself is checked and
                // submitted in submitUserRating.
                if (CourseNodesVM.hasNotSubmittedCourseRating)
                {
                    content.OpenElement(224, "div");
                    content.AddAttribute(225, "class", "alert alert-danger");
                    content.AddContent(226, Localizer["Please give the course a rating before submitting"].Value);
                    content.AddContent(227, ".");
                    content.CloseElement();
                }

                content.OpenElement(228, "div");
                content.AddAttribute(229, "class", "mt-3");
                content.OpenElement(230, "button");
                content.AddAttribute(231, "class", "btn btn-lg btn-secondary");
                content.AddAttribute(232, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseNodesVM.submitUserRating));
                content.AddContent(233, Localizer["Confirm"].Value);
                content.CloseElement();
                content.CloseElement();
            }
            else if (CourseNodesVM.surveyAfterId != 0)
            {
                // Reached after a rating is posted when surveyAfterId is non-zero. It offers the
                // follow-up survey, and declining only hides the window.
                content.OpenElement(234, "div");
                content.AddAttribute(235, "class", "survey-link d-flex flex-column align-items-center");
                content.AddMarkupContent(236, "<div class=\"d-flex justify-content-center py-5 mb-4\"><i class=\"fas fa-child w-100\"></i></div>\r\n                            ");
                content.OpenElement(237, "div");
                content.AddAttribute(238, "class", "p-3 text-center col-12 col-md-10 col-xxl-8");
                content.OpenElement(239, "p");
                content.AddContent(240, Localizer["To be able to develop our product even further we would be grateful if you participated in a short survey"].Value);
                content.AddContent(241, ".");
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(242, "\r\n                            ");
                content.OpenElement(243, "div");
                content.AddAttribute(244, "class", "d-flex flex-row p-3 col-12 justify-content-center");
                content.OpenElement(245, "button");
                content.AddAttribute(246, "class", "btn btn-lg btn-dark col-5 col-md-4 me-2");
                content.AddAttribute(247, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseNodesVM.ShowEndOfCoursePopup = false; }));
                content.AddContent(248, Localizer["No thanks"].Value);
                content.CloseElement();
                content.AddMarkupContent(249, "\r\n                                ");
                content.OpenElement(250, "button");
                content.AddAttribute(251, "class", "btn btn-lg btn-secondary col-5 col-md-4 ms-2");
                // Leaves the page through the view model's NavigateToSurveyAfterCourse.
                content.AddAttribute(252, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CourseNodesVM.NavigateToSurveyAfterCourse));
                content.AddContent(253, Localizer["Survey"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            else
            {
                // The last state: rated and no survey id. It offers a way back into the course or
                // out of it.
                content.OpenElement(254, "div");
                content.AddAttribute(255, "class", "d-flex flex-column p-3 col-12 align-items-center");
                content.OpenElement(256, "p");
                content.AddAttribute(257, "class", "mb-5");
                content.AddContent(258, Localizer["You have reached the end of the course"].Value);
                content.CloseElement();
                content.AddMarkupContent(259, "\r\n                            ");
                content.OpenElement(260, "div");
                content.AddAttribute(261, "class", "d-flex flex-row");
                content.OpenElement(262, "button");
                content.AddAttribute(263, "class", "btn btn-lg btn-dark me-2");
                content.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseNodesVM.ShowEndOfCoursePopup = false; }));
                content.AddContent(265, Localizer["Back to course"].Value);
                content.CloseElement();
                content.AddMarkupContent(266, "\r\n                                ");
                content.OpenElement(267, "button");
                content.AddAttribute(268, "class", "btn btn-lg btn-secondary ms-2");
                // Navigates through the view model with the page name "user".
                content.AddAttribute(269, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { CourseNodesVM.NavigateToPage("user"); }));
                content.AddContent(270, Localizer["Return home"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Difficulty dialog shown while LevelShouldGoUp is true, with level up as the highlighted
    /// choice. VisibleChanged writes the window's visibility back to the flag. The option buttons
    /// call the handlers below, and each of those except retake ends in CloseDialog.
    /// </summary>
    private void BuildLevelUpWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(272);
        builder.AddComponentParameter(273, "Modal", true);
        builder.AddComponentParameter(274, "Visible", CourseNodesVM.LevelShouldGoUp);
        builder.AddComponentParameter(275, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => { CourseNodesVM.LevelShouldGoUp = visible; }));
        builder.AddAttribute(276, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(277, "div");
            content.AddAttribute(278, "style", "width: 662px; height: 321px; padding: 40px; background: white; box-shadow: 0px 3px 21.299999237060547px rgba(0, 0, 0, 0.10); border-radius: 12px; flex-direction: column; justify-content: flex-start; align-items: flex-end; gap: 32px; display: inline-flex");
            // The close button uses sequence numbers 279 to 288, which is why the next markup
            // starts at 289.
            AddDialogCloseButton(content, 279);
            content.AddMarkupContent(289, "\r\n            ");
            content.AddMarkupContent(290, "<div style=\"align-self: stretch; text-align: center; color: black; font-size: 24px; font-family: Didact Gothic; font-weight: 400; line-height: 32px; word-wrap: break-word\">Great job! Want to make things a bit tougher? <br>Try leveling up for a bigger challenge!</div>\r\n            ");
            content.OpenElement(291, "div");
            content.AddAttribute(292, "style", DialogRowStyle);
            // Each AddDialogOption uses four numbers. This one takes 293 to 296, so the next
            // markup starts at 297.
            AddDialogOption(content, 293, "width: 129px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; background: #2ADB79; border-radius: 20px; justify-content: center; align-items: center; gap: 16px; display: flex; cursor: pointer", HandleLevelUp, DialogButtonLabel("Level up"));
            content.AddMarkupContent(297, "\r\n                ");
            AddDialogOption(content, 298, "width: 213px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleLowerDown, DialogButtonLabel("Lower the difficulty"));
            content.AddMarkupContent(302, "\r\n                ");
            AddDialogOption(content, 303, "width: 208px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleKeepCurrentLevel, DialogButtonLabel("Keep current level"));
            content.CloseElement();
            content.AddMarkupContent(307, "\r\n            ");
            content.OpenElement(308, "div");
            content.AddAttribute(309, "style", DialogRowStyle);
            // The two links shared by all four dialogs. Retake goes to the top of the current
            // module, and Dismiss runs CloseDialog like the X button.
            AddDialogOption(content, 310, DialogLinkStyle, HandleRetakeTheModule, RetakeTheModuleMarkup);
            content.AddMarkupContent(314, "\r\n                ");
            AddDialogOption(content, 315, DialogLinkStyle, CloseDialog, DismissMarkup);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Same layout as the level-up dialog, with the first two options swapped so lowering the
    /// difficulty is the highlighted choice. It is bound to LevelShouldGoDown.
    /// </summary>
    private void BuildLowerDownWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(320);
        builder.AddComponentParameter(321, "Modal", true);
        builder.AddComponentParameter(322, "Visible", CourseNodesVM.LevelShouldGoDown);
        builder.AddComponentParameter(323, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => { CourseNodesVM.LevelShouldGoDown = visible; }));
        builder.AddAttribute(324, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(325, "div");
            content.AddAttribute(326, "style", "width: 662px; height: 355px; padding: 40px; background: white; box-shadow: 0px 3px 21.299999237060547px rgba(0, 0, 0, 0.10); border-radius: 12px; flex-direction: column; justify-content: flex-start; align-items: flex-end; gap: 32px; display: inline-flex");
            AddDialogCloseButton(content, 327);
            content.AddMarkupContent(337, "\r\n            ");
            content.AddMarkupContent(338, "<div style=\"align-self: stretch; text-align: center; color: black; font-size: 24px; font-family: Didact Gothic; font-weight: 400; line-height: 32px; word-wrap: break-word\">You're putting in a lot of effort! Impressive! We've noticed some parts are a bit tough for you, so maybe try lowering the difficulty level.</div>\r\n            ");
            content.OpenElement(339, "div");
            content.AddAttribute(340, "style", DialogRowStyle);
            AddDialogOption(content, 341, "width: 213px; padding-left: 31px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; background: #2ADB79; border-radius: 20px; justify-content: center; align-items: center; gap: 16px; display: flex; cursor: pointer", HandleLowerDown, DialogButtonLabel("Lower the difficulty"));
            content.AddMarkupContent(345, "\r\n                ");
            AddDialogOption(content, 346, "width: 129px; padding-left: 31px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleLevelUp, DialogButtonLabel("Level up"));
            content.AddMarkupContent(350, "\r\n                ");
            AddDialogOption(content, 351, "width: 208px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleKeepCurrentLevel, DialogButtonLabel("Keep current level"));
            content.CloseElement();
            content.AddMarkupContent(355, "\r\n            ");
            content.OpenElement(356, "div");
            content.AddAttribute(357, "style", DialogRowStyle);
            AddDialogOption(content, 358, DialogLinkStyle, HandleRetakeTheModule, RetakeTheModuleMarkup);
            content.AddMarkupContent(362, "\r\n                ");
            AddDialogOption(content, 363, DialogLinkStyle, CloseDialog, DismissMarkup);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Bound to IsAlreadyLowestLevel. Its highlighted "Dive back in" runs HandleRetakeTheModule,
    /// the same handler as the underlined retake link. The other options match the other dialogs.
    /// </summary>
    private void BuildLowestLevelWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(368);
        builder.AddComponentParameter(369, "Modal", true);
        builder.AddComponentParameter(370, "Visible", CourseNodesVM.IsAlreadyLowestLevel);
        builder.AddComponentParameter(371, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => { CourseNodesVM.IsAlreadyLowestLevel = visible; }));
        builder.AddAttribute(372, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(373, "div");
            content.AddAttribute(374, "style", "width: 662px; height: 475px; padding: 40px; background: white; box-shadow: 0px 3px 21.299999237060547px rgba(0, 0, 0, 0.10); border-radius: 12px; flex-direction: column; justify-content: flex-start; align-items: flex-end; gap: 32px; display: inline-flex");
            AddDialogCloseButton(content, 375);
            content.AddMarkupContent(385, "\r\n            ");
            content.AddMarkupContent(386, "<div style=\"align-self: stretch; text-align: center; color: black; font-size: 24px; font-family: Didact Gothic; font-weight: 400; line-height: 32px; word-wrap: break-word\">Kudos to you! We recommend giving the course another shot. Your efforts are truly impressive, and this is an opportunity to enhance your skills even further. Are you ready to dive back in?</div>\r\n            ");
            // Static markup holding an inline info icon and a note about the chatbot. It has no
            // handlers.
            content.AddMarkupContent(387, "<div style=\"width: 527px; padding-left: 4px; padding-right: 4px; padding-top: 8px; padding-bottom: 8px; background: linear-gradient(0deg, #DBFFEB 0%, #DBFFEB 100%); border-radius: 10px; justify-content: flex-start; align-items: flex-start; gap: 8px; display: inline-flex\"><div style=\"width: 24px; height: 24px; position: relative\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-info-circle\" viewBox=\"0 0 16 16\"><path d=\"M8 15A7 7 0 1 1 8 1a7 7 0 0 1 0 14m0 1A8 8 0 1 0 8 0a8 8 0 0 0 0 16\"></path>\r\n                        <path d=\"m8.93 6.588-2.29.287-.082.38.45.083c.294.07.352.176.288.469l-.738 3.468c-.194.897.105 1.319.808 1.319.545 0 1.178-.252 1.465-.598l.088-.416c-.2.176-.492.246-.686.246-.275 0-.375-.193-.304-.533zM9 4.5a1 1 0 1 1-2 0 1 1 0 0 1 2 0\"></path></svg></div>\r\n                <div style=\"width: 471px; color: black; font-size: 15px; font-family: Poppins; font-weight: 400; line-height: 20px; word-wrap: break-word\">Feel free to use our chatbot if you're facing any challenges or need assistance understanding something. We're here to help!</div></div>\r\n            ");
            content.OpenElement(388, "div");
            content.AddAttribute(389, "style", DialogRowStyle);
            AddDialogOption(content, 390, "width: 161px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; background: #2ADB79; border-radius: 20px; justify-content: center; align-items: center; gap: 16px; display: flex; cursor: pointer", HandleRetakeTheModule, DialogButtonLabel("Dive back in"));
            content.AddMarkupContent(394, "\r\n                ");
            AddDialogOption(content, 395, "width: 129px; padding-left: 31px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleLevelUp, DialogButtonLabel("Level up"));
            content.AddMarkupContent(399, "\r\n                ");
            AddDialogOption(content, 400, "width: 208px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleKeepCurrentLevel, DialogButtonLabel("Keep current level"));
            content.CloseElement();
            content.AddMarkupContent(404, "\r\n            ");
            content.OpenElement(405, "div");
            content.AddAttribute(406, "style", DialogRowStyle);
            AddDialogOption(content, 407, DialogLinkStyle, HandleRetakeTheModule, RetakeTheModuleMarkup);
            content.AddMarkupContent(411, "\r\n                ");
            AddDialogOption(content, 412, DialogLinkStyle, CloseDialog, DismissMarkup);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Bound to IsAlreadyHighestLevel. The highlighted option still calls HandleLevelUp, so what
    /// happens at the top level depends on StateTransition.GetNextLevel.
    /// </summary>
    private void BuildHighestLevelWindow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(417);
        builder.AddComponentParameter(418, "Modal", true);
        builder.AddComponentParameter(419, "Visible", CourseNodesVM.IsAlreadyHighestLevel);
        builder.AddComponentParameter(420, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => { CourseNodesVM.IsAlreadyHighestLevel = visible; }));
        builder.AddAttribute(421, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(422, "div");
            content.AddAttribute(423, "style", "width: 800px; height: 321px; padding: 40px; background: white; box-shadow: 0px 3px 21.299999237060547px rgba(0, 0, 0, 0.10); border-radius: 12px; flex-direction: column; justify-content: flex-start; align-items: flex-end; gap: 32px; display: inline-flex");
            AddDialogCloseButton(content, 424);
            content.AddMarkupContent(434, "\r\n            ");
            content.AddMarkupContent(435, "<div style=\"align-self: stretch; text-align: center; color: black; font-size: 24px; font-family: Didact Gothic; font-weight: 400; line-height: 32px; word-wrap: break-word\">Fantastic job! Stay focused and keep pushing yourself forward. You're on the right track to achieve your goals!</div>\r\n            ");
            content.OpenElement(436, "div");
            content.AddAttribute(437, "style", DialogRowStyle);
            AddDialogOption(content, 438, "width: 262px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; background: #2ADB79; border-radius: 20px; justify-content: center; align-items: center; gap: 16px; display: flex; cursor: pointer", HandleLevelUp, DialogButtonLabel("Yeah, I’m a smarty pants"));
            content.AddMarkupContent(442, "\r\n                ");
            AddDialogOption(content, 443, "width: 213px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleLowerDown, DialogButtonLabel("Lower the difficulty"));
            content.AddMarkupContent(447, "\r\n                ");
            AddDialogOption(content, 448, "width: 208px; padding-left: 32px; padding-right: 32px; padding-top: 10px; padding-bottom: 10px; border-radius: 20px; border: 1px #2ADB79 solid; justify-content: center; align-items: center; gap: 10px; display: flex; cursor: pointer", HandleKeepCurrentLevel, DialogButtonLabel("Keep current level"));
            content.CloseElement();
            content.AddMarkupContent(452, "\r\n            ");
            content.OpenElement(453, "div");
            content.AddAttribute(454, "style", DialogRowStyle);
            AddDialogOption(content, 455, DialogLinkStyle, HandleRetakeTheModule, RetakeTheModuleMarkup);
            content.AddMarkupContent(459, "\r\n                ");
            AddDialogOption(content, 460, DialogLinkStyle, CloseDialog, DismissMarkup);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits the dialog's top-right close button. It uses sequence numbers from the given base
    /// through base + 9, so callers must leave ten numbers free before their next frame.
    /// </summary>
    private void AddDialogCloseButton(RenderTreeBuilder content, int sequence)
    {
        content.OpenElement(sequence, "div");
        content.AddAttribute(sequence + 1, "style", "align-self: stretch; justify-content: flex-end; align-items: flex-start; gap: 10px; display: inline-flex");
        content.OpenElement(sequence + 2, "div");
        content.AddAttribute(sequence + 3, "style", "width: 20px; height: 20px; position: relative");
        content.OpenElement(sequence + 4, "button");
        content.AddAttribute(sequence + 5, "type", "button");
        content.AddAttribute(sequence + 6, "class", "btn-close");
        content.AddAttribute(sequence + 7, "data-bs-dismiss", "modal");
        content.AddAttribute(sequence + 8, "aria-label", "Close");
        // Clicking runs CloseDialog, which also advances to the next node. The data-bs-dismiss
        // attribute is only passed through as markup.
        content.AddAttribute(sequence + 9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        content.CloseElement();
        content.CloseElement();
        content.CloseElement();
    }

    /// <summary>
    /// Emits one clickable div with the given inline style and raw HTML content. It uses sequence
    /// numbers from the given base through base + 3, so callers must leave four numbers free. The
    /// click handler is an async Func&lt;Task&gt; with this page as receiver.
    /// </summary>
    private void AddDialogOption(RenderTreeBuilder content, int sequence, string style, Func<Task> onClick, string markup)
    {
        content.OpenElement(sequence, "div");
        content.AddAttribute(sequence + 1, "style", style);
        content.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        content.AddMarkupContent(sequence + 3, markup);
        content.CloseElement();
    }

    private static string DialogButtonLabel(string text)
    {
        // The text is inserted into the HTML as is, without escaping, and all callers pass fixed
        // English labels.
        return "<div style=\"text-align: center; color: #212529; font-size: 16px; font-family: Poppins; font-weight: 400; line-height: 24px; word-wrap: break-word\">" + text + "</div>";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
    }

    /// <summary>
    /// Loads the view model from the route strings and the cascaded authentication state before
    /// anything else reads it. If no access token is available, the browser is redirected and the
    /// title and page-close hook are skipped. Otherwise the title is fetched and the JS hook
    /// registered. The framework then calls OnParametersSetAsync, which fetches the title again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            await CourseNodesVM.InitializeViewModel(courseId, groupId, nodeId, AuthenticationState);
        }
        catch (AccessTokenNotAvailableException e)
        {
            // Redirect comes from the WebAssembly authentication library and sends the browser to
            // the sign-in flow the exception carries.
            e.Redirect();
            return;
        }

        // int.Parse throws if courseId or nodeId is not an integer.
        title = await CourseNodesVM.GetNodeName(int.Parse(courseId), int.Parse(nodeId));
        // Registered only after a successful initialization, so the JS side can call
        // OnPageCloseFromJavaScript on this instance.
        await RunScript();
    }

    /// <summary>
    /// Runs after initialization and again whenever the route parameters change, for example when
    /// the user moves to another node. It refreshes the title before the view model, so the title
    /// follows the new nodeId.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        title = await CourseNodesVM.GetNodeName(int.Parse(courseId), int.Parse(nodeId));
        await CourseNodesVM.ParametersSetViewModel(courseId, groupId, nodeId, AuthenticationState);
        await base.OnParametersSetAsync();
    }

    public async Task RunScript()
    {
        // Passes a DotNetObjectReference to this component to the OnPageClose extension, which
        // lets script code invoke the [JSInvokable] method below on this same instance.
        await JSRuntime.OnPageClose(DotNetObjectReference.Create(this));
    }

    /// <summary>
    /// JavaScript must call this method with the identifier "BelraNo.Client", not the method name.
    /// It forwards to the view model's PageCloseHandler.
    /// </summary>
    [JSInvokable("BelraNo.Client")]
    public async Task OnPageCloseFromJavaScript()
    {
        await CourseNodesVM.PageCloseHandler();
    }

    /// <summary>
    /// Scrolls to the top, hides the end-of-module popup, adopts ProposedDifficultyLevel as the
    /// current level, and then moves to the next node if SelectedItemNode has one.
    /// </summary>
    public async Task HandleProceed()
    {
        await JSRuntime.InvokeVoidAsync("ScrollToTop");
        CourseNodesVM.ShowEndOfModulePopup = false;
        CourseNodesVM.CurrentDifficultyLevel = CourseNodesVM.ProposedDifficultyLevel;
        if (CourseNodesVM.SelectedItemNode.Next is not null)
        {
            CourseNodesVM.NavigateToNode(CourseNodesVM.SelectedItemNode.Next.Value);
        }
    }

    public async Task HandleLevelUp()
    {
        // Asks StateTransition for the next level in the upward direction, then closes the dialog
        // the same way as Keep and Dismiss, which advances to the next node.
        CourseNodesVM.CurrentDifficultyLevel = StateTransition.GetNextLevel(CourseNodesVM.CurrentDifficultyLevel, true);
        await CloseDialog();
    }

    public async Task HandleLowerDown()
    {
        // Same as HandleLevelUp with the direction flag false, so the level moves downward as
        // StateTransition.GetNextLevel defines.
        CourseNodesVM.CurrentDifficultyLevel = StateTransition.GetNextLevel(CourseNodesVM.CurrentDifficultyLevel, false);
        await CloseDialog();
    }

    public async Task HandleKeepCurrentLevel()
    {
        // Leaves the level unchanged and only runs CloseDialog, so this choice still advances to
        // the next node.
        await CloseDialog();
    }

    /// <summary>
    /// Scrolls first through the JavaScript function ScrollToTop, then clears ShowEndOfModulePopup.
    /// Both CloseDialog and HandleRetakeTheModule start with this.
    /// </summary>
    public async Task HideEndOfModulePopup()
    {
        await JSRuntime.InvokeVoidAsync("ScrollToTop");
        CourseNodesVM.ShowEndOfModulePopup = false;
    }

    public async Task HandleRetakeTheModule()
    {
        await HideEndOfModulePopup();
        // Looks up the selected node in CourseContents by its Value, then climbs to its root
        // ancestor. Navigation goes to that root node, not to the node after the current one.
        var currentModuleNode = GetCurrentModuleNode(CourseNodesVM.CourseContents[CourseNodesVM.SelectedItemNode.Value]);
        CourseNodesVM.NavigateToNode(currentModuleNode.CourseNodeId);
    }

    /// <summary>
    /// Shared by the close button, Dismiss and every level choice except retake. It hides the
    /// end-of-module popup and, when the selected node has a Next value, navigates there. On the
    /// last node it only hides the popup.
    /// </summary>
    private async Task CloseDialog()
    {
        await HideEndOfModulePopup();
        if (CourseNodesVM.SelectedItemNode.Next is not null)
        {
            CourseNodesVM.NavigateToNode(CourseNodesVM.SelectedItemNode.Next.Value);
        }
    }

    /// <summary>
    /// Follows Parent links through CourseContents until a node has no parent, and returns that
    /// node as the module. For example, node 42 with Parent 7, where node 7 has no Parent, returns
    /// node 7. Each Parent value must be a valid key in CourseContents.
    /// </summary>
    private CourseNodeDto GetCurrentModuleNode(CourseNodeDto node)
    {
        return node.Parent is not null
            ? GetCurrentModuleNode(CourseNodesVM.CourseContents[(int)node.Parent])
            : node;
    }
}
