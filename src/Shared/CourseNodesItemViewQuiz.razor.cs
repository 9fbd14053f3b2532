/*
 * Renders a quiz for one content item through the Grid.Quiz component and, after the user answers,
 * a correct or incorrect alert with the quiz's discussion text. A null ContentQuiz is treated as
 * corrupt: a single heading replaces the whole output and the view model is not called. Otherwise,
 * the injected IQuizAnswerViewModel is initialised and refreshed with the quiz and ids. It holds
 * the option list that the grid edits, plus the answered and correctness flags. Answer lets the
 * view model record the answer, then tells the parent which user, course and content were
 * answered.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Serilog;
using BelraNo.Client.Shared.Grid;
using BelraNo.Client.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraNo.Client.Shared
{
    public class CourseNodesItemViewQuiz : ComponentBase
    {
        [Inject] private IQuizAnswerViewModel QuizAVM { get; set; } = default!;
        [Inject] private IQuizAnswerApi IQuizAnswerApi { get; set; }
        [Inject] private IUserCourseApi IUserCourseApi { get; set; }
        [Inject] private IJSRuntime jsRuntime { get; set; }
        [Inject] IStringLocalizer<CourseNodesItemViewQuiz> Localizer { get; set; } = default!;

        [Parameter]
        public QuizDto ContentQuiz { get; set; } = default!;

        [Parameter]
        public int userId { get; set; }

        [Parameter]
        public int courseId { get; set; }

        [Parameter]
        public int contentId { get; set; }

        [Parameter]
        public EventCallback<QuizAnswerDto> AnswerQuiz { get; set; }

        /// <summary>
        /// Recomputed in both lifecycle methods, so a later parameter set with a null quiz switches
        /// the output to the corrupt message.
        /// </summary>
        bool isQuizCorrupt;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (isQuizCorrupt)
            {
                // Sequence number 30 lies outside the 0–29 range used by the normal branch, so the
                // two outputs never share a sequence number.
                builder.AddMarkupContent(30, "<h2>Quiz is corrupt.</h2>");
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "the-question");
            builder.OpenElement(4, "h1");
            builder.AddContent(5, ContentQuiz.Question);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "the-options mb-4");
            builder.OpenComponent<Grid.Quiz>(9);
            // Checkbox mode when the view model reports multiple choice, radio mode otherwise.
            builder.AddComponentParameter(10, "Type", QuizAVM.HasQuizMultipleChoice ? QuizType.Checkbox : QuizType.Radio);
            builder.AddComponentParameter(11, "IsCompleted", QuizAVM.HasUserAnsweredQuiz);
            builder.AddComponentParameter(12, "Data", QuizAVM.QuizOptions);
            // The grid's edited option list is written straight back to the view model, and the
            // Answer button's disabled state reads from that list.
            builder.AddComponentParameter(13, "DataChanged", EventCallback.Factory.Create<List<QuizOptionDto>>(this,
                (List<QuizOptionDto> value) => QuizAVM.QuizOptions = value));
            builder.CloseComponent();
            builder.CloseElement();

            if (!QuizAVM.HasUserAnsweredQuiz)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "d-flex justify-content-center mt-3");
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "btn btn-lg btn-secondary text-white");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Answer));
                // The button stays disabled until at least one option has UserSelect set.
                builder.AddAttribute(19, "disabled", !QuizAVM.QuizOptions.Any(x => x.UserSelect));
                builder.AddContent(20, Localizer["Answer"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(21, "div");
                // A correct answer gets the secondary style and the Great Job text; a wrong one
                // gets the danger style and the Incorrect text.
                builder.AddAttribute(22, "class", "alert " + (QuizAVM.UserAnsweredCorrectly ? "alert-secondary" : "alert-danger"));
                builder.AddAttribute(23, "role", "alert");
                builder.OpenElement(24, "h4");
                builder.AddAttribute(25, "class", "alert-heading");
                builder.AddContent(26, QuizAVM.UserAnsweredCorrectly ? Localizer["Great Job"].Value : Localizer["Incorrect"].Value);
                builder.CloseElement();
                builder.OpenElement(28, "p");
                // The discussion text comes from the view model's copy of the quiz, not from the
                // ContentQuiz parameter.
                builder.AddContent(29, QuizAVM.ContentQuiz.QuestionDiscussion);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Initialisation runs before the first render, so the flag must also be set here;
            // otherwise a null quiz would reach the view model.
            isQuizCorrupt = ContentQuiz == null;
            if (!isQuizCorrupt)
                await QuizAVM.InitializedViewModel(ContentQuiz, userId, courseId, contentId);

            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            isQuizCorrupt = ContentQuiz == null;
            if (!isQuizCorrupt)
                await QuizAVM.SetParameters(ContentQuiz, userId, courseId, contentId);

            await base.OnParametersSetAsync();
        }

        public async Task Answer()
        {
            // The view model records the answer before the parent is notified, so the parent hears
            // about it only after this call completes.
            await QuizAVM.AnswerQuiz();

            //Create the model to be send to the course component.
            QuizAnswerDto quizAnswer = new QuizAnswerDto();
            // Only the three ids are sent; this DTO carries no selected options and no correctness
            // result.
            quizAnswer.ContentId = contentId;
            quizAnswer.UserId = userId;
            quizAnswer.CourseId = courseId;

            //Send the model to the course component
            await AnswerQuiz.InvokeAsync(quizAnswer);
        }
    }
}
