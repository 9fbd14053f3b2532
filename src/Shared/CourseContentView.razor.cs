/*
 * Renders the view for one course content item. It shows a read-aloud toolbar that hands the
 * current content and a chosen playback speed to JavaScript, then a chatbot bound to the current
 * user, group, course, node and content. Below that comes a body chosen by content type: quiz,
 * open question, one text column or two. Quiz and question answers travel up through the
 * AnswerQuiz and AnswerQuestion callbacks supplied by the parent. During initialization JavaScript
 * receives a .NET reference so it can later call SaveWidgetResults, which packs a badge and/or
 * points into one model for the course nodes view model.
 */
using APIServices.Interfaces;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BelraNo.Client.ViewModels.Interfaces;
using System.Net.Http.Json;
using System.Net.Http;
using System.Text.Json;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Shared;

public class CourseContentView : ComponentBase, IDisposable
{
    /// <summary>
    /// Null is allowed. The body then shows a localized placeholder and the chatbot receives
    /// content id 0.
    /// </summary>
    [Parameter] public ContentDto currentContent { get; set; }
    [Parameter] public int userId { get; set; }
    [Parameter] public int courseId { get; set; }
    [Parameter] public int groupId { get; set; }
    [Parameter] public int nodeId { get; set; }
    [Parameter] public EventCallback<QuestionAnswerDto> AnswerQuestion { get; set; }
    [Parameter] public EventCallback<QuizAnswerDto> AnswerQuiz { get; set; }
    [Inject] private ICourseNodesViewModel CourseNodesVM { get; set; }
    [Inject] private IStringLocalizer<CourseContentView> Localizer { get; set; }
    [Inject] private IJSRuntime jsRuntime { get; set; }

    /// <summary>
    /// Only read when the play button is clicked, so a speed picked from the dropdown applies to
    /// the next playback, not to one already running.
    /// </summary>
    private double Speed { get; set; } = 1.0; // Default speed value

    /// <summary>
    /// Set when OnInitializedAsync builds its JavaScript call. It stays null if the component is
    /// disposed before that runs, which the null-conditional call in Dispose tolerates.
    /// </summary>
    private DotNetObjectReference<CourseContentView> objRef;

    /// <summary>
    /// The render tree is built by hand. Sequence numbers are fixed per source position and
    /// increase through the method so Blazor's diffing can match frames between renders. When
    /// adding frames, give them new numbers instead of shifting existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "content-circle my-4");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        // Created with this component as receiver, so speakNow runs through the component's event
        // handling and a re-render follows it.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, speakNow));
        builder.AddMarkupContent(5, "<img src=\"/images/play-circle.svg\">");
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n    ");
        // This stop button is raw markup with a DOM onclick attribute, so clicking it calls a
        // global JavaScript function named stop directly, without passing through Blazor.
        builder.AddMarkupContent(7, "<button type=\"button\" onclick=\"stop()\"><img src=\"/images/stop.svg\"></button>\r\n    ");

