/*
 * Describes a feedback view model for one answered question. It holds the user, course and group
 * names, the answer strings DTO, a loading flag and a Telerik notification reference. It is loaded
 * once by InitializedViewModel and saved through UpdateFeedbackAndGrade.
 */
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Implementations;
using System.Threading.Tasks;
using Telerik.Blazor.Components;


namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IFeedbackViewModel
    {
        TelerikNotification NotificationToast { get; set; }
        QuestionAnswerStringsDto QuestionAnswerStringsDto { get; set; }
        string UserName { get; set; }
        string CourseName { get; set; }
        string GroupName { get; set; }
        bool IsLoading { get; set; }
        Task UpdateFeedbackAndGrade();
        /// <summary>
        /// All three ids are strings. isReview is a plain flag passed alongside them.
        /// </summary>
        Task InitializedViewModel(string groupId, string courseId, string questionAnswersId, bool isReview);
    }
}
