/*
 * Shows a free-text question for one content item and, once it is answered, the accepted answer
 * with an optional explanation. All answer state lives in the injected IQuestionAnswerViewModel.
 * OnInitializedAsync and OnParametersSetAsync both pass it the question, the ids and the list of
 * already answered questions. Rendering reads the view model's flags and its QuestionsAnswers
 * entry for contentId. Answer asks the view model to save, then reports that entry to the parent
 * through AnswerQuestion.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Serilog;
using BelraNo.Client.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.Shared
{
    public class CourseNodesItemViewQuestion : ComponentBase
    {
        [Inject] private IQuestionAnswerViewModel QuestionAnswerVM { get; set; } = default!;
        [Inject] private IQuestionAnswerApi IQuestionAnswerApi { get; set; } = default!;
        [Inject] private IUserCourseApi IUserCourseApi { get; set; } = default!;
        [Inject] IStringLocalizer<CourseNodesItemViewQuestion> Localizer { get; set; } = default!;

        [Parameter]
        public TextQuestionDto Question { get; set; } = default!;

        [Parameter]
        public int userId { get; set; }
        [Parameter]
        public int courseId { get; set; }
        [Parameter]
        public int contentId { get; set; }
        /// <summary>
        /// Passed through to the view model unchanged, together with the question and ids.
        /// </summary>
        [Parameter]
        public List<QuestionAnswerDto> AnsweredQuestions { get; set; }
        [Parameter]
        public EventCallback<QuestionAnswerDto> AnswerQuestion { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column");

            // The text above the heading comes from the view model's copy of the question, while
            // the heading itself comes from the Question parameter.
            if (QuestionAnswerVM.HasTextAbove)
            {
                builder.OpenElement(2, "p");
                builder.AddContent(3, QuestionAnswerVM.Question.Text);
                builder.CloseElement();
            }

            builder.OpenElement(4, "h5");
            builder.AddContent(5, Question.Question);
            builder.CloseElement();

            // Until the view model marks the question as answered, an editable textarea and an
            // Answer button are shown. Afterwards, the stored answer is shown read-only.
            if (!QuestionAnswerVM.Answered)
            {
                builder.OpenElement(6, "textarea");
                builder.AddAttribute(7, "placeholder", Localizer["Write your answer"].Value + ":");
                builder.AddAttribute(8, "class", "openarea");
                // Hand-written two-way binding: the value is read from the QuestionsAnswers entry
                // for contentId, and every input event writes back to it. The render therefore
                // relies on the view model already holding an entry for contentId.
                builder.AddAttribute(9, "value", BindConverter.FormatValue(QuestionAnswerVM.QuestionsAnswers[contentId].Answer));
                builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this,
                    (string value) => QuestionAnswerVM.QuestionsAnswers[contentId].Answer = value,
                    QuestionAnswerVM.QuestionsAnswers[contentId].Answer));
                // Tells the renderer that the oninput binder updates the value attribute, so typed
                // text is kept in step with the entry across re-renders.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "d-flex justify-content-center mt-3");
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "btn btn-lg btn-secondary text-white mt-2");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Answer));
                builder.AddContent(17, Localizer["Answer"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "h5");
                builder.AddContent(19, Localizer["Accepted answer"].Value);
                builder.AddContent(20, ":");
                builder.CloseElement();

                builder.OpenElement(22, "p");
                builder.AddContent(23, QuestionAnswerVM.QuestionsAnswers[contentId].Answer);
                builder.CloseElement();
                builder.AddMarkupContent(24, "<br>");

                // The explanation heading and text appear only when the view model reports an
                // explanation.
                if (QuestionAnswerVM.HasExplanation)
                {
                    builder.OpenElement(25, "h5");
                    builder.AddContent(26, Localizer["Explanation"].Value);
                    builder.AddContent(27, ":");
                    builder.CloseElement();

                    builder.OpenElement(29, "p");
                    builder.AddContent(30, QuestionAnswerVM.Question.Explanation);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter change so the view model follows a new question or new ids.
            // OnInitializedAsync runs before this, with the same arguments, on the first render.
            await QuestionAnswerVM.SetParameters(Question, userId, courseId, contentId,
                AnsweredQuestions);
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await QuestionAnswerVM.InitializedViewModel(Question, userId, courseId, contentId,
                AnsweredQuestions);
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Saving happens before the callback, so the parent receives the entry after the view
        /// model has processed the answer. The MouseEventArgs are passed to the view model
        /// unchanged.
        /// </summary>
        public async Task Answer(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            //Save to DB
            await QuestionAnswerVM.Answer(args);
            //Invoke
            await AnswerQuestion.InvokeAsync(QuestionAnswerVM.QuestionsAnswers[contentId]);
        }
    }
}