        // Speed picker: each of the seven items overwrites Speed with its own value, from 0.25 up
        // to 2.0. The label text and the assigned number are written separately, so change both
        // together.
        builder.OpenComponent<TelerikDropDownButton>(8);
        builder.AddAttribute(9, "DropDownButtonContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<TelerikAvatar>(10);
            contentBuilder.AddComponentParameter(11, "Type", AvatarType.Image);
            contentBuilder.AddComponentParameter(12, "Size", "sm");
            contentBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(avatarBuilder =>
            {
                avatarBuilder.AddMarkupContent(14, "<img src=\"/images/speedometer.svg\">");
            }));
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(15, "DropDownButtonItems", (RenderFragment)(itemsBuilder =>
        {
            itemsBuilder.OpenComponent<DropDownButtonItem>(16);
            itemsBuilder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Speed = 0.25; }));
            itemsBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(19, "0.25")));
            itemsBuilder.CloseComponent();
            itemsBuilder.AddMarkupContent(20, "\r\n            ");

            itemsBuilder.OpenComponent<DropDownButtonItem>(21);
            itemsBuilder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Speed = 0.5; }));
            itemsBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(24, "0.5")));
            itemsBuilder.CloseComponent();
            itemsBuilder.AddMarkupContent(25, "\r\n            ");

            itemsBuilder.OpenComponent<DropDownButtonItem>(26);
            itemsBuilder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Speed = 1.0; }));
            itemsBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(29, "1")));
            itemsBuilder.CloseComponent();
            itemsBuilder.AddMarkupContent(30, "\r\n            ");

            itemsBuilder.OpenComponent<DropDownButtonItem>(31);
            itemsBuilder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Speed = 1.25; }));
            itemsBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(34, "1.25")));
            itemsBuilder.CloseComponent();
            itemsBuilder.AddMarkupContent(35, "\r\n            ");

            itemsBuilder.OpenComponent<DropDownButtonItem>(36);
            itemsBuilder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Speed = 1.5; }));
            itemsBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(39, "1.5")));
            itemsBuilder.CloseComponent();
            itemsBuilder.AddMarkupContent(40, "\r\n            ");

            itemsBuilder.OpenComponent<DropDownButtonItem>(41);
            itemsBuilder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Speed = 1.75; }));
            itemsBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(44, "1.75")));
            itemsBuilder.CloseComponent();
            itemsBuilder.AddMarkupContent(45, "\r\n            ");

            itemsBuilder.OpenComponent<DropDownButtonItem>(46);
            itemsBuilder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Speed = 2.0; }));
            itemsBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(49, "2")));
            itemsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        // The voices select is emitted with no options from this component.
        builder.AddMarkupContent(50, "\r\n    <select name=\"voices\" id=\"voices\"></select>\r\n    ");

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "content-content-text contentContentText");

        // The chatbot is rendered for every content state, including null content. Its variant is
        // the view model's CurrentVariant cast to int.
        builder.OpenComponent<ChatBot>(53);
        builder.AddComponentParameter(54, "UserId", userId);
        builder.AddComponentParameter(55, "GroupId", groupId);
        builder.AddComponentParameter(56, "CourseId", courseId);
        builder.AddComponentParameter(57, "NodeId", nodeId);
        builder.AddComponentParameter(58, "ContentId", currentContent?.ContentId ?? 0);
        builder.AddComponentParameter(59, "CurrentVariant", (int)CourseNodesVM.CurrentVariant);
        builder.CloseComponent();

        // Body branches are tested in priority order: null content, then quiz, then open question,
        // then text. A quiz or question item never reaches the SecondColumn check even if that
        // field is set.
        if (currentContent == null)
        {
            builder.OpenElement(60, "p");
            builder.AddContent(61, Localizer["Nothing to show"].Value);
            builder.CloseElement();
        }
        else if (currentContent.ContentType == ContentType.Quiz)
        {
            builder.OpenComponent<CourseNodesItemViewQuiz>(62);
            builder.AddComponentParameter(63, "ContentQuiz", currentContent.Quiz);
            builder.AddComponentParameter(64, "userId", userId);
            builder.AddComponentParameter(65, "courseId", courseId);
            builder.AddComponentParameter(66, "contentId", currentContent.ContentId);
            // Re-wraps the parent's AnswerQuiz callback with this component as receiver before
            // handing it to the quiz view.
            builder.AddComponentParameter(67, "AnswerQuiz", EventCallback.Factory.Create<QuizAnswerDto>(this, AnswerQuiz));
            builder.CloseComponent();
        }
        else if (currentContent.ContentType == ContentType.OpenQuestion)
        {
            builder.OpenComponent<CourseNodesItemViewQuestion>(68);
            builder.AddComponentParameter(69, "Question", currentContent.TextQuestion);
            builder.AddComponentParameter(70, "userId", userId);
            builder.AddComponentParameter(71, "courseId", courseId);
            builder.AddComponentParameter(72, "contentId", currentContent.ContentId);
            // Besides the answer callback, the question view receives the view model's
            // AnsweredQuestions collection.
            builder.AddComponentParameter(73, "AnsweredQuestions", CourseNodesVM.AnsweredQuestions);
            builder.AddComponentParameter(74, "AnswerQuestion", EventCallback.Factory.Create<QuestionAnswerDto>(this, AnswerQuestion));
            builder.CloseComponent();
        }
        else if (string.IsNullOrEmpty(currentContent.SecondColumn))
        {
            builder.OpenComponent<CourseNodesItemViewText>(75);
            builder.AddComponentParameter(76, "content", currentContent.ContentString);
            builder.CloseComponent();

            // The quiz widget is added only for single-column text content on node id 23511. Its
            // URL comes from the view model's QuizGameUri.
            if (nodeId == 23511)
            {
                builder.OpenComponent<QuizWidget>(77);
                builder.AddComponentParameter(78, "UserId", userId);
                builder.AddComponentParameter(79, "NodeId", nodeId);
                builder.AddComponentParameter(80, "ExternalUrl", CourseNodesVM.QuizGameUri);
                builder.AddComponentParameter(81, "UserName", "userId");
                builder.CloseComponent();
            }
        }
        else
        {
            // Bootstrap row with one column on small screens and two from the lg breakpoint,
            // placing ContentString first and SecondColumn second.
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "row row-cols-1 row-cols-lg-2 g-4");
            builder.OpenComponent<CourseNodesItemViewText>(84);
            builder.AddComponentParameter(85, "content", currentContent.ContentString);
            builder.CloseComponent();
            builder.AddMarkupContent(86, "\r\n                ");
            builder.OpenComponent<CourseNodesItemViewText>(87);
            builder.AddComponentParameter(88, "content", currentContent.SecondColumn);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Closes the inner text div and then the outer content-circle div opened at the top of the
        // method.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The JS side receives a reference to this instance so it can call SaveWidgetResults back;
    /// the reference is released when the component is removed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // objRef is assigned inside the argument, so the reference given to initializeQuizWidget
        // is the same one Dispose later releases.
        await jsRuntime.InvokeVoidAsync(
            "initializeQuizWidget",
            objRef = DotNetObjectReference.Create(this)
        );
    }

    public void Dispose() => objRef?.Dispose();

    /// <summary>
    /// Runs only once the first render has put the elements in the DOM. It passes the localized
    /// value of the key "en" to the JavaScript init function.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            jsRuntime.InvokeAsync<object>("init", Localizer["en"].ToString());
        }
    }
    /// <summary>
    /// Sends the whole currentContent object, the localized "en" value and the current Speed to the
    /// JavaScript speakNow function. With no dropdown choice made, Speed is 1.0.
    /// </summary>
    private void speakNow()
    {
        jsRuntime.InvokeAsync<object>("speakNow", currentContent, Localizer["en"].ToString(), Speed);
    }

    /// <summary>
    /// Called from JavaScript through objRef. A null or empty badgeName leaves BadgeResults null,
    /// and a null points leaves PointResults null, yet the view model is called either way. For
    /// example, ("x", null) sends only a badge for userId, and (null, 0) sends only zero points.
    /// </summary>
    [JSInvokable]
    public async Task SaveWidgetResults(string? badgeName, int? points)
    {
        UserBadgeInputModel? badgeResults = null;
        if (!string.IsNullOrEmpty(badgeName))
        {
            badgeResults = new UserBadgeInputModel
            {
                UserId = userId,
                BadgeName = badgeName
            };
        }

        UserDetailsInputModel? pointResults = null;
        if (points.HasValue)
        {
            pointResults = new UserDetailsInputModel
            {
                UserId = userId,
                Points = points
            };
        }

        await CourseNodesVM.SaveWidgetResults(new SaveWidgetResultsModel { BadgeResults = badgeResults, PointResults = pointResults });
    }
}
