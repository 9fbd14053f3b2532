/*
 * Describes the view model for answering one quiz inside course content. It holds the quiz and its
 * options, the current quiz id, and flags for multiple choice, whether it was answered and whether
 * the answer was correct. AnswerQuiz takes no arguments.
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
    internal interface IQuizAnswerViewModel
    {
        int CurrentQuizId { get; set; }
        bool HasUserAnsweredQuiz { get; set; }
        bool UserAnsweredCorrectly { get; set; }
        bool HasQuizMultipleChoice { get; set; }
        /// <summary>
        /// Nullable, although both setup methods take a non-nullable QuizDto.
        /// </summary>
        QuizDto? ContentQuiz { get; set; }
        List<QuizOptionDto> QuizOptions { get; set; }
        Task InitializedViewModel(QuizDto contentQuiz, int userId, int courseId, int contentId);
        /// <summary>
        /// Same parameters as InitializedViewModel: the quiz plus user, course and content ids as
        /// ints.
        /// </summary>
        Task SetParameters(QuizDto contentQuiz, int userId, int courseId, int contentId);
        Task AnswerQuiz();
    }
}
