/*
 * Renders a gradebook page. A group dropdown and a course dropdown pick which results the injected
 * reporting view model loads, and a grid shows one row per item of ReportingVM.ViewData. Picking a
 * group hands the new group id to the view model's UpdateCourseList. Picking a course passes the
 * stored group id and the new course id to AfterCourseUpdate. A checkbox-like icon flips
 * HideEngagement, and since each handler is created with this component as receiver, every click
 * re-renders the page and rebuilds the grid columns. Page buttons under the grid forward page
 * numbers to ReportingVM.ChangePage.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using BelraNo.Client.Shared.Layouts;
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;
using System.Linq;

namespace BelraNo.Client.Pages.InnerPage
{
    /// <summary>
    /// Only authenticated users reach this page, which renders inside BigPageLayout at /Gradebook.
    /// </summary>
    [Authorize]
    [Layout(typeof(BigPageLayout))]
    [Route("/Gradebook")]
    public class Gradebook : ComponentBase
    {
        /// <summary>
        /// Supplies the dropdown lists, grid rows, quiz engagement results and page count; each is
        /// read again on every render, so the page always shows whatever the view model holds at
        /// that moment.
        /// </summary>
        [Inject] private IReportingViewModel ReportingVM { get; set; }

        private string title;
        /// <summary>
        /// When true, the grid shows only a Quiz column per quiz and the toggle icon is drawn
        /// checked; it starts false, so engagement columns show at first.
        /// </summary>
        private bool HideEngagement = false;

        /// <summary>
        /// Current dropdown selections, both 0 until the user picks a value; they are not
        /// parameters, and in this class only the ValueChanged handlers below assign them.
        /// </summary>
        public int CourseId { get; set; }
        public int GroupId { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Set before the await so that a first render Blazor runs while InitializeViewModel is
            // still pending already has a page title.
            title = "Gradebook";
            try
            {
                await ReportingVM.InitializeViewModel();
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // When no access token can be obtained, Redirect sends the browser to sign-in
                // instead of letting the exception escape initialization.
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab title from the title field.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex");
            // Static side menu; only the Insights entry is a link, and the other four entries are
            // plain divs with no navigation.
            builder.AddMarkupContent(6, "<div class=\"side-bar-container me-4\"><div class=\"side-bar-padding\"><div class=\"d-flex mb-4\"><img src=\"/images/Folder.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Course Manager</strong></span></div>\r\n            <div class=\"d-flex mb-4\"><img src=\"/images/Group.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Groups</strong></span></div>\r\n            <div class=\"d-flex mb-4\"><img src=\"/images/Grader.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Grader</strong></span></div>\r\n            <div class=\"d-flex mb-4\"><img src=\"/images/Gradebook.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Gradebook</strong></span></div>\r\n            <a class=\"d-flex mb-4\" href=\"/Insights\" style=\"text-decoration: none;\"><img src=\"/images/Insights.svg\" class=\"me-3\">\r\n                <span class=\"side-bar\"><strong>Insights</strong></span></a></div></div>\r\n    ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "gradebook-container");
            builder.AddMarkupContent(9, "<div class=\"pt-2 ps-4\"><span class=\"title-gradebook\"><strong>Gradebook</strong></span></div>\r\n        ");
            builder.AddMarkupContent(10, "<div class=\"mt-3 ps-4 mb-2\"><span class=\"title-group\"><strong>Group</strong></span></div>\r\n        ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ps-4");

            builder.OpenComponent<TelerikDropDownList<GroupDropDownDto, int>>(13);
            builder.AddAttribute(14, "Class", "custom-dropdown");
            builder.AddAttribute(15, "Width", "382px;");
            builder.AddAttribute(16, "Data", ReportingVM.Groups);
            builder.AddAttribute(17, "TextField", "Name");
            builder.AddAttribute(18, "ValueField", "Id");
            // Value binding is one-way: the dropdown shows GroupId, and only the ValueChanged
            // handler below writes a new pick back.
            builder.AddAttribute(19, "Value", GroupId);
            builder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<int>(this, async (int newValue) =>
            {
                // GroupId is stored before the await so the course handler can pass it along
                // later; the course dropdown reads ReportingVM.Courses on the next render, so
                // whatever UpdateCourseList changes there shows once the call completes.
                GroupId = newValue;
                await ReportingVM.UpdateCourseList(newValue);
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(21, "\r\n\r\n            ");

            builder.OpenComponent<TelerikDropDownList<CourseDropDownDto, int>>(22);
            builder.AddAttribute(23, "Class", "custom-dropdown");
            builder.AddAttribute(24, "Width", "382px;");
            builder.AddAttribute(25, "Data", ReportingVM.Courses);
            builder.AddAttribute(26, "TextField", "Name");
            builder.AddAttribute(27, "ValueField", "Id");
            builder.AddAttribute(28, "Value", CourseId);
            builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<int>(this, async (int newValue) =>
            {
                CourseId = newValue;
                // Sends the earlier picked group with the new course; if no group was picked yet,
                // GroupId is still 0.
                await ReportingVM.AfterCourseUpdate(GroupId, newValue);
            }));
            builder.CloseComponent();

            builder.CloseElement();

            builder.AddMarkupContent(30, "\r\n        ");
            builder.AddMarkupContent(31, "<div class=\"pt-4 ps-4\"><button class=\"export border-0\"><img src=\"/images/Export.svg\"><span class=\"export-text\"><strong>Export</strong></span></button></div>\r\n        ");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "pt-4 ps-4");
            // The branches draw the toggle: a green tick when engagement is hidden, an empty
            // outlined square when shown; each click flips HideEngagement, and the re-render swaps
            // both the icon and the grid columns.
            if (HideEngagement)
            {
                builder.OpenElement(34, "svg");
                builder.AddAttribute(35, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(36, "width", "20");
                builder.AddAttribute(37, "height", "20");
                builder.AddAttribute(38, "viewBox", "0 0 20 20");
                builder.AddAttribute(39, "fill", "none");
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HideEngagement = false; }));
                builder.AddAttribute(41, "style", "background-color: #2ADB79;");
                builder.AddMarkupContent(42, "<path d=\"M8.13349 15.5616L3.59985 11.0279L4.89492 9.73286L8.13487 12.9691L8.13349 12.9705L15.9048 5.19922L17.1999 6.49428L9.42856 14.2665L8.13441 15.5606L8.13349 15.5616Z\" fill=\"white\"></path>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(43, "svg");
                builder.AddAttribute(44, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(45, "width", "24");
                builder.AddAttribute(46, "height", "24");
                builder.AddAttribute(47, "viewBox", "0 0 24 24");
                builder.AddAttribute(48, "fill", "none");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HideEngagement = true; }));
                builder.AddMarkupContent(50, "<rect x=\"0.5\" y=\"0.5\" width=\"23\" height=\"23\" rx=\"3.5\" stroke=\"#A0A0A0\"></rect>");
                builder.CloseElement();
            }
            builder.AddMarkupContent(51, "<span class=\"choose-text ps-3\">Hide engagement assesment</span>");
            builder.CloseElement();

            builder.AddMarkupContent(52, "\r\n        ");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "ps-4 pt-3");

            builder.OpenComponent<TelerikGrid<object>>(55);
            // Columns below refer to row data only by field-name strings (Number, StudentName,
            // Quiz1, Engagement1, ...), looked up on the row objects in ViewData.
            builder.AddAttribute(56, "Data", ReportingVM.ViewData);
            // The grid pages its own rows 20 at a time, apart from the page buttons rendered under
            // it, which go through ReportingVM.ChangePage.
            builder.AddAttribute(57, "Pageable", true);
            builder.AddAttribute(58, "Sortable", true);
            builder.AddAttribute(59, "PageSize", 20);
            builder.AddAttribute(60, "Height", "400px");
            builder.AddAttribute(61, "Width", "900px");
            builder.AddAttribute(62, "Class", "my-grid");
            builder.AddAttribute(63, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(64);
                columns.AddAttribute(65, "Field", "Number");
                columns.AddAttribute(66, "Title", "#");
                columns.AddAttribute(67, "Width", "56px");
                // Number and StudentName are locked so they stay in view while the quiz columns
                // scroll sideways inside the 900px grid.
                columns.AddAttribute(68, "Locked", true);
                columns.CloseComponent();
                columns.AddMarkupContent(69, "\r\n                    ");
                columns.OpenComponent<GridColumn>(70);
                columns.AddAttribute(71, "Field", "StudentName");
                columns.AddAttribute(72, "Title", "Student Name");
                columns.AddAttribute(73, "Width", "254px");
                columns.AddAttribute(74, "Locked", true);
                columns.CloseComponent();

                // The quiz count comes from the first engagement result only; with no results it
                // is 0 and the grid keeps just the two locked columns.
                int quizCount = ReportingVM.UserQuizEngagementResults.FirstOrDefault()?.QuizEnagementBlocks.Count ?? 0;
                // Quiz numbers run 1..quizCount to build field names. Example: quizCount 3 with
                // engagement shown gives Quiz1, Engagement1, Quiz2, Engagement2, Quiz3,
                // Engagement3, eight columns in all; with it hidden, Quiz1 to Quiz3, five in all.
                for (int quiz = 1; quiz < quizCount + 1; quiz++)
                {
                    if (HideEngagement)
                    {
                        // Sequence numbers repeat on every iteration because they mark a position
                        // in the code, not an item, which is what Blazor's diff expects.
                        columns.OpenComponent<GridColumn>(75);
                        columns.AddAttribute(76, "Field", "Quiz" + quiz);
                        columns.AddAttribute(77, "Width", "119px");
                        columns.CloseComponent();
                    }
                    else
                    {
                        columns.OpenComponent<GridColumn>(78);
                        columns.AddAttribute(79, "Field", "Quiz" + quiz);
                        columns.AddAttribute(80, "Width", "119px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(81, "\r\n                            ");
                        columns.OpenComponent<GridColumn>(82);
                        columns.AddAttribute(83, "Field", "Engagement" + quiz);
                        columns.AddAttribute(84, "Width", "135px");
                        columns.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(85, "\r\n            ");

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "text-center");

            builder.OpenElement(88, "button");
            builder.AddAttribute(89, "class", "b-radius-8 next");
            // The first button always jumps to page 1.
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ReportingVM.ChangePage(1); }));
            builder.AddAttribute(91, "style", "margin-right: 24px;");
            builder.AddMarkupContent(92, "<img src=\"/images/Right.svg\">");
            builder.CloseElement();

            // One button per page from 1 to PageCount; if PageCount is 0 or less, only the two end
            // buttons render.
            for (int page = 1; page <= ReportingVM.PageCount; page++)
            {
                // A for loop has one shared variable, so each lambda captures this per-iteration
                // copy; capturing page directly would make every button send PageCount + 1.
                int pageNumber = page;
                builder.OpenElement(93, "button");
                builder.AddAttribute(94, "class", "page-button b-radius-20");
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ReportingVM.ChangePage(pageNumber); }));
                builder.AddContent(96, page);
                builder.CloseElement();
            }

            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "class", "next b-radius-8");
            builder.AddAttribute(99, "style", "margin-left: 8px;");
            // The last button jumps to ReportingVM.PageCount as read at click time.
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ReportingVM.ChangePage(ReportingVM.PageCount); }));
            builder.AddMarkupContent(101, "<img src=\"/images/NewLeft.svg\">");
            builder.CloseElement();

            builder.AddMarkupContent(102, "\r\n\r\n                ");
            builder.AddMarkupContent(103, "<span style=\"font-family: Poppins; font-size: 20px; font-style: normal; font-weight: 500; line-height: 28px; margin-right: 16px;\"><strong>. . .</strong></span>");

            // Closes, in order, the text-center button row, the grid wrapper, the
            // gradebook-container and the outer d-flex div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
