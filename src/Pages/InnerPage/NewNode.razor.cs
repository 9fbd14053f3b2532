/*
 * Renders a course lesson page by building its render tree by hand: a side bar next to a fixed
 * lesson panel. The side bar shows either the course structure, with a progress gauge and a module
 * list, or a feelings panel with emoji choices and a question box, depending on the HideStructure
 * flag. The "Hide structure" and "Show structure" buttons flip that flag through event callbacks,
 * and the component re-renders after each click, so BuildRenderTree takes the other branch. Most
 * content is static HTML added as raw markup blocks, and the buttons inside that markup call
 * browser-side functions by name rather than Blazor handlers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BelraNo.Client.Shared.Layouts;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage;

    /// <summary>
    /// The page is reachable at /NewNode/ only for users who pass authorization, and it renders
    /// inside BigPageLayout.
    /// </summary>
    [Authorize]
[Layout(typeof(BigPageLayout))]
[Route("/NewNode/")]
public class NewNode : ComponentBase
{
    /// <summary>
    /// Picks the side-bar branch: false shows the course structure, true shows the feelings panel.
    /// Only the two toggle buttons change it.
    /// </summary>
    bool HideStructure = false;
    /// <summary>
    /// Stays null until OnInitializedAsync runs; PageTitle renders nothing for a null value.
    /// </summary>
    private string title;

    private const string SmileStyle = "font-family: Didact Gothic; font-size: 40px; font-style: normal; font-weight: 400; line-height: 40px;";

    private static readonly (string Emoji, string Title)[][] FeelingRows =
    {
        new[]
        {
            ("🤠", "I’m on a roll"),
            ("🙃", "It's only slightly challenging"),
            ("😕", "Mildly uninterested"),
            ("🤔", "Partially understanding"),
            ("😮\u200D💨", "It's challenging"),
            ("👶", "It's child's play for me"),
        },
        new[]
        {
            ("😯", "It's a little tough"),
            ("😱", "I'm clueless!"),
            ("😦", "Slightly annoyed"),
            ("🙂", "Somewhat involved"),
            ("😩", "Extremely bored"),
            ("😊", "Engaged"),
        },
        new[]
        {
            ("🍰", "It's a piece of cake"),
            ("😀", "Everything is crystal clear"),
            ("🤯", "It's incredibly challenging"),
            ("😨", "It's all Greek to me!"),
            ("🤓", "Deeply involved"),
            ("😣", "Bored"),
        },
    };

    /// <summary>
    /// Raw HTML whose onclick attributes call the browser functions closeAll and openAll directly;
    /// Blazor does not handle these clicks.
    /// </summary>
    private const string StructureToggleMarkup =
        "<div style=\"padding-top: 16px;\"><button onclick=\"closeAll()\" style=\"white-space: nowrap;padding: 0px;\" class=\"margin-r-16 background-white border-0\"><u class=\"text-component\">Close All</u></button>\r\n                        <button onclick=\"openAll()\" style=\"white-space: nowrap;padding: 0px;\" class=\"text-component background-white border-0\"><u class=\"text-component\">Open All</u></button></div>";

    /// <summary>
    /// The number passed to expand matches the suffix of the Node-, Chevron- and Block- ids in the
    /// same block (1 here, 2 in the next module). Any new expandable module needs its own matching
    /// number.
    /// </summary>
    private const string FirstModuleMarkup =
        "<div style=\"padding-bottom: 16px; padding-top: 100px;\"><button id=\"Node-1\" onclick=\"expand(1)\" style=\"padding: 0px;\" class=\"background-white border-0\"><img src=\"/images/Up.svg\" id=\"Chevron-1\" class=\"margin-r-8\" style=\"padding-left: 1px;\">\r\n                    <span class=\"poppins module-size\"><strong><u style=\"text-decoration-thickness: 1px;\" class=\"node\">Business Communication</u></strong></span></button>\r\n                <div id=\"Block-1\"><div class=\"margin-t-8 pill-height\"><img src=\"/images/Polygon.svg\" class=\"margin-r-8\" style=\"padding-left: 4px;\">\r\n                        <span class=\"background-bg poppins b-radius-20 pill-size\" style=\"padding: 8px 16px;\"><strong>Sending a message with relatability</strong></span></div>\r\n                    <div class=\"margin-t-8 pill-height\"><img src=\"/images/Polygon.svg\" class=\"margin-r-8\" style=\"padding-left: 4px;\">\r\n                        <span class=\"background-bg poppins b-radius-20 pill-size\" style=\"padding: 8px 16px;\"><strong>Persuasive speech</strong></span></div>\r\n                    <div class=\"margin-t-8 pill-height\"><span class=\"poppins\"><strong><u>Quiz</u></strong></span></div></div></div>\r\n            ";

    /// <summary>
    /// Same layout as the first module, but the second pill and the Quiz label use the dimmed
    /// gunmetal classes.
    /// </summary>
    private const string SecondModuleMarkup =
        "<div style=\"padding-bottom: 16px;\"><button id=\"Node-2\" onclick=\"expand(2)\" style=\"padding: 0px;\" class=\"background-white border-0\"><img src=\"/images/Up.svg\" id=\"Chevron-2\" class=\"margin-r-8\" style=\"padding-left: 1px;\">\r\n                    <span class=\"poppins module-size\"><strong><u style=\"text-decoration-thickness: 1px;\" class=\"node\">Building future leaders</u></strong></span></button>\r\n                <div id=\"Block-2\"><div class=\"margin-t-8 pill-height\"><img src=\"/images/Polygon.svg\" class=\"margin-r-8\" style=\"padding-left: 4px;\">\r\n                        <span class=\"background-bg poppins b-radius-20 pill-size\" style=\"padding: 8px 16px;\"><strong>Sending a message with relatability</strong></span></div>\r\n                    <div class=\"margin-t-8 pill-height\"><img src=\"/images/Polygon.svg\" class=\"margin-r-8\" style=\"padding-left: 4px;\">\r\n                        <span class=\"background-gun-metal-8 poppins b-radius-20 pill-size\" style=\"padding: 8px 16px;\"><strong>Persuasive speech</strong></span></div>\r\n                    <div class=\"margin-t-8 pill-height\"><span class=\"poppins\"><strong class=\"dark-gunmetal-5\"><u>Quiz</u></strong></span></div></div></div>\r\n            ";

    private const string FeelingsInputMarkup =
        "<div style=\"margin-bottom: 32px;\"><input type=\"text\" placeholder=\"Describe your current feelings\" style=\"border-radius: 20px; padding: 10px 16px; font-family: Didact Gothic; font-size: 16px; font-style: normal; font-weight: 400; line-height: 24px; width: 83%; border: 1px solid #636668; margin-right: 16px;\">\r\n                    <button style=\"background-color: #2ADB79; border-radius: 10px; padding: 8px; border: none;\"><img src=\"/images/Send.svg\"></button></div>\r\n                ";

    private const string QuestionHeaderMarkup =
        "<div style=\"margin-bottom: 16px;\"><span style=\"font-family: Didact Gothic; font-size: 20px; font-style: normal; font-weight: 400; line-height: 28px;\"><strong>Got a question? Your teacher's here to help!</strong></span></div>\r\n                ";

    private const string QuestionButtonMarkup =
        "<button style=\"border-radius: 20px; background-color: #FFAE64; padding: 10px 24px; border: none;\"><span style=\"font-family: Poppins; font-size: 16px; font-style: normal; font-weight: 400; line-height: 24px;\"><strong>Ask a question</strong></span></button>";

    /// <summary>
    /// The lesson panel is fixed HTML of 1216px width plus padding and margin. Its player icons and
    /// Back/Next buttons have no handlers attached here.
    /// </summary>
    private const string LessonMarkup =
        "<div style=\"width: 1216px; min-width: 1216px; padding: 32px; margin-left: 32px;\" class=\"background-white b-radius-10\"><img src=\"/images/NewPlay.svg\" style=\"padding: 4px;\">\r\n        <img src=\"/images/NewPause.svg\" style=\"padding: 4px;\">\r\n        <img src=\"/images/NewStop.svg\" style=\"padding: 4px;\">\r\n        <img src=\"/images/NewSpeed.svg\" style=\"padding: 4px;\">\r\n        <img src=\"/images/Down.svg\" style=\"padding-right: 4px;\">\r\n        <img src=\"/images/Icons2.svg\" style=\"padding: 4px;\">\r\n        <img src=\"/images/Down.svg\" style=\"padding-right: 4px;\">\r\n        <button class=\"headphones b-radius-20\"><img src=\"/images/Headphones.svg\" style=\"padding-right: 8px;\">\r\n            <span class=\"dark-gunmetal-4 gothic\" style=\"font-size: 14px; padding-top: 2px; margin-right: 200px;\">DropDown List</span>\r\n            <img src=\"/images/Inactive.svg\" style=\"float: right; padding-top: 5px;\"></button>\r\n        <img src=\"/images/Icons3.svg\" style=\"padding: 4px; float: right;\">\r\n        <div style=\"padding-top: 32px; padding-bottom: 24px;\"><span style=\"font-size: 36px;\" class=\"poppins\"><strong>Industrial revolutions</strong></span></div>\r\n        <div style=\"padding-bottom: 40px;\"><span style=\"font-size: 20px;\" class=\"gothic\">Most people are familiar with the Industrial Revolution as the period when the steam engine took over most of the industry and production. Some would argue that this was only the First Industrial Revolution, and it was previously customary to define three industrial revolutions. Now many want to say that the fourth is happening as we speak, the Industrial Revolution of AI. Let us look at the industrial revolutions in a historical and technological context in order to examine the centuries-long technological development that can be expected to reach its peak in the coming years, in the form of revolutionary AI.</span></div>\r\n        <div><img src=\"/images/Test.png\" style=\"padding-bottom: 16px; width: 568px; height: 333px; margin-left: 300px;\"></div>\r\n        <div><span class=\"dark-gunmetal-3 poppins\" style=\"font-size: 16px; margin-left: 600px;\">industrial-revolution</span></div>\r\n        <button style=\"padding-left: 24px; padding-right: 32px; padding-top: 6px; padding-bottom: 8px; border: 1px solid #2ADB79; height: 40px;\" class=\"background-white b-radius-20\"><img src=\"/images/Right.svg\" class=\"margin-b-4\">\r\n            <span>Back</span></button>\r\n        <button class=\"background-ocean-green b-radius-20\" style=\"padding-left: 32px; padding-right: 24px; padding-top: 6px; padding-bottom: 8px; border: 1px solid #2ADB79; height: 40px;margin-left: 900px;\"><span>Next</span>\r\n            <img src=\"/images/NewLeft.svg\" class=\"margin-b-4\"></button></div>";

    /// <summary>
    /// Sequence numbers are literal constants per call site, as Blazor's diffing requires. The
    /// structure branch uses 8–48 and the feelings branch 49–96, so the differ sees the two
    /// branches as different content instead of patching one into the other.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title is read when the fragment runs, so a re-render picks up the current value of
        // the field.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, title)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "bg-gray display-flex");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "w-560px side-bar b-radius-10");
        // Only one branch is emitted per render. Flipping HideStructure discards the other
        // branch's subtree, including the gauge component.
        if (!HideStructure)
        {
            RenderStructure(builder);
        }
        else
        {
            RenderFeelings(builder);
        }
        builder.CloseElement();

        // These frames use 97 and 98, above both branch ranges, so they keep the same identity
        // whichever branch rendered before them.
        builder.AddMarkupContent(97, "\r\n\r\n    ");
        builder.AddMarkupContent(98, LessonMarkup);
        // Closes the outer flex div opened at sequence 4, after both the side bar and the lesson
        // panel.
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the structure view: a header row with the hide button, the open/close-all links and
    /// the gauge, then the module list.
    /// </summary>
    private void RenderStructure(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "float-left");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "hide-structure b-radius-20");
        // EventCallback created with this component as receiver makes ComponentBase re-render
        // after the lambda runs, so setting the flag alone is enough to switch to the feelings
        // panel.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HideStructure = true; }));
        builder.AddMarkupContent(14, "<img src=\"/images/Icons.svg\" class=\"margin-r-4\">");
        builder.AddMarkupContent(15, "<span class=\"poppins\" style=\"font-size: 12px;\"><strong>Hide structure</strong></span>");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n                    ");
        builder.AddMarkupContent(17, StructureToggleMarkup);
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n                ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "style", "float: right;");
        builder.OpenComponent<TelerikCircularGauge>(21);
        builder.AddAttribute(22, "Height", "60px");
        builder.AddAttribute(23, "Width", "60px");
        // The gauge's child content comes from a static method, which has its own builder and
        // sequence numbers 25–42 inside that fragment.
        builder.AddAttribute(24, "ChildContent", (RenderFragment)RenderGaugeContent);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The module list follows the header row at the same nesting level as the header div, not
        // inside it.
        builder.AddMarkupContent(43, "\r\n            ");
        builder.AddMarkupContent(44, FirstModuleMarkup);
        builder.AddMarkupContent(45, SecondModuleMarkup);
        // The true argument appends the whitespace separator that the following module expects.
        // The last module, "Course Conclusion", passes false and ends without it.
        builder.AddMarkupContent(46, InactiveModuleMarkup("Making safe spaces to communicate", true));
        builder.AddMarkupContent(47, InactiveModuleMarkup("Assembling a successful team", true));
        builder.AddMarkupContent(48, InactiveModuleMarkup("Course Conclusion", false));
    }

    /// <summary>
    /// Returns a greyed-out module line with the Inactive icon. The name is concatenated into the
    /// markup as given, without encoding. For example, ("Course Conclusion", false) yields only the
    /// div, while true adds a line break and indentation after it.
    /// </summary>
    private static string InactiveModuleMarkup(string name, bool followedByAnother)
    {
        var markup = "<div style=\"padding-bottom: 16px;\"><img src=\"/images/Inactive.svg\" class=\"margin-r-8\">\r\n                <span class=\"dark-gunmetal-5 poppins module-size\"><u>" + name + "</u></span></div>";
        return followedByAnother ? markup + "\r\n            " : markup;
    }

    /// <summary>
    /// Configures the gauge: a center label, one scale from 0 to 100 and one pointer at 60.
    /// </summary>
    private static void RenderGaugeContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CircularGaugeCenterLabel>(25);
        // The template reads the first pointer's value, so with the single pointer at 60 the label
        // renders as a bold "60%". It depends on at least one pointer being defined below.
        builder.AddAttribute(26, "Template", (RenderFragment<GaugeCenterLabelTemplateContext>)(context => label =>
        {
            label.OpenElement(27, "b");
            label.AddAttribute(28, "class", "ocean-green");
            label.AddContent(29, context.Pointers[0].Value);
            label.AddContent(30, "%");
            label.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(31, "\r\n                        ");

        builder.OpenComponent<CircularGaugeScales>(32);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(scales =>
        {
            scales.OpenComponent<CircularGaugeScale>(34);
            // The casts make each value box as a double rather than an int, so it can be assigned
            // to a nullable-double parameter. A bare 0 would box as an int.
            scales.AddAttribute(35, "Min", (double?)0);
            scales.AddAttribute(36, "Max", (double?)100);
            scales.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(37, "\r\n                        ");

        builder.OpenComponent<CircularGaugePointers>(38);
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(pointers =>
        {
            pointers.OpenComponent<CircularGaugePointer>(40);
            // Fixed progress value; changing it updates both the arc and the center label, because
            // the label reads it back through context.Pointers[0].
            pointers.AddAttribute(41, "Value", (double?)60);
            pointers.AddAttribute(42, "Color", "#2ADB79");
            pointers.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the feelings view: the show-structure button, three emoji rows, then a free-text
    /// input and an ask-a-question button. The input and buttons have no Blazor bindings.
    /// </summary>
    private void RenderFeelings(RenderTreeBuilder builder)
    {
        builder.OpenElement(49, "div");

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "style", "margin-bottom: 32px;");
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "class", "hide-structure b-radius-20");
        // Mirrors the hide button, and the component re-renders the same way: clearing the flag
        // brings back the structure view on the next render.
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HideStructure = false; }));
        builder.AddMarkupContent(55, "<img src=\"/images/Icons.svg\" class=\"margin-r-4\">");
        builder.AddMarkupContent(56, "<span class=\"poppins\" style=\"font-size: 12px;\"><strong>Show structure</strong></span>");
        builder.CloseElement();
        builder.CloseElement();

        // Sequence numbers 57–63 repeat on each pass of the loop, which Blazor allows because each
        // pass emits the same frame shape.
        foreach (var row in FeelingRows)
        {
            builder.AddMarkupContent(57, "\r\n                ");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "style", "margin-bottom: 24px; display: flex; justify-content: space-around;");
            foreach (var feeling in row)
            {
                // Each emoji is a raw span whose title attribute holds its hover text; the class
                // smile is what the tooltip selector below matches.
                builder.AddMarkupContent(60, "<span style=\"" + SmileStyle + "\" class=\"smile\" title=\"" + feeling.Title + "\">" + feeling.Emoji + "</span>\r\n                    ");
            }
            // The tooltip is added inside each row's div. Its selector matches every element with
            // class smile on the page, not only the spans in this row.
            builder.OpenComponent<TelerikTooltip>(61);
            builder.AddAttribute(62, "TargetSelector", ".smile");
            builder.AddAttribute(63, "Class", "smile-tooltip");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The jump to 93 leaves room above the loop's range. The remaining blocks are static raw
        // markup with no handlers.
        builder.AddMarkupContent(93, "\r\n                ");
        builder.AddMarkupContent(94, FeelingsInputMarkup);
        builder.AddMarkupContent(95, QuestionHeaderMarkup);
        builder.AddMarkupContent(96, QuestionButtonMarkup);

        builder.CloseElement();
    }

    /// <summary>
    /// The method completes without awaiting, so the title is set before the first render.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        title = "New Node";
    }
}
