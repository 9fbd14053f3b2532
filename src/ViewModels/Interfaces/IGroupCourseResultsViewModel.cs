/*
 * Describes a view model for one group's results in one course. It holds question answer strings
 * and quiz results, the group and course names, a loading flag and a notification reference.
 * Single answer rows are saved through UpdateHandler.
 */
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Implementations;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IGroupCourseResultsViewModel
    {

        List<QuestionAnswerStringsDto> QuestionAnswerStringsDtos { get; set; }

        List<QuizResultsDto> QuizResultsDtos { get; set; }
        bool IsLoading { get; set; }
        string GroupName { get; set; }
        string CourseName { get; set; }
        TelerikNotification NotificationToast { get; set; }
        Task UpdateHandler(QuestionAnswerStringsDto item);
        /// <summary>
        /// Unlike most view models here, the group and course ids are taken as int, not string.
        /// </summary>
        Task InitializeViewModel(int groupId, int courseId);
    }
}
