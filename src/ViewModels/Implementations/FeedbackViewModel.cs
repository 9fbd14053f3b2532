/*
 * Saves a grader's feedback and grade for one question answer, then moves the grader on to the
 * next answer without feedback or back to the grader list. InitializedViewModel must run first. It
 * loads the answers for the group and course, picks the one matching the given id, and fills in
 * the user, course and group names. UpdateFeedbackAndGrade copies the edited values into an input
 * model, sends it, reports the result in the toast and then navigates. Its properties are plain
 * and raise no change notifications.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;


namespace BelraNo.Client.ViewModels.Implementations
{
    public class FeedbackViewModel : IFeedbackViewModel
    {
        private readonly IGroupCourseResultsApi _groupCourseResultsApi;
        private readonly ICourseApi _courseApi;
        private readonly IGroupApi _groupApi;
        private readonly NavigationManager _navigationManager;

        public FeedbackViewModel(IGroupCourseResultsApi groupCourseResultsApi, ICourseApi courseApi, IGroupApi groupApi, NavigationManager navigationManager)
        {
            _groupCourseResultsApi = groupCourseResultsApi;
            _courseApi = courseApi;
            _groupApi = groupApi;
            _navigationManager = navigationManager;
        }

        public TelerikNotification NotificationToast { get; set; }
        public QuestionAnswerStringsDto QuestionAnswerStringsDto { get; set; }
        public string UserName { get; set; }
        public string CourseName { get; set; }
        public string GroupName { get; set; }

        public bool IsLoading { get; set; }
        /// <summary>
        /// Set by InitializedViewModel. In review mode, saving always returns to "/grader/true".
        /// </summary>
        bool isReview { get; set; }

        public async Task UpdateFeedbackAndGrade()
        {
            FeedbackInputModel feedbackInputModel = new FeedbackInputModel();
            feedbackInputModel.Feedback = QuestionAnswerStringsDto.Feedback;
            feedbackInputModel.Grade = QuestionAnswerStringsDto.Grade;
            feedbackInputModel.QuestionAnswersId = QuestionAnswerStringsDto.QuestionAnswersId;

            // The grader list is read before the update is sent, so it reflects the state before
            // this save.
            List<GraderDto> GraderDtos = await _groupCourseResultsApi.GetGraderDtos();

            bool success = await _groupCourseResultsApi.UpdateFeedbackAndGrade(feedbackInputModel);
            // The toast reports success or failure, but navigation below happens in both cases.
            if (success)
            {
                ShowNotificationToast("Grade and feedback successfully updated.", "success");

            }
            else
            {
                ShowNotificationToast("Model is invalid.", "error");
            }

            if (isReview) {
                _navigationManager.NavigateTo($"/grader/true");
            }
            else
            {
                // Answers without feedback keep their order. If ids 4, 9 and 15 remain and the
                // current one is 9, the index is 1 and the next answer is 15. If the current
                // answer is not among them, First throws InvalidOperationException.
                GraderDtos = GraderDtos.Where(g => g.Feedback == null).ToList();

                int index = GraderDtos.IndexOf(GraderDtos.First(item => (item.QuestionAnswersId == feedbackInputModel.QuestionAnswersId)));

                // When the current answer is the last one without feedback, the grader returns to
                // the list.
                if (index == GraderDtos.Count - 1)
                {
                    _navigationManager.NavigateTo($"/grader/true");
                    return;
                }

                GraderDto NextQuestionAnswer = GraderDtos[index+1];

         
                // The route has a group segment only when the next answer has a group. forceLoad
                // makes the browser load the page anew instead of routing within the app.
                if (NextQuestionAnswer.GroupId == null)
                {
                    _navigationManager.NavigateTo($"/graderreview/{NextQuestionAnswer.QuestionAnswersId}/{NextQuestionAnswer.CourseId}/false", forceLoad: true);

                }
                else
                {
                    _navigationManager.NavigateTo($"/graderreview/{NextQuestionAnswer.QuestionAnswersId}/{NextQuestionAnswer.CourseId}/{NextQuestionAnswer.GroupId}/false", forceLoad: true);
                }
            }

        }
        public async Task InitializedViewModel(string groupId, string courseId, string questionAnswersId, bool isReview) {

            IsLoading = true;
            this.isReview = isReview;

            // A null group id is sent as null. The course id must be numeric or int.Parse throws.
            List<QuestionAnswerStringsDto> questionAnswerStringsDtos = await _groupCourseResultsApi.GetQuestionAnswerStrings(groupId != null ? int.Parse(groupId) : null, int.Parse(courseId));

            // FirstOrDefault gives null when no answer matches, and reading UserName on the next
            // line then throws NullReferenceException.
            QuestionAnswerStringsDto = questionAnswerStringsDtos.FirstOrDefault(qas => qas.QuestionAnswersId == int.Parse(questionAnswersId));
            UserName = QuestionAnswerStringsDto.UserName;
            // The course is fetched only for its name.
            CourseName = (await _courseApi.GetCourse(int.Parse(courseId))).CourseName;
            // Without a group id, GroupName keeps whatever value it already had.
            if (groupId != null)
            {
                GroupName = await _groupApi.GetGroupName(int.Parse(groupId));
            }

            IsLoading = false;
        }
        /// <summary>
        /// NotificationToast must be assigned by the page before this runs.
        /// </summary>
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
