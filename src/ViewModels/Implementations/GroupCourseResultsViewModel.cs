/*
 * InitializeViewModel loads the group name, course name, quiz results and open answers one after
 * another, with IsLoading true throughout. The page then edits rows of QuestionAnswerStringsDtos
 * and passes each row to UpdateHandler. UpdateHandler checks the grade, sends it with the feedback
 * as a FeedbackInputModel, and reports the outcome in a toast. Nothing is reloaded after a save,
 * so the grid keeps the locally edited row.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Implementations
{
    /// <summary>
    /// Loads a group's quiz results and open answers for one course, and saves a grade and
    /// feedback edited in the answers grid.
    /// </summary>
    public class GroupCourseResultsViewModel : IGroupCourseResultsViewModel
    {
        private readonly IGroupCourseResultsApi _groupCourseResultsApi;
        private readonly ICourseApi _courseApi;
        private readonly IGroupApi _groupApi;

        public GroupCourseResultsViewModel(IGroupCourseResultsApi groupCourseResultsApi, ICourseApi courseApi, IGroupApi groupApi)
        {
            _groupCourseResultsApi = groupCourseResultsApi;
            _courseApi = courseApi;
            _groupApi = groupApi;
        }

        /// <summary>
        /// Start as empty lists, so the grids bind to something before InitializeViewModel has run.
        /// </summary>
        public List<QuestionAnswerStringsDto> QuestionAnswerStringsDtos { get; set; } = new();
        public List<QuizResultsDto> QuizResultsDtos { get; set; } = new();
        public bool IsLoading { get; set; }
        public string GroupName { get; set; }
        public string CourseName { get; set; }
        /// <summary>
        /// Must be set by the page before any toast is shown, because ShowNotificationToast calls
        /// Show on it directly.
        /// </summary>
        public TelerikNotification NotificationToast { get; set; }

        public async Task InitializeViewModel(int groupId, int courseId)
        {
            IsLoading = true;
            GroupName = await _groupApi.GetGroupName(groupId);
            // If GetCourse yields null, CourseName becomes null instead of throwing.
            CourseName = (await _courseApi.GetCourse(courseId))?.CourseName;
            QuizResultsDtos = await _groupCourseResultsApi.GetQuizResults(groupId, courseId);
            QuestionAnswerStringsDtos = await _groupCourseResultsApi.GetQuestionAnswerStrings(groupId, courseId);
            IsLoading = false;
        }

        public async Task UpdateHandler(QuestionAnswerStringsDto item)
        {
            // Same range as the grid keeps locally: a grade outside 0 to 100 is not sent.
            if (item.Grade < 0 || item.Grade > 100)
            {
                ShowNotificationToast("Grade must be between 0 and 100.", "error");
                return;
            }

            // A null Grade gets past the range check, since both lifted comparisons with null are
            // false. It is then sent as null along with the feedback.
            bool success = await _groupCourseResultsApi.UpdateFeedbackAndGrade(new FeedbackInputModel
            {
                QuestionAnswersId = item.QuestionAnswersId,
                Grade = item.Grade,
                Feedback = item.Feedback
            });
            // Any false result, whatever its cause, is reported with the same invalid-model text.
            if (success)
                ShowNotificationToast("Grade and feedback successfully updated.", "success");
            else
                ShowNotificationToast("Model is invalid.", "error");
        }

        private void ShowNotificationToast(string text, string themeColor)
        {
            NotificationToast.Show(new NotificationModel
            {
                Text = text,
                ThemeColor = themeColor
            });
        }
    }
}
