/*
 * Prepares a survey for the signed-in user and submits it. Initialization reads the user id and
 * email claims and picks the course node to return to: the last visited one, or else the first
 * chapter under the course root. It then loads the questions and builds one default answer per
 * question, each carrying a SHA-256 hex hash of the email. SubmitSurvey depends on that state:
 * userId, _surveyAnswers and the navigation fields are set only by InitializeViewModel, so it must
 * run first.
 */
using APIServices.Interfaces;
using Serilog;
using Marvin.Models.Dtos;
using APIServices.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Cryptography;
using System.Text;
using System.Security.Claims;
using Marvin.Models.InputModels;
using CommunityToolkit.Mvvm.ComponentModel;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class SurveyViewModel : ObservableObject, ISurveyViewModel
    {
        private static readonly ILogger _logger = Log.ForContext<SurveyViewModel>();

        private readonly ISurveyApi _surveyApi;
        private readonly ICourseNodeApi _courseNodeApi;
        private readonly IUserCourseApi _userCourseApi;
        private readonly NavigationManager _navigation;
        private int? _groupId;
        private int? _nodeId;
        private int userId;
        private string _courseId;
        private string _when;

        public SurveyViewModel(ISurveyApi surveyApi, NavigationManager navigation, IUserCourseApi userCourseApi, ICourseNodeApi courseNodeApi)
        {
            _surveyApi = surveyApi;
            _navigation = navigation;
            _userCourseApi = userCourseApi;
            _courseNodeApi = courseNodeApi;
        }

        // ViewModel-specific properties
        private SurveyModel _surveyModel;
        public SurveyModel SurveyModel
        {
            get => _surveyModel;
            set => SetProperty(ref _surveyModel, value);
        }

        private List<SurveyQuestionDto> _surveyQuestions;
        public List<SurveyQuestionDto> SurveyQuestions
        {
            get => _surveyQuestions;
            set => SetProperty(ref _surveyQuestions, value);
        }

        private List<SurveyAnswerInputModel> _surveyAnswers;
        public List<SurveyAnswerInputModel> SurveyAnswers
        {
            get => _surveyAnswers;
            set => SetProperty(ref _surveyAnswers, value);
        }

        // Additional methods related to your components
        public async Task SubmitSurvey(bool skip)
        {
            // Indexing the first answer throws if the survey had no questions.
            var surveyTaken = new SurveyTakenInputModel
            {
                SurveyId = _surveyAnswers[0].SurveyId, // Use the ID from the first answer
                UserId = userId,
                SurveyTime = DateTime.Now
            };

            // Skipping posts no answers, but the survey is still recorded as taken below.
            if (!skip)
            {
                await _surveyApi.PostSurvey(_surveyAnswers);
            }

            await _surveyApi.PostSurveyTaken(surveyTaken);

            // Only the exact string "before" returns to the course; any other value, null
            // included, goes to /user.
            if (_when == "before")
            {
                // A null _groupId renders as an empty last segment, so the path ends with a slash.
                _navigation.NavigateTo($"/course/{_courseId}/node/{_nodeId}/{_groupId}", false, false);
            }
            else
            {
                _navigation.NavigateTo("/user", false);
            }
        }

        // Helper to hash the user's email
        private string hashString(string toBeHashed)
        {
            var bytes = Encoding.UTF8.GetBytes(toBeHashed);
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hash = sha256.ComputeHash(bytes);
            StringBuilder hex = new StringBuilder();
            foreach (var x in hash)
            {
                // Each byte becomes two lowercase hex digits, so the 32-byte hash yields 64
                // characters.
                hex.Append($"{x:x2}");
            }
            return hex.ToString();
        }

        public async Task InitializeViewModel(string surveyId, string groupId, string courseId, string when, Task<AuthenticationState> authenticationState)
        {
            var user = await authenticationState;
            // First throws if the claim is absent, and int.Parse throws if its value is not
            // numeric.
            userId = int.Parse(user.User.Claims.First(m => m.Type == "extension_MarvinUserId").Value);
            var userEmail = user.User.Claims.First(m => m.Type == "emails").Value;

            // Fetch initial data required by the views
            var result = await _userCourseApi.GetLastVisitedContent(userId, int.Parse(courseId));
            if (result != null)
                _nodeId = result;
            else
            {
                var courseNodes = await _courseNodeApi.GetPublishedCourseNodes(int.Parse(courseId));

                // The root is the first node without a parent; if there is none, this yields the
                // default value.
                var rootNodeId = courseNodes.Where(x => x.Value.Parent == null).Select(y => y.Value.CourseNodeId).FirstOrDefault();

                // Chapters are the root's direct children.
                var chapters = courseNodes
                .Where(x => x.Value.Parent == rootNodeId)
                .Select(y => y.Value)
                .ToList();
                // The first chapter (the reader does not show the root); First throws if the root has
                // no published children.
                _nodeId = chapters.First().CourseNodeId;
            }

            if (groupId != null)
                _groupId = int.Parse(groupId);
            else
                _groupId = null;
            _courseId = courseId;
            _when = when;

            // These assign the backing fields directly, so SetProperty is bypassed and no change
            // notification is raised.
            _surveyModel = new SurveyModel();
            _surveyQuestions = await _surveyApi.GetSurveyQuestions(int.Parse(surveyId));
            _surveyAnswers = new List<SurveyAnswerInputModel>();
            // Obfuscate user email
            var userHash = hashString(userEmail);
            foreach (var question in _surveyQuestions)
            {
                // The answers follow the question order, one per question, and all share the same
                // user hash.
                var answer = new SurveyAnswerInputModel
                {
                    SurveyId = int.Parse(surveyId),
                    QuestionId = question.Id,
                    QuestionText = question.QuestionText,
                    AnswerData = 1, // Ensure there is a valid default
                    AnswerText = null, // Ensure there is a valid default
                    AnswerDataType = question.AnswerDataType,
                    AnswerExplanation = "",
                    UserHash = userHash
                };
                _surveyAnswers.Add(answer);
            }
        }
    }
}
