/*
 * Renders an insights page as a hand-built render tree: a side bar, four view buttons, drop-downs
 * for group, course and a view-specific module, quiz or node, summary cards, a paged student grid
 * and two modal windows. The View field decides which drop-down, which cards and which grid
 * columns appear, and ChangeType empties the grid whenever View changes. Picking a group or course
 * stores the id and awaits a view model call before the page re-renders. Generate hands all five
 * stored ids to the view model, then GenerateGridList maps its ViewData into GridModel rows; the
 * page buttons pass GenerateGridList to ChangePage so the grid refreshes the same way. Clicking a
 * feedback or chat bot cell copies that row's list into ModalComments or ChatBot and sets the flag
 * that opens the matching window.
 */
using System.Linq.Expressions;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage;


/// <summary>
/// Served at /Insights/ only to users who pass authorization, and drawn inside BigPageLayout
/// instead of the app's default layout.
/// </summary>
[Route("/Insights/")]
[Authorize]
[Layout(typeof(BigPageLayout))]
public class Insights : ComponentBase
{
    /// <summary>
    /// Set in OnInitializedAsync before its first await, so the PageTitle at sequence 0 already
    /// shows it on the first render.
    /// </summary>
    private string title;
    /// <summary>
    /// Null until Generate or ChangeType runs, so the grid first receives no rows; ChangeType swaps
    /// in an empty list and GenerateGridList swaps in a freshly built one.
    /// </summary>
    private List<GridModel>? Data;
    [Inject] private IJSRuntime jsRuntime { get; set; }
    /// <summary>
    /// Supplies the drop-down lists, PageCount and the rows behind the grid, and keeps that state
    /// between renders; every data operation on this page goes through it.
    /// </summary>
    [Inject] private IInsightsViewModel InsightsVM { get; set; }
    /// <summary>
    /// The five ids hold the current drop-down picks and start at 0. Generate always sends all
    /// five, and ChangeType doesn't clear them, so a module id picked earlier is still sent after
    /// switching to Quiz.
    /// </summary>
    private int GroupId { get; set; }
    private int CourseId { get; set; }
    private int ModuleId { get; set; }
    private int QuizId { get; set; }
    private int NodeId { get; set; }
    /// <summary>
    /// Pairs a label with each ViewType, in the same order as the four view buttons drawn in
    /// BuildRenderTree.
    /// </summary>
    public List<ViewTypes> Views { get; set; } = new List<ViewTypes>
    {
        new ViewTypes{
            Text = "Node",
            Value = ViewType.Node
        },
        new ViewTypes{
            Text = "Quiz",
            Value = ViewType.Quiz
        },
        new ViewTypes{
            Text = "Module",
            Value = ViewType.Module
        },
        new ViewTypes{
            Text = "Course",
            Value = ViewType.Course
        },
    };

    /// <summary>
    /// A label/value pair that ties display text to a ViewType member.
    /// </summary>
    public class ViewTypes
    {
        public string Text { get; set; }
        public ViewType Value { get; set; }
    }

    /// <summary>
    /// Node comes first, so it has value 0 and is the default of any ViewType field.
    /// </summary>
    public enum ViewType
    {
        Node,
        Quiz,
        Module,
        Course,
    }
    /// <summary>
    /// Starts as Node because that is the enum's default, so the first render shows the node
    /// drop-down, node cards and node columns, matching the Node button whose background is drawn
    /// filled.
    /// </summary>
    private ViewType View;
    /// <summary>
    /// Bound to the comments window's Visible parameter; a feedback cell click sets it true and the
    /// window's VisibleChanged sets it false again on close.
    /// </summary>
    bool Visible { get; set; } = false;
    /// <summary>
    /// Same role as Visible but for the chat bot window; set true by a chat bot cell click.
    /// </summary>
    bool VisibleChatBot { get; set; } = false;
    /// <summary>
    /// Starts as an empty array so the comments window can loop over it before any cell is clicked;
    /// replaced with the clicked row's comments.
    /// </summary>
    string[] ModalComments { get; set; } = Array.Empty<string>();
    /// <summary>
    /// Holds the question list of the last chat bot cell clicked, and null until such a click.
    /// </summary>
    List<UserChatBotQuestion> ChatBot { get; set; } = null;

