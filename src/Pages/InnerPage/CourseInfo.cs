/*
 * Renders a course overview page as a two-column flex row: a left side bar with a progress gauge,
 * score blocks and a message list, and a right column with the chapter outline. BuildRenderTree
 * emits the render tree by hand, opening and closing elements in strict nested pairs. It calls
 * BuildProgressGauge for the Telerik gauge. Every other block is a fixed HTML string added as a
 * single markup frame. The only state is the title field, which OnInitializedAsync sets before the
 * first render and the PageTitle fragment reads; every figure shown comes from the literals below.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BelraNo.Client.Shared.Layouts;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage;

/// <summary>
/// Requires an authenticated user for the /CourseInfo/ route and renders the page inside
/// BigPageLayout instead of the default layout.
/// </summary>
[Authorize]
[Route("/CourseInfo/")]
[Layout(typeof(BigPageLayout))]
public class CourseInfo : ComponentBase
{
    /// <summary>
    /// Score card placed under the gauge inside the side-bar block; its score is a literal in the
    /// markup and is not taken from the gauge value. AddMarkupContent hands it to the browser as
    /// raw HTML, so Blazor does not diff anything inside it.
    /// </summary>
    private const string ScoreCardMarkup =
        "<div class=\"margin-t-32 background-white b-radius-10 margin-b-32\" style=\"padding: 32px;\"><div class=\"text-center\"><span class=\"poppins\" style=\"padding-right: 16px; padding-top: 8px; padding-bottom: 8px;\"><strong>Score:</strong></span>\r\n" +
        "                        <span style=\"padding: 8px 16px;\" class=\"background-ocean-green-5 b-radius-16\"><strong>30 points</strong></span>\r\n" +
        "                        <img src=\"/images/Tip.svg\"></div>\r\n" +
        "                    <div style=\"padding-top: 24px; text-align: center; text-decoration: underline; text-decoration-thickness: 1px; \">\r\n" +
        "                        Review my grades\r\n" +
        "\r\n" +
        "                    </div></div>";

    /// <summary>
    /// Second, more compact score block, added directly to the side bar after the gauge's block
    /// closes; same text as ScoreCardMarkup, with different wrapper classes and an underline
    /// element for the link text.
    /// </summary>
    private const string ScoreSummaryMarkup =
        "<div class=\"background-white b-radius-10 side-bar-block\"><div class=\"text-center\"><span class=\"poppins\" style=\"padding-right: 16px; padding-top: 8px; padding-bottom: 8px;\"><strong>Score:</strong></span>\r\n" +
        "                    <span style=\"padding: 8px 16px;\" class=\"background-ocean-green-5 b-radius-16\"><strong>30 points</strong></span>\r\n" +
        "                    <img src=\"/images/Tip.svg\"></div>\r\n" +
        "                <div class=\"text-center\" style=\"padding-top: 24px;\"><u>Review my grades</u></div></div>\r\n" +
        "            ";

    /// <summary>
    /// Sender header for one notification: icon, name and quiz label. It leaves its outer flex div
    /// open; MessagesMarkup closes that div after the inline feedback button, so this piece only
    /// forms valid structure when spliced there.
    /// </summary>
    private const string NotificationSenderMarkup =
        "<div class=\"margin-b-8 display-flex\"><div><div class=\"notification-padding-email-r\"><img src=\"/images/Mail.png\"></div></div>\r\n" +
        "                        <div><span class=\"poppins notification-content-size\"><strong>Mr. Adams</strong></span>\r\n" +
        "                            <div><span class=\"dark-gunmetal-5 gothic notification-quiz-size\">Quiz 3</span></div></div>\r\n" +
        "                        ";

    /// <summary>
    /// Message preview text, used twice in each of the first three notifications: once in the
    /// header row and once below it.
    /// </summary>
    private const string NotificationTextMarkup =
        "<div class=\"margin-b-16 notification-content-width\"><span class=\"poppins notification-content-size\"><strong>“Hi Jim! I reviewed your question regarding the topic that was ...”</strong></span></div>";

    /// <summary>
    /// Inline-styled feedback button closing each notification's header row; FeedbackButtonMarkup
    /// is the class-based variant placed at the foot of the same notification.
    /// </summary>
    private const string InlineFeedbackButtonMarkup =
        "<button style=\"background-color: #2ADB79; border: none; border-radius: 20px; height: 32px;\"><span style=\"padding: 8px 16px;\"><strong>Review feedback<img src=\"/images/Left.svg\" style=\"padding-bottom: 2px; padding-left: 4px;\"></strong></span></button>";

    /// <summary>
    /// Class-based feedback button at the foot of the first three notifications; the fourth gets a
    /// Show all button instead.
    /// </summary>
    private const string FeedbackButtonMarkup =
        "<button class=\"background-ocean-green b-radius-20 notification-feedback-height border-0\"><span class=\"notification-feedback-padding\"><strong>Review feedback<img src=\"/images/Left.svg\"></strong></span></button>";

    /// <summary>
    /// Made only of const strings, so this is itself a constant expression and the whole message
    /// list is one fixed string before the program runs. It repeats one pattern for the first three
    /// notifications: header, preview, inline button, second preview, class-based button. The
    /// fourth keeps the header, preview and inline button, then has a Show all button in place of
    /// the rest, and a final Show all button follows. Editing any piece above changes every
    /// notification that uses it.
    /// </summary>
    private const string MessagesMarkup =
        "<div class=\"background-white b-radius-10 message\"><div>" +
        NotificationSenderMarkup + NotificationTextMarkup + "\r\n\r\n                        " + InlineFeedbackButtonMarkup + "</div>\r\n" +
        "                    " + NotificationTextMarkup + "\r\n" +
        "                    " + FeedbackButtonMarkup + "</div>\r\n" +
        "                <div>" +
        NotificationSenderMarkup + NotificationTextMarkup + "\r\n                        " + InlineFeedbackButtonMarkup + "</div>\r\n" +
        "                    " + NotificationTextMarkup + "\r\n" +
        "                    " + FeedbackButtonMarkup + "</div>\r\n" +
        "                <div>" +
        NotificationSenderMarkup + NotificationTextMarkup + "\r\n                        " + InlineFeedbackButtonMarkup + "</div>\r\n" +
        "                    " + NotificationTextMarkup + "\r\n" +
        "                    " + FeedbackButtonMarkup + "</div>\r\n" +
        "                <div>" +
        NotificationSenderMarkup + NotificationTextMarkup + "\r\n                        " + InlineFeedbackButtonMarkup + "</div>\r\n" +
        "                    <button style=\"border: 1px solid #2ADB79; padding: 2px 16px 6px; border-radius: 20px;\" id=\"LogIn\"><span style=\"font-family: Poppins; font-size: 12px; color: #212529;\"><strong>Show all</strong></span></button></div>\r\n" +
        "                <button style=\"border: 1px solid #2ADB79; padding: 8px 16px;\" class=\"log-in b-radius-20\"><span style=\"font-size: 12px;\" class=\"dark-gunmetal poppins\">Show all</span></button></div>";

    /// <summary>
    /// Right-hand column with the course heading, four stat tiles, Close All and Open All buttons,
    /// and six chapter rows. Only the first two chapters are buttons with matching Block-1 and
    /// Block-2 containers. Their onclick attributes are plain HTML that run browser script (expand,
    /// openAll, closeAll), not Blazor event handlers, so no C# code here runs on those clicks. Each
    /// Node-n, Chevron-n and Block-n id shares its n with the expand(n) call on the same button, so
    /// renumber them together. The last four chapters are plain spans with inactive styling.
    /// </summary>
    private const string CourseContentMarkup =
        "<div class=\"background-white b-radius-10\" style=\"width: 1216px; padding: 32px; margin-left: 32px;\"><div style=\"display: flex; align-items: center; padding-bottom: 32px;\"><span class=\"poppins name-course\"><strong>Effective Communication</strong></span>\r\n" +
        "                <button class=\"background-ocean-green b-radius-20 border-0\" style=\"height: 40px;\"><span style=\"padding: 10px 32px;\" class=\"poppins\"><strong>Continue learning</strong></span></button></div>\r\n" +
        "            <div style=\"display: flex;\" class=\"margin-b-32\"><div style=\"padding-right: 80px;\"><div style=\"padding-bottom: 8px;\"><span style=\"font-size: 12px; padding: 4px 10px;\" class=\"background-bg poppins b-radius-10\"><strong>chapters</strong></span></div>\r\n" +
        "                    <div class=\"text-center\"><span style=\"font-size: 18px;\" class=\"poppins\"><strong>6</strong></span></div></div>\r\n" +
        "                <div style=\"padding-right: 80px;\"><div style=\"padding-bottom: 8px;\"><span style=\"font-size: 12px; padding: 4px 10px;\" class=\"background-bg poppins b-radius-10\"><strong>quizzes</strong></span></div>\r\n" +
        "                    <div class=\"text-center\"><span style=\"font-size: 18px;\" class=\"poppins\"><strong>3</strong></span></div></div>\r\n" +
        "                <div style=\"padding-right: 80px;\"><div style=\"padding-bottom: 8px;\"><span style=\"font-size: 12px; padding: 4px 10px;\" class=\"background-bg poppins b-radius-10\"><strong>learning duration</strong></span></div>\r\n" +
        "                    <div class=\"text-center\"><span style=\"font-size: 18px;\" class=\"poppins\"><strong>7 hours</strong></span></div></div>\r\n" +
        "                <div style=\"padding-right: 80px;\"><div class=\"text-center\" style=\"padding-bottom: 8px;\"><span style=\"font-size: 12px; padding: 4px 10px;\" class=\"background-royal-orange-6 poppins b-radius-10\"><strong>availability</strong></span></div>\r\n" +
        "                    <div class=\"text-center\"><span style=\"font-size: 18px;\" class=\"poppins\"><strong>till 22 December 2024</strong></span></div></div>\r\n" +
        "                <button id=\"text-component\" onclick=\"closeAll()\" style=\"border: none; white-space: nowrap; margin-right: 16px; background-color: white; text-decoration: underline; text-decoration-thickness: 1px;\">\r\n" +
        "                    Close All\r\n" +
        "                </button>\r\n" +
        "                <button id=\"text-component\" onclick=\"openAll()\" style=\"border: none; white-space: nowrap; background-color: white; text-decoration: underline; text-decoration-thickness: 1px;\">\r\n" +
        "                    Open All\r\n" +
        "                </button>\r\n" +
        "                <div><div style=\"margin-top: 16px;\"><button id=\"Node-1\" onclick=\"expand(1)\" style=\"border: none; background-color: white;\"><img src=\"/images/Up.svg\" id=\"Chevron-1\" style=\"margin-right: 8px;\"><span style=\"font-family: Poppins;font-size: 20px; text-decoration: underline; text-decoration-thickness: 1px;\"><strong>Business Communication</strong></span></button>\r\n" +
        "                        <div class=\"float-right\"><span class=\"margin-r-16 dark-gunmetal-4 gothic explanation-size\">1 hour 20 min</span>\r\n" +
        "\r\n" +
        "                            <span class=\"background-bg poppins b-radius-16 progress-size\" style=\"padding: 4px 16px;\"><strong><img src=\"/images/Check.png\" class=\"margin-r-8\">100 % completed</strong></span></div></div></div>\r\n" +
        "                <div id=\"Block-1\" style=\"padding-right: 270px;\"><div class=\"margin-t-16 pill-height\"><img src=\"/images/Done.jpg\" class=\"margin-r-16\"><img src=\"/images/Polygon.svg\" class=\"margin-r-8\">\r\n" +
        "                        <span class=\"background-bg poppins b-radius-20 pill-size\" style=\"padding: 8px 16px;\"><strong>Sending a message with relatability</strong></span>\r\n" +
        "                        <span class=\"dark-gunmetal-3 gothic float-right type-content-size\">50 min<img src=\"/images/Camera.png\" class=\"margin-r-8\" style=\"margin-left: 16px;\">video</span></div>\r\n" +
        "                    <div class=\"margin-t-8 pill-height\"><img src=\"/images/Empty.png\" class=\"margin-r-16\"><img src=\"/images/Polygon.svg\" class=\"margin-r-8\">\r\n" +
        "                        <span style=\"padding: 8px 16px;\" class=\"background-bg poppins b-radius-20 pill-size\"><strong>Persuasive speech</strong></span>\r\n" +
        "                        <span class=\"dark-gunmetal-3 gothic float-right type-content-size\"><img src=\"/images/Vector.png\" class=\"margin-r-8\" style=\"margin-left: 16px;\">article</span></div>\r\n" +
        "                    <div class=\"margin-t-8 pill-height\"><img src=\"/images/Empty.png\" class=\"margin-r-16\">\r\n" +
        "                        <span class=\"poppins\"><strong>Quiz</strong></span>\r\n" +
        "                        <span class=\"dark-gunmetal-3 gothic float-right type-content-size\">7 questions</span></div></div>\r\n" +
        "                    <div style=\"margin-top: 16px;\"><button id=\"Node-2\" onclick=\"expand(2)\" style=\"border: none; background-color: white;\"><img src=\"/images/Up.svg\" id=\"Chevron-2\" style=\"margin-right: 8px;\"><span style=\"font-family: Poppins;font-size: 20px; text-decoration: underline; text-decoration-thickness: 1px;\"><strong>Building future leaders</strong></span></button>\r\n" +
        "                        <div class=\"float-right\"><span class=\"margin-r-16 dark-gunmetal-4 gothic explanation-size\">1 hour 20 min</span>\r\n" +
        "                            <span class=\"background-bg poppins b-radius-16 progress-size\" style=\"padding: 4px 16px;\"><strong><img src=\"/images/Check.png\" class=\"margin-r-8\">40 % completed</strong></span></div></div>\r\n" +
        "                <div id=\"Block-2\" style=\"padding-right: 270px;\"><div class=\"margin-t-16 pill-height\"><img src=\"/images/Done.jpg\" class=\"margin-r-16\"><img src=\"/images/Polygon.svg\" class=\"margin-r-8\">\r\n" +
        "                        <span class=\"background-bg poppins b-radius-20 pill-size\" style=\"padding: 8px 16px;\"><strong>Sending a message with relatability</strong></span>\r\n" +
        "                        <span class=\"dark-gunmetal-3 gothic float-right type-content-size\">50 min<img src=\"/images/Camera.png\" class=\"margin-r-8\" style=\"margin-left: 16px;\">video</span></div></div>\r\n" +
        "                    <div style=\"margin-top: 16px;\"><span style=\"font-family: Poppins; font-size: 20px; color: #7A7C7D; text-decoration: underline; text-decoration-thickness: 1px;\"><strong><img src=\"/images/Inactive.svg\" style=\"margin-right: 8px; margin-left: 6px;\">Making safe spaces to communicate</strong></span>\r\n" +
        "                        <div style=\"float: right;\"><span style=\"font-family: Didact Gothic; font-size: 14px; color: #636668; margin-right: 16px;\">1 hour 20 min</span>\r\n" +
        "                            <span style=\"font-family: Poppins; font-size: 14px;  padding: 4px 16px; background-color:#D7D7D7; border-radius: 16px;\"><strong><img src=\"/images/NotCheck.png\" style=\"margin-right: 8px;\">0 % completed</strong></span></div></div>\r\n" +
        "                    <div style=\"margin-top: 16px;\"><span style=\"font-family: Poppins; font-size: 20px; color: #7A7C7D; text-decoration: underline; text-decoration-thickness: 1px;\"><strong><img src=\"/images/Inactive.svg\" style=\"margin-right: 8px; margin-left: 6px;\">Assembling a successful team</strong></span>\r\n" +
        "                        <div style=\"float: right;\"><span style=\"font-family: Didact Gothic; font-size: 14px; color: #636668; margin-right: 16px;\">1 hour 20 min</span>\r\n" +
        "                            <span style=\"font-family: Poppins; font-size: 14px;  padding: 4px 16px; background-color:#D7D7D7; border-radius: 16px;\"><strong><img src=\"/images/NotCheck.png\" style=\"margin-right: 8px;\">0 % completed</strong></span></div></div>\r\n" +
        "                    <div style=\"margin-top: 16px;\"><span style=\"font-family: Poppins; font-size: 20px; color: #7A7C7D; text-decoration: underline; text-decoration-thickness: 1px;\"><strong><img src=\"/images/Inactive.svg\" style=\"margin-right: 8px; margin-left: 6px;\">Sharing your vision as a leader</strong></span>\r\n" +
        "                        <div style=\"float: right;\"><span style=\"font-family: Didact Gothic; font-size: 14px; color: #636668; margin-right: 16px;\">1 hour 20 min</span>\r\n" +
        "                            <span style=\"font-family: Poppins; font-size: 14px;  padding: 4px 16px; background-color:#D7D7D7; border-radius: 16px;\"><strong><img src=\"/images/NotCheck.png\" style=\"margin-right: 8px;\">0 % completed</strong></span></div></div>\r\n" +
        "                    <div style=\"margin-top: 16px;\"><span style=\"font-family: Poppins; font-size: 20px; color: #7A7C7D; text-decoration: underline; text-decoration-thickness: 1px;\"><strong><img src=\"/images/Inactive.svg\" style=\"margin-right: 8px; margin-left: 6px;\">Course Conclusion</strong></span>\r\n" +
        "                        <div style=\"float: right;\"><span style=\"font-family: Didact Gothic; font-size: 14px; color: #636668; margin-right: 16px;\">1 hour 20 min</span>\r\n" +
        "                            <span style=\"font-family: Poppins; font-size: 14px;  padding: 4px 16px; background-color:#D7D7D7; border-radius: 16px;\"><strong><img src=\"/images/NotCheck.png\" style=\"margin-right: 8px;\">0 % completed</strong></span></div></div></div></div>";

    /// <summary>
    /// Page title text, null until OnInitializedAsync assigns it.
    /// </summary>
    private string title;
    
    /// <summary>
    /// Contains no await, so the returned task is already complete and the first BuildRenderTree
    /// sees the title set. An await placed before the assignment would let the renderer draw once
    /// with a null title while the task is pending.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        title = "Course Info";

    }

    /// <summary>
    /// Builds the page in source order as a flat frame sequence, so every Open must be matched by a
    /// Close at the same depth. Sequence numbers rise in source order from 0 to 43 across this
    /// method and BuildProgressGauge. The renderer matches frames between renders by these numbers,
    /// so each stays a literal fixed to its call site and is not computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title from a child fragment that reads the title
        // field each time it renders.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, title)));
        builder.CloseComponent();
        // Whitespace-only markup frames such as this one keep the line breaks and indentation
        // between elements; they become text nodes and only affect inline spacing.
        builder.AddMarkupContent(3, "\r\n");

        // Outer page wrapper. It and the display-flex div opened next stay open until the two
        // closes at the end of the method, so everything in between is inside the flex row.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "bg-gray");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "display-flex");

        // Left column of the flex row, holding the gauge block, the score summary and the
        // messages; it closes right after MessagesMarkup.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "side-bar w-560px b-radius-10");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "b-radius-10 side-bar-block");
        // Pads the 216px gauge by 140px on each side, 496px in all.
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "style", "padding-left: 140px; padding-right:140px; ");
        BuildProgressGauge(builder);
        // Closes the padding div, so the score card that follows sits in the side-bar-block div
        // below the gauge.
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n                ");
        builder.AddMarkupContent(38, ScoreCardMarkup);
        // Closes the side-bar-block, so ScoreSummaryMarkup and MessagesMarkup become direct
        // children of the side-bar column.
        builder.CloseElement();
        builder.AddMarkupContent(39, "\r\n            ");
        builder.AddMarkupContent(40, ScoreSummaryMarkup);
        builder.AddMarkupContent(41, MessagesMarkup);
        // Closes the side-bar column, so CourseContentMarkup becomes the second item of the
        // display-flex row.
        builder.CloseElement();

        builder.AddMarkupContent(42, "\r\n        ");
        builder.AddMarkupContent(43, CourseContentMarkup);

        // Closes the display-flex row, then the bg-gray wrapper on the next line, matching the two
        // opens at the top.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Adds the Telerik circular gauge as nested components. Each child set is a ChildContent
    /// fragment that runs when the parent component renders its content, not during this call. It
    /// reads no instance state, hence static. The frames added directly to builder here (14 to 17)
    /// continue from the caller's 13, so they don't repeat its numbers.
    /// </summary>
    private static void BuildProgressGauge(RenderTreeBuilder builder)
    {
        // Height and Width are passed as strings, giving a 216px square gauge.
        builder.OpenComponent<TelerikCircularGauge>(14);
        builder.AddComponentParameter(15, "Height", "216px");
        builder.AddComponentParameter(16, "Width", "216px");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(gaugeBuilder =>
        {
            // Center label template: Pointers[0] is read without a check, so the gauge needs at
            // least one pointer. With the single pointer below at 15, the label renders 15
            // followed by a percent sign.
            gaugeBuilder.OpenComponent<CircularGaugeCenterLabel>(18);
            gaugeBuilder.AddAttribute(19, "Template", (RenderFragment<GaugeCenterLabelTemplateContext>)(context => labelBuilder =>
            {
                labelBuilder.OpenElement(20, "b");
                labelBuilder.AddAttribute(21, "class", "ocean-green poppins");
                labelBuilder.AddAttribute(22, "style", "font-size: 40px; padding-left: 10px;");
                labelBuilder.AddContent(23, context.Pointers[0].Value);
                labelBuilder.AddContent(24, "%");
                labelBuilder.CloseElement();
            }));
            gaugeBuilder.CloseComponent();
            gaugeBuilder.AddMarkupContent(25, "\r\n                        ");

            // Scale from 0 to 100, so a pointer value reads as a percentage of the arc: 15 fills
            // 15/100 of it.
            gaugeBuilder.OpenComponent<CircularGaugeScales>(26);
            gaugeBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(scalesBuilder =>
            {
                scalesBuilder.OpenComponent<CircularGaugeScale>(28);
                // The casts to double? matter: parameters are assigned to properties by type, and
                // a boxed int would not be accepted for a double? parameter.
                scalesBuilder.AddComponentParameter(29, "Min", (double?)0);
                scalesBuilder.AddComponentParameter(30, "Max", (double?)100);
                scalesBuilder.CloseComponent();
            }));
            gaugeBuilder.CloseComponent();
            gaugeBuilder.AddMarkupContent(31, "\r\n                        ");

            gaugeBuilder.OpenComponent<CircularGaugePointers>(32);
            gaugeBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(pointersBuilder =>
            {
                pointersBuilder.OpenComponent<CircularGaugePointer>(34);
                // Fixed progress value and the same hex colour as the inline feedback button. It
                // feeds only the gauge and its label; the score and the chapter percentages are
                // separate literals.
                pointersBuilder.AddComponentParameter(35, "Value", (double?)15);
                pointersBuilder.AddComponentParameter(36, "Color", "#2ADB79");
                pointersBuilder.CloseComponent();
            }));
            gaugeBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
