/*
 * Describes a survey view model. It holds a SurveyModel, the questions and the collected answers,
 * and submits through SubmitSurvey, whose flag marks a skip.
 */
using APIServices.Models;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface ISurveyViewModel
    { 
        public SurveyModel SurveyModel { get; set; }

        public List<SurveyQuestionDto> SurveyQuestions { get; set; }

        public List<SurveyAnswerInputModel> SurveyAnswers { get; set; }

        Task SubmitSurvey(bool skip);
        /// <summary>
        /// Besides the survey, group and course ids, a separate when string is passed, and all four
        /// arrive as strings.
        /// </summary>
        Task InitializeViewModel(string surveyId, string groupId, string courseId, string when, Task<AuthenticationState> authenticationState);

    }
}