    /// <summary>
    /// Each frame gets a fixed sequence number so the renderer can match frames between renders;
    /// frames made inside loops reuse the same numbers on every pass. Numbers 102 to 150 belong to
    /// BuildGridColumns, which is why this method jumps from 101 to 151.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex");
        // Static side bar markup; only the Gradebook entry is a link, the other four entries are
        // plain divs with no handler.
        builder.AddMarkupContent(6, "<div class=\"side-bar-container me-4\"><div class=\"side-bar-padding\"><div class=\"d-flex mb-4\"><img src=\"/images/Folder.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Course Manager</strong></span></div>\r\n            <div class=\"d-flex mb-4\"><img src=\"/images/Group.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Groups</strong></span></div>\r\n            <div class=\"d-flex mb-4\"><img src=\"/images/Grader.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Grader</strong></span></div>\r\n            <a class=\"d-flex mb-4\" href=\"Gradebook\" style=\"text-decoration: none;\"><img src=\"/images/Gradebook.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Gradebook</strong></span></a>\r\n            <div class=\"d-flex mb-4\"><img src=\"/images/Insights.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Insights</strong></span></div></div></div>\r\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "gradebook-container");
        builder.AddAttribute(9, "style", "padding: 32px;");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex");

        // The four view buttons differ only in the ViewType they pass to ChangeType and their ids,
        // which follow the pattern "Insights-" plus the view name. Their inline styles are fixed
        // text and don't read View, so the filled background stays on Node here whatever view is
        // chosen.
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "style", "padding: 8px 16px; border-radius: 20px; border: 1px solid #2ADB79; background-color: #DBFFEB; margin-right: 8px;");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeType(ViewType.Node)));
        builder.AddAttribute(15, "id", "Insights-Node");
        builder.AddMarkupContent(16, "<strong>Node</strong>");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n            ");

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "style", "padding: 8px 16px; border-radius: 20px; border: 1px solid #2ADB79; background-color: white; margin-right: 8px;");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeType(ViewType.Quiz)));
        builder.AddAttribute(21, "id", "Insights-Quiz");
        builder.AddMarkupContent(22, "<strong>Quiz</strong>");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n            ");

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "style", "padding: 8px 16px; border-radius: 20px; border: 1px solid #2ADB79; background-color: white; margin-right: 8px;");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeType(ViewType.Module)));
        builder.AddAttribute(27, "id", "Insights-Module");
        builder.AddMarkupContent(28, "<strong>Module</strong>");
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n            ");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "style", "padding: 8px 16px; border-radius: 20px; border: 1px solid #2ADB79; background-color: white;");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeType(ViewType.Course)));
        builder.AddAttribute(33, "id", "Insights-Course");
        builder.AddMarkupContent(34, "<strong>Course</strong>");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n\r\n        ");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "style", "margin-bottom: 32px;");

        // Group drop-down: Value is bound one way to GroupId and ValueChanged stores the pick. The
        // handler awaits UpdateCourseList before it returns, and the EventCallback re-renders only
        // after that task ends, so the course drop-down at 140 reads the reloaded Courses list.
        builder.OpenComponent<TelerikDropDownList<GroupDropDownDto, int>>(38);
        builder.AddComponentParameter(39, "Class", "custom-dropdown");
        builder.AddComponentParameter(40, "Width", "382px;");
        builder.AddComponentParameter(41, "Data", InsightsVM.Groups);
        builder.AddComponentParameter(42, "TextField", "Name");
        builder.AddComponentParameter(43, "ValueField", "Id");
        builder.AddComponentParameter(44, "Value", GroupId);
        builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<int>(this, async (int newValue) =>
        {
            GroupId = newValue;
            await InsightsVM.UpdateCourseList(newValue);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(46, "\r\n\r\n            ");

        // Course drop-down: the new id is stored and handed to AfterCourseUpdate. Because the
        // handler is awaited before the re-render, any view model lists that call changes are read
        // on that same render.
        builder.OpenComponent<TelerikDropDownList<CourseDropDownDto, int>>(47);
        builder.AddComponentParameter(48, "Class", "custom-dropdown");
        builder.AddComponentParameter(49, "Width", "382px;");
        builder.AddComponentParameter(50, "Data", InsightsVM.Courses);
        builder.AddComponentParameter(51, "TextField", "Name");
        builder.AddComponentParameter(52, "ValueField", "Id");
        builder.AddComponentParameter(53, "Value", CourseId);
        builder.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<int>(this, async (int newValue) =>
        {
            CourseId = newValue;
            await InsightsVM.AfterCourseUpdate(newValue);
        }));
        builder.CloseComponent();

        // At most one of the three view-specific drop-downs renders, and Course view shows none.
        // Each branch uses its own sequence range so the renderer never mistakes one drop-down for
        // another when View changes.
        if (View == ViewType.Module)
        {
            builder.OpenComponent<TelerikDropDownList<ModuleDropDownDto, int>>(55);
            builder.AddComponentParameter(56, "Class", "custom-dropdown");
            builder.AddComponentParameter(57, "Width", "382px;");
            builder.AddComponentParameter(58, "Data", InsightsVM.Modules);
            builder.AddComponentParameter(59, "TextField", "Name");
            builder.AddComponentParameter(60, "ValueField", "Id");
            builder.AddComponentParameter(61, "Value", ModuleId);
            // Unlike the group and course handlers, this one only stores the id; nothing is
            // reloaded until Generate runs. ValueExpression gives the drop-down the expression for
            // the bound property.
            builder.AddComponentParameter(62, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { ModuleId = value; }));
            builder.AddComponentParameter(63, "ValueExpression", (Expression<Func<int>>)(() => ModuleId));
            builder.CloseComponent();
        }
        if (View == ViewType.Quiz)
        {
            builder.OpenComponent<TelerikDropDownList<QuizDropDownDto, int>>(64);
            builder.AddComponentParameter(65, "Class", "custom-dropdown");
            builder.AddComponentParameter(66, "Width", "382px;");
            builder.AddComponentParameter(67, "Data", InsightsVM.Quizzes);
            builder.AddComponentParameter(68, "TextField", "Name");
            builder.AddComponentParameter(69, "ValueField", "Id");
            builder.AddComponentParameter(70, "Value", QuizId);
            builder.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { QuizId = value; }));
            builder.AddComponentParameter(72, "ValueExpression", (Expression<Func<int>>)(() => QuizId));
            builder.CloseComponent();
        }
        if (View == ViewType.Node)
        {
            builder.OpenComponent<TelerikDropDownList<NodeDropDownDto, int>>(73);
            builder.AddComponentParameter(74, "Class", "custom-dropdown");
            builder.AddComponentParameter(75, "Width", "382px;");
            builder.AddComponentParameter(76, "Data", InsightsVM.Nodes);
            builder.AddComponentParameter(77, "TextField", "Name");
            builder.AddComponentParameter(78, "ValueField", "Id");
            builder.AddComponentParameter(79, "Value", NodeId);
            builder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { NodeId = value; }));
            builder.AddComponentParameter(81, "ValueExpression", (Expression<Func<int>>)(() => NodeId));
            builder.CloseComponent();
        }

        // The callback wraps the async Generate, so the page re-renders only after Generate has
        // awaited the view model and rebuilt Data.
        builder.OpenElement(82, "button");
        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Generate));
        builder.AddAttribute(84, "style", "height: 40px; padding: 10px 32px; border-radius: 20px; background: #2ADB79; border: none;");
        builder.AddContent(85, "Generate");
        builder.CloseElement();

        // Closes the div opened at sequence 36, which holds the drop-downs and the Generate
        // button.
        builder.CloseElement();

        // The node cards are fixed markup, so their figures stay the same after Generate and
        // whatever ids are picked.
        if (View == ViewType.Node)
        {
            builder.AddMarkupContent(86, "<div class=\"d-flex\" style=\"margin-bottom: 32px;\"><div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; margin-right: 16px; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px; height: 20px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400;line-height: 20px;\"><strong>Average completion time</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>18 min</strong></span></div></div>\r\n                <div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; margin-right: 16px; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400; line-height: 20px;\"><strong>Commonly used emojis</strong></span></div>\r\n                    <div></div></div>\r\n                <div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400; line-height: 20px;\"><strong>Interactions with a chat bot</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>23</strong></span></div></div></div>");
        }
        // Quiz and Module share the two-card row; only Quiz adds the question and answer block
        // above it.
        if (View == ViewType.Quiz || View == ViewType.Module)
        {
            if (View == ViewType.Quiz)
            {
                builder.AddMarkupContent(87, "<div style=\"margin-bottom: 16px;\"><span style=\"font-family: Poppins; font-size: 18px; font-style: normal; font-weight: 500; line-height: 24px; margin-right: 16px; color: #636668\"><strong>Question:</strong></span>\r\n                    <span style=\"font-family: Didact Gothic; font-size: 16px; font-style: normal; font-weight: 400; line-height: 24px;\">Which of the following statements is the best indication of pluralism in American politics?</span></div>\r\n                ");
                builder.AddMarkupContent(88, "<div class=\"d-flex\" style=\"margin-bottom: 32px;\"><div><span style=\"font-family: Poppins; font-size: 18px; font-style: normal; font-weight: 500; line-height: 24px; margin-right: 16px; margin-right: 16px; color: #636668\"><strong>Answers:</strong></span></div>\r\n                    <div><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Didact Gothic; font-size: 16px; font-style: normal; font-weight: 400; line-height: 24px;\"><img src=\"/images/Check.svg\">Citizens are able to vote in local, state and national elections</span></div>\r\n                        <div style=\"margin-bottom: 8px;\"><span style=\"font-family: Didact Gothic; font-size: 16px; font-style: normal; font-weight: 400; line-height: 24px;\">The American Association of Retired Persons has the largest membership of any interest groups</span></div>\r\n                        <div style=\"margin-bottom: 8px;\"><span style=\"font-family: Didact Gothic; font-size: 16px; font-style: normal; font-weight: 400; line-height: 24px;\">Third parties often endorse candidates for office, but rarely win elections</span></div>\r\n                        <div><span style=\"font-family: Didact Gothic; font-size: 16px; font-style: normal; font-weight: 400; line-height: 24px;\">Numerous interest groups lobby congress each year</span></div></div></div>");
            }
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "d-flex");
            // Quiz gets a bottom margin here, while Module gets none because the card row at 226
            // follows and brings its own top margin.
            builder.AddAttribute(91, "style", View == ViewType.Quiz ? "margin-bottom: 32px;" : "");
            builder.AddMarkupContent(92, "<div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; margin-right: 16px; width: 656px; text-align: center;\"><div style=\"margin-bottom: 8px; height: 20px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400;line-height: 20px;\"><strong>Average time completion</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>10 min</strong></span></div></div>\r\n                ");
            builder.AddMarkupContent(93, "<div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; width: 656px; text-align: center;\"><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400; line-height: 20px;\"><strong>Average point</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>0.5</strong></span></div></div>");
            builder.CloseElement();
        }
        if (View == ViewType.Course)
        {
            builder.AddMarkupContent(94, "<div class=\"d-flex\" style=\"margin-top: 16px;\"><div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; margin-right: 16px; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px; height: 20px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400;line-height: 20px;\"><strong>Average time completion</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>8 hour</strong></span></div></div>\r\n                <div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; margin-right: 16px; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400; line-height: 20px;\"><strong>Average point</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>23</strong></span></div></div>\r\n                <div style=\"padding: 16px; 24px; border-radius: 16px; background: #ACFFD1; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400; line-height: 20px;\"><strong>Completion rate</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>67%</strong></span></div></div></div>");
        }
        // Module and Course both add a row of three level cards, again fixed markup, under their
        // own cards.
        if (View == ViewType.Module || View == ViewType.Course)
        {
            builder.AddMarkupContent(95, "<div class=\"d-flex\" style=\"margin-top: 16px; margin-bottom: 32px;\"><div style=\"padding: 16px; 24px; border-radius: 16px; background: #FFE3CA; margin-right: 16px; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px; height: 20px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400;line-height: 20px;\"><strong>Average content complexity level</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>4</strong></span></div></div>\r\n                <div style=\"padding: 16px; 24px; border-radius: 16px; background: #FFE3CA; margin-right: 16px; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400; line-height: 20px;\"><strong>Average engagement level</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>4</strong></span></div></div>\r\n                <div style=\"padding: 16px; 24px; border-radius: 16px; background: #FFE3CA; width: 432px; text-align: center;\"><div style=\"margin-bottom: 8px;\"><span style=\"font-family: Poppins; font-size: 14px; font-style: normal; font-weight: 400; line-height: 20px;\"><strong>Average frustration level</strong></span></div>\r\n                    <div><span style=\"font-family: Poppins; font-size: 40px; font-style: normal; font-weight: 500; line-height: 48px;\"><strong>3</strong></span></div></div></div>");
        }

        // Rows come from Data, which can be null before the first Generate, in pages of 20.
        // Columns come from BuildGridColumns, which reads View each time it runs, so the column
        // set follows the selected view.
        builder.OpenComponent<TelerikGrid<GridModel>>(96);
        builder.AddComponentParameter(97, "Data", Data);
        builder.AddComponentParameter(98, "Pageable", true);
        builder.AddComponentParameter(99, "PageSize", 20);
        builder.AddComponentParameter(100, "Class", "my-grid");
        builder.AddAttribute(101, "GridColumns", (RenderFragment)BuildGridColumns);
        builder.CloseComponent();
        builder.AddMarkupContent(151, "\r\n\r\n        ");

        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", "text-center");

        builder.OpenElement(154, "button");
        builder.AddAttribute(155, "class", "b-radius-8 next");
        // This button always jumps to page 1. The button at 163 always jumps to the last page,
        // PageCount. Both hand GenerateGridList as the callback, so after the page changes the
        // grid is rebuilt from the view model's updated ViewData.
        builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsightsVM.ChangePage(1, GenerateGridList)));
        builder.AddAttribute(157, "style", "margin-right: 24px;");
        builder.AddMarkupContent(158, "<img src=\"/images/Right.svg\">");
        builder.CloseElement();

        // One button per page from 1 to PageCount as read at render time; for example PageCount 3
        // gives buttons 1, 2 and 3, and PageCount 0 gives none, leaving only the first and last
        // buttons.
        for (int pageNumber = 1; pageNumber <= InsightsVM.PageCount; pageNumber++)
        {
            // The loop variable is copied into a local on each pass so that each lambda captures
            // its own page number. Without the copy, every handler would read the value pageNumber
            // holds when the loop ends, which is PageCount + 1.
            int page = pageNumber;
            builder.OpenElement(159, "button");
            builder.AddAttribute(160, "class", "page-button b-radius-20");
            builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsightsVM.ChangePage(page, GenerateGridList)));
            builder.AddContent(162, pageNumber);
            builder.CloseElement();
        }

        builder.OpenElement(163, "button");
        builder.AddAttribute(164, "class", "next b-radius-8");
        builder.AddAttribute(165, "style", "margin-left: 8px;");
        // PageCount is read inside the lambda, so the value used is the one at click time rather
        // than the one at render time.
        builder.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsightsVM.ChangePage(InsightsVM.PageCount, GenerateGridList)));
        builder.AddMarkupContent(167, "<img src=\"/images/NewLeft.svg\">");
        builder.CloseElement();
        builder.AddMarkupContent(168, "\r\n\r\n            ");
        builder.AddMarkupContent(169, "<span style=\"font-family: Poppins; font-size: 20px; font-style: normal; font-weight: 500; line-height: 28px; margin-right: 16px;\"><strong>. . .</strong></span>");
        // Closes the text-center div from 152. The next two calls close the gradebook-container
        // div from 81 and the outer d-flex div from 77, in that order.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(170, "\r\n\r\n");

        // Modal window for student feedback: opened by a feedback cell click, closed through
        // VisibleChanged. Each entry of ModalComments becomes a bold span followed by a line
        // break; an empty array leaves an empty div.
        builder.OpenComponent<TelerikWindow>(171);
        builder.AddComponentParameter(172, "Modal", true);
        builder.AddComponentParameter(173, "Class", "b-radius-8");
        builder.AddComponentParameter(174, "Width", "462px;");
        builder.AddComponentParameter(175, "Visible", Visible);
        builder.AddComponentParameter(176, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { Visible = value; }));
        builder.AddAttribute(177, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(178);
            actions.AddComponentParameter(179, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddAttribute(180, "WindowContent", (RenderFragment)(content =>
        {
            // The window content fragment is rebuilt on each render, so it always lists the
            // comments of the most recently clicked row.
            content.OpenElement(181, "div");
            foreach (string comment in ModalComments)
            {
                content.OpenElement(182, "span");
                content.AddAttribute(183, "style", "color: #212529; font-family: Poppins; font-size: 18px; font-style: normal; font-weight: 400; line-height: 28px;");
                content.OpenElement(184, "strong");
                content.AddContent(185, comment);
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(186, "<br>");
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(187, "\r\n\r\n");

        // Modal window for chat bot questions, wider than the comments window, driven by
        // VisibleChatBot the same way Visible drives the first window.
        builder.OpenComponent<TelerikWindow>(188);
        builder.AddComponentParameter(189, "Modal", true);
        builder.AddComponentParameter(190, "Class", "b-radius-8");
        builder.AddComponentParameter(191, "Width", "1062px;");
        builder.AddComponentParameter(192, "Visible", VisibleChatBot);
        builder.AddComponentParameter(193, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { VisibleChatBot = value; }));
        builder.AddAttribute(194, "WindowActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<WindowAction>(195);
            actions.AddComponentParameter(196, "Name", "Close");
            actions.CloseComponent();
        }));
        builder.AddAttribute(197, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(198, "div");
            content.AddAttribute(199, "style", "padding: 40px;");
            content.AddMarkupContent(200, "<span style=\"font-family: Poppins; font-size: 20px; font-style: normal; font-weight: 500; line-height: 28px; margin-top: 24px;\"><strong>Questions to the chatbot</strong></span>");
            // Loops over the list stored by the last chat bot cell click; each entry yields a
            // Student line with StudentQuestion and a Chatbot line with ChatBotAnswer, each in its
            // own div with a top margin.
            foreach (UserChatBotQuestion question in ChatBot)
            {
                content.OpenElement(201, "div");
                content.AddAttribute(202, "style", "margin-top: 24px;");
                content.AddMarkupContent(203, "<span style=\"color: #636668; font-family: Poppins; font-size: 18px; font-style: normal; font-weight: 400; line-height: 28px; padding-right: 16px;\"><strong>Student:</strong></span>\r\n                    ");
                content.OpenElement(204, "span");
                content.AddAttribute(205, "style", "color: #212529; font-family: Poppins; font-size: 18px; font-style: normal; font-weight: 400; line-height: 28px;");
                content.OpenElement(206, "strong");
                content.AddContent(207, question.StudentQuestion);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(208, "\r\n                ");
                content.OpenElement(209, "div");
                content.AddAttribute(210, "style", "margin-top: 24px;");
                content.AddMarkupContent(211, "<span style=\"color: #636668; font-family: Poppins; font-size: 18px; font-style: normal; font-weight: 400; line-height: 28px; padding-right: 16px;\"><strong>Chatbot:</strong></span>\r\n                    ");
                content.OpenElement(212, "span");
                content.AddAttribute(213, "style", "color: #212529; font-family: Poppins; font-size: 18px; font-style: normal; font-weight: 400; line-height: 28px;");
                content.OpenElement(214, "strong");
                content.AddContent(215, question.ChatBotAnswer);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the grid's columns from View. Number, StudentName and TimeCompletion are always
    /// shown, so the column count comes to 4 for Quiz, 5 for Module (adding Points and
    /// EngagementAssessment), 6 for Course (adding Points, EngagementPoints and CompletionRate) and
    /// 6 for Node (adding ChosenEmotions, Comments and ChatBot).
    /// </summary>
    private void BuildGridColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<GridColumn>(102);
        // Field values are property names of GridModel given as strings, so renaming a GridModel
        // property means changing the matching string here.
        columns.AddComponentParameter(103, "Field", "Number");
        columns.AddComponentParameter(104, "Title", "#");
        columns.CloseComponent();
        columns.AddMarkupContent(105, "\r\n                ");
        columns.OpenComponent<GridColumn>(106);
        columns.AddComponentParameter(107, "Field", "StudentName");
        columns.AddComponentParameter(108, "Title", "Student Name");
        columns.CloseComponent();
        columns.AddMarkupContent(109, "\r\n                ");
        columns.OpenComponent<GridColumn>(110);
        columns.AddComponentParameter(111, "Field", "TimeCompletion");
        columns.AddComponentParameter(112, "Title", "Time Completion");
        columns.CloseComponent();

        // Points appears for every view except Node.
        if (View == ViewType.Quiz || View == ViewType.Module || View == ViewType.Course)
        {
            columns.OpenComponent<GridColumn>(113);
            columns.AddComponentParameter(114, "Field", "Points");
            columns.AddComponentParameter(115, "Title", "Points");
            columns.CloseComponent();
        }
        if (View == ViewType.Course)
        {
            columns.OpenComponent<GridColumn>(116);
            columns.AddComponentParameter(117, "Field", "EngagementPoints");
            columns.AddComponentParameter(118, "Title", "Engagement Points");
            columns.CloseComponent();
            columns.AddMarkupContent(119, "\r\n                    ");
            columns.OpenComponent<GridColumn>(120);
            columns.AddComponentParameter(121, "Field", "CompletionRate");
            columns.AddComponentParameter(122, "Title", "Completion Rate");
            columns.CloseComponent();
        }
        if (View == ViewType.Module)
        {
            columns.OpenComponent<GridColumn>(123);
            columns.AddComponentParameter(124, "Field", "EngagementAssessment");
            columns.AddComponentParameter(125, "Title", "Engagement Assessment");
            columns.CloseComponent();
        }
        if (View == ViewType.Node)
        {
            columns.OpenComponent<GridColumn>(126);
            columns.AddComponentParameter(127, "Field", "ChosenEmotions");
            columns.AddComponentParameter(128, "Title", "Chosen Emotions");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(129);
            columns.AddComponentParameter(130, "Field", "Comments");
            columns.AddComponentParameter(131, "Title", "Students Feedback");
            // The grid hands each row in as object, so it is cast back to GridModel. A click
            // stores the row's comments and opens the comments window; null comments are replaced
            // by an empty array so the window's loop still has something to walk.
            columns.AddAttribute(132, "Template", (RenderFragment<object>)(context => cell =>
            {
                var row = context as GridModel;
                cell.OpenElement(133, "div");
                cell.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    Visible = true;
                    ModalComments = row.Comments ?? Array.Empty<string>();
                }));
                // Every comment of the row is listed in the cell, one per line; with null comments
                // the div is still drawn and still opens the window, just empty.
                if (row.Comments != null)
                {
                    foreach (string comment in row.Comments)
                    {
                        cell.OpenElement(135, "span");
                        cell.AddContent(136, comment);
                        cell.CloseElement();
                        cell.AddMarkupContent(137, "<br>");
                    }
                }
                cell.CloseElement();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(138, "\r\n                    ");

            columns.OpenComponent<GridColumn>(139);
            columns.AddComponentParameter(140, "Field", "ChatBot");
            columns.AddComponentParameter(141, "Title", "Chat Bot");
            // With a question list the cell is a clickable, underlined count: Count 1 shows "1
            // question", Count 3 shows "3 questions" and an empty list shows "0 questions". A null
            // list shows plain "0 question" with no handler.
            columns.AddAttribute(142, "Template", (RenderFragment<object>)(context => cell =>
            {
                var row = context as GridModel;
                if (row.ChatBot != null)
                {
                    cell.OpenElement(143, "div");
                    cell.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        VisibleChatBot = true;
                        // The row's own list is stored, so the chat bot window shows the questions
                        // of whichever cell was clicked last.
                        ChatBot = row.ChatBot;
                    }));
                    if (row.ChatBot.Count == 1)
                    {
                        cell.AddMarkupContent(145, "<span><u>1 question</u></span>");
                    }
                    else
                    {
                        cell.OpenElement(146, "span");
                        cell.OpenElement(147, "u");
                        cell.AddContent(148, row.ChatBot.Count);
                        cell.AddContent(149, " questions");
                        cell.CloseElement();
                        cell.CloseElement();
                    }
                    cell.CloseElement();
                    // Returns so the null-case text at 461 is drawn only when the row has no
                    // question list.
                    return;
                }
                cell.AddMarkupContent(150, "<span>0 question</span>");
            }));
            columns.CloseComponent();
        }
    }

    /// <summary>
    /// The title is assigned before the await, and the first render happens once the method first
    /// yields, so the page title is already set when it appears.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        title = "Insights";
        try
        {
            // If the view model can't get an access token the library throws
            // AccessTokenNotAvailableException, and Redirect sends the user off to obtain one
            // instead of letting the error surface.
            await InsightsVM.InitializeViewModel();
        }
        catch (AccessTokenNotAvailableException ex)
        {
            ex.Redirect();
        }
    }

    /// <summary>
    /// The view model call is awaited before the grid is rebuilt, because GenerateGridList reads
    /// ViewData only after that call has finished.
    /// </summary>
    public async Task Generate()
    {
        await InsightsVM.Generate(GroupId, CourseId, NodeId, QuizId, ModuleId);
        GenerateGridList();
    }

    /// <summary>
    /// Rebuilds Data as a new list, one GridModel per ViewData item. EngagementAssessment and
    /// EngagementPoints both take AverageEngagement, so the Module and Course grids show the same
    /// figure under different titles.
    /// </summary>
    private void GenerateGridList()
    {
        // Number is the item's index in Data plus one, not its place in ViewData; an item at index
        // 40 shows 41, and one missing from Data shows 0. Null comments stay null so the feedback
        // cell draws nothing. CompletionRate turns null into "0 %" and otherwise truncates through
        // an int cast, so 66.7 becomes "66 %".
        Data = InsightsVM.ViewData.Select(item => new GridModel()
        {
            Number = InsightsVM.Data.IndexOf(item) + 1,
            StudentName = item.DisplayName,
            TimeCompletion = item.TotalTimeSpent.ToString(),
            Comments = item.DeserializedComments != null ? item.DeserializedComments.Select(x => x.CommentText)
            .ToArray() : null,
            ChatBot = item.DeserializedUserChatBotQuestions,
            EngagementAssessment = item.AverageEngagement,
            Points = item.TotalCorrectAnswers,
            EngagementPoints = item.AverageEngagement,
            CompletionRate = item.PercentageCompleted == null ? "0 %" : ((int)item.PercentageCompleted.Value).ToString() + " %"
        }).ToList();
    }
    /// <summary>
    /// Sets the view, empties the grid so rows built for the old view aren't shown under the new
    /// columns, and passes the type to the JavaScript function InsightsViewType. Enums serialize as
    /// numbers by default, so the script receives 0 for Node, 1 for Quiz, 2 for Module and 3 for
    /// Course.
    /// </summary>
    void ChangeType(ViewType viewType)
    {
        View = viewType;
        Data = new List<GridModel>();
        // The returned task is not awaited, so ChangeType stays synchronous and finishes before
        // the script call completes.
        jsRuntime.InvokeAsync<object>("InsightsViewType", viewType);
    }
}
