/*
 * Describes the view model for one text question inside course content. It holds the question,
 * flags for text above, an explanation and whether it has been answered, and prior answers keyed
 * by content id. SetParameters and InitializedViewModel take the same question, user, course and
 * content ids and the answered list.
 */
using Marvin.Models.Dtos;
using Serilog;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    internal interface IQuestionAnswerViewModel
    {
        bool HasTextAbove { get; set; }
        bool HasExplanation { get; set; }
        TextQuestionDto Question { get; set; }
        bool Answered { get; set;}
        /// <summary>
        /// Keyed by content id, built from the answeredQuestions passed in.
        /// </summary>
        Dictionary<int, QuestionAnswerDto> QuestionsAnswers { get; set; }
        /// <summary>
        /// Receives the mouse event of the triggering click and returns a Task, so the caller can
        /// await the answer being recorded.
        /// </summary>
        Task Answer(MouseEventArgs mouseArgs);

        Task SetParameters(TextQuestionDto question, int userId, int courseId, int contentId, List<QuestionAnswerDto> answeredQuestions);
        Task InitializedViewModel(TextQuestionDto question, int userId, int courseId, int contentId, List<QuestionAnswerDto> answeredQuestions);
    }
}
