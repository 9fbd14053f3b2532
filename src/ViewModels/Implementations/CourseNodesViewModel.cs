/*
 * Runs the course reader page for one learner. It loads the course's published nodes together with
 * the learner's answers, past visits and review. For each node it picks the content variant to
 * show from the current difficulty level, and it records how long each node was viewed.
 * InitializeViewModel does the full load whenever the course or group changes.
 * ParametersSetViewModel handles each later route change: it reuses that state, selects the new
 * node and counts down to the periodic engagement survey. Navigation handlers record the visit
 * being left through ChangedContent before routing. Progress lives in a CourseContentService whose
 * Visited list drives VisitedCount and PercentageDone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BelraNo.Client.Extensions;
using BelraNo.Client.Shared.Classes;
using APIServices.Interfaces;
using Blazored.LocalStorage;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using BelraNo.Client.ViewModels.Interfaces;
using System.Linq;
using Telerik.Blazor.Components;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Routing;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using APIServices.Models;
using Serilog;

namespace BelraNo.Client.ViewModels.Implementations
{
    /// <summary>
    /// View model behind the course node pages. Many methods write backing fields directly rather
    /// than the properties, so those changes raise no PropertyChanged notification.
    /// </summary>
    public class CourseNodesViewModel : ObservableObject, ICourseNodesViewModel
    {
        #region Fields

        /// <summary>
        /// One logger shared by every instance, tagged with this type as its source context.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<CourseNodesViewModel>();
        private readonly IJSRuntime _jsRuntime;
        private readonly ICourseNodeApi _courseNodeApi;
        private readonly IUserCourseApi _userCourseApi;
        private readonly IQuestionAnswerApi _questionAnswerApi;
        private readonly IQuizAnswerApi _quizAnswerApi;
        private readonly ISurveyApi _surveyApi;
        private readonly ILocalStorageService _localStorage;
        private readonly NavigationManager _navigationManager;
        private readonly ILearnerStateModelApi _learnerStateModelApi;
        private readonly ISemanticKernelApi _semanticKernelApi;
        private readonly IUserApi _userApi;
        private readonly IStringLocalizer<CourseNodes> _localizer;
        private readonly ICourseUsersApi _courseUsersApi;
        private readonly ICourseApi _courseAPI;
        /// <summary>
        /// Group of the course currently loaded. It is null when the route has no group, and it is
        /// appended to every reader URL built here.
        /// </summary>
        private int? _groupId;
        /// <summary>
        /// Group taken from the latest route. ParametersSetViewModel compares it with _groupId to
        /// decide whether a full reload is needed.
        /// </summary>
        private int? _requestedGroupId;
        private int _courseId;
        /// <summary>
        /// Counts node changes down to the next engagement survey popup. The popup opens when a
        /// node change finds this value at 1.
        /// </summary>
        private int _engagementQuestionCountdown;
        /// <summary>
        /// Number of node changes between engagement surveys once the countdown has been reset.
        /// </summary>
        private readonly int _engagementQuestionPeriod = 9;
        /// <summary>
        /// Culture used when requesting node content. It is read from the course's default culture
        /// during InitializeViewModel.
        /// </summary>
        private string _userLang;
        public const ContentVariantValues DefaultVar = ContentVariantValues.Medium;
        /// <summary>
        /// The order matters: ActiveTabIndex is the index of the current variant in this list, so
        /// Easy is 0, Hard 1, Medium 2, Wimpy 3 and Practice 4.
        /// </summary>
        public List<ContentVariantValues> variants = new List<ContentVariantValues> { ContentVariantValues.Easy, ContentVariantValues.Hard, ContentVariantValues.Medium, ContentVariantValues.Wimpy, ContentVariantValues.Practice };

        /// <summary>
        /// Visit being timed. ChangedContent replaces it after every node change, so the next
        /// measured span starts from a fresh instance's VisitTime.
        /// </summary>
        private UserNodeVisitDto _currentVisit = new UserNodeVisitDto();
        /// <summary>
        /// Id of the survey shown before the course. A value of 0 means the course has none.
        /// </summary>
        private int surveyBeforeId;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Stores the injected services. The difficulty level and the quiz game address are fixed
        /// here before any course is loaded.
        /// </summary>
        public CourseNodesViewModel(IJSRuntime jsRuntime, ICourseNodeApi courseNodeApi, IUserCourseApi userCourseApi, IQuestionAnswerApi questionAnswerApi, IQuizAnswerApi quizAnswerApi, ISurveyApi surveyApi, ILocalStorageService localStorage, NavigationManager navigationManager, ISemanticKernelApi semanticKernelApi, ILearnerStateModelApi learnerStateModelApi, IStringLocalizer<CourseNodes> localizer, ICourseUsersApi courseUsersApi, ICourseApi courseAPI, IUserApi userApi, AppSettings appSettings)
        {
            _jsRuntime = jsRuntime;
            _courseNodeApi = courseNodeApi;
            _userCourseApi = userCourseApi;
            _questionAnswerApi = questionAnswerApi;
            _quizAnswerApi = quizAnswerApi;
            _surveyApi = surveyApi;
            _localStorage = localStorage;
            _navigationManager = navigationManager;
            _semanticKernelApi = semanticKernelApi;
            _localizer = localizer;
            _learnerStateModelApi = learnerStateModelApi;
            // _currentVariant has not been assigned yet at this point, so the level comes from
            // that field's default value. The level then decides which variant setCurrentContent
            // prefers.
            _currentDifficultyLevel = GetCurrentDifficultyLevel();
            _userApi = userApi;
            _courseUsersApi = courseUsersApi;
            _courseAPI = courseAPI;
            _quizGameUri = appSettings.QuizGameUri;
        }

        #endregion Constructor

        #region Properties

        // Knows about all the courses content (zadania ucznia) available
        public Dictionary<int, CourseNodeDto> CourseContents { get; set; } = new Dictionary<int, CourseNodeDto>();

        /// <summary>
        /// Starts with five null entries.
        /// </summary>
        public List<string> ReviewStars { get; set; } = new List<string>(new string[5]);

        /// <summary>
        /// Id of the survey shown after the course, filled in at the end of the last node. It is
        /// set to 0 when the course has no such survey or the learner already took it.
        /// </summary>
        public int surveyAfterId { get; set; }
        /// <summary>
        /// Learner id, parsed from the extension_MarvinUserId claim during InitializeViewModel.
        /// </summary>
        public int userId { get; set; }
        public bool hasPostedRating { get; set; }
        /// <summary>
        /// Set when the learner submits a review with no rating. SetRating clears it again.
        /// </summary>
        public bool hasNotSubmittedCourseRating { get; set; }
        /// <summary>
        /// Role parsed from the extension_MarvinRole claim. Roles ordered at or below STUDENT are
        /// sent to the survey shown before the course.
        /// </summary>
        public UserRole userRole { get; set; }
        public Telerik.Blazor.Components.TelerikNotification NotificationToast { get; set; }

        public UserCourseDto? CurrentUserCourse { get; set; }
        List<QuizAnswerDto> _AnsweredQuizzes = new List<QuizAnswerDto>();

        /// <summary>
        /// Quizzes the learner has answered in this course. CheckIfVisited uses them to decide
        /// whether a quiz content counts as seen.
        /// </summary>
        public List<QuizAnswerDto> AnsweredQuizzes
        {
            get { return _AnsweredQuizzes; }
            set { SetProperty(ref _AnsweredQuizzes, value); }
        }

        List<QuestionAnswerDto> _AnsweredQuestions = new List<QuestionAnswerDto>();

        /// <summary>
        /// Questions the learner has answered in this course. CheckIfVisited uses them to decide
        /// whether a question content counts as seen.
        /// </summary>
        public List<QuestionAnswerDto> AnsweredQuestions
        {
            get { return _AnsweredQuestions; }
            set { SetProperty(ref _AnsweredQuestions, value); }
        }

        public string EndOfModulePopupMessage { get; set; }
        string? _error = null;
        /// <summary>
        /// Message shown instead of the course. It holds the access-denied text or a generic
        /// failure message. ParametersSetViewModel skips node selection while it is set.
        /// </summary>
        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }
        List<CourseCommentsDto> _courseCommentsList = new List<CourseCommentsDto>();
        public List<CourseCommentsDto> CourseComments
        {
            get { return _courseCommentsList; }
            set { SetProperty(ref _courseCommentsList, value); }
        }
        // Node being displayed
        int _currentNodeId;
        /// <summary>
        /// Id of the node being read. It keeps its earlier value when a load ends without selecting
        /// a node.
        /// </summary>
        public int CurrentNodeId
        {
            get { return _currentNodeId; }
            set { SetProperty(ref _currentNodeId, value); }
        }

        // Content being displayed
        List<ContentDto> _currentContentList = new List<ContentDto>();

        /// <summary>
        /// Every content of the current node, across all variants and publish states.
        /// </summary>
        public List<ContentDto> CurrentContentList
        {
            get { return _currentContentList; }
            set { SetProperty(ref _currentContentList, value); }
        }

        List<ContentDto> _currentVariantList = new List<ContentDto>();

        /// <summary>
        /// Contents of the current node that share CurrentVariant.
        /// </summary>
        public List<ContentDto> CurrentVariantList
        {
            get { return _currentVariantList; }
            set { SetProperty(ref _currentVariantList, value); }
        }

        ContentDto _currentContent = new ContentDto();

        /// <summary>
        /// Chosen content of the current node. It is null when the node has no published or
        /// approved content.
        /// </summary>
        public ContentDto CurrentContent
        {
            get { return _currentContent; }
            set { SetProperty(ref _currentContent, value); }
        }

        ContentVariantValues _currentVariant;
        public ContentVariantValues CurrentVariant
        {
            get { return _currentVariant; }
            set { SetProperty(ref _currentVariant, value); }
        }

        int _currentContentId;
        public int CurrentContentId
        {
            get { return _currentContentId; }
            set { SetProperty(ref _currentContentId, value); }
        }

        int _activeTabIndex;
        /// <summary>
        /// Position of the current variant in variants. IndexOf gives -1 for a variant not in that
        /// list.
        /// </summary>
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set { SetProperty(ref _activeTabIndex, value); }
        }

        // Interface to traverse the CourseNodeStack
        LinkedListNode<int> _selectedItemNode;
        /// <summary>
        /// Entry for the current node in CourseService.CourseNodeStack. Its Previous and Next
        /// entries give the neighbouring node ids used by the navigation buttons.
        /// </summary>
        public LinkedListNode<int> SelectedItemNode
        {
            get { return _selectedItemNode; }
            set { SetProperty(ref _selectedItemNode, value); }
        }

        // used in progress bar component
        int _visitedCount;

        /// <summary>
        /// Number of distinct visited nodes in CourseService.Visited.
        /// </summary>
        public int VisitedCount
        {
            get { return _visitedCount; }
            set { SetProperty(ref _visitedCount, value); }
        }

        int _totalCount;

        /// <summary>
        /// Number of nodes that have at least one published content. This is the denominator of
        /// PercentageDone.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { SetProperty(ref _totalCount, value); }
        }

        int _percentageDone;

        /// <summary>
        /// VisitedCount as a whole-number percentage of TotalCount.
        /// </summary>
        public int PercentageDone
        {
            get { return _percentageDone; }
            set { SetProperty(ref _percentageDone, value); }
        }

        bool _engagementPopup;

        public bool EngagementPopup
        {
            get { return _engagementPopup; }
            set { SetProperty(ref _engagementPopup, value); }
        }


        bool _showEndOfCoursePopup;

        public bool ShowEndOfCoursePopup
        {
            get { return _showEndOfCoursePopup; }
            set { SetProperty(ref _showEndOfCoursePopup, value); }
        }

        bool _showEndOfModulePopup;

        public bool ShowEndOfModulePopup
        {
            get { return _showEndOfModulePopup; }
            set { SetProperty(ref _showEndOfModulePopup, value); }
        }
        /// <summary>
        /// Holds the node tree, the node order and the visited list. It is rebuilt each time
        /// SetupVisitedNodesAsync runs.
        /// </summary>
        public CourseContentService CourseService { get; set; }
        /// <summary>
        /// Maps localized labels to course page URLs.
        /// </summary>
        public Dictionary<string, string> NavLinks { get; set; }
        string _quizGameUri;
        public string QuizGameUri
        {
            get { return _quizGameUri; }
            set { SetProperty(ref _quizGameUri, value); }
        }

        bool _hasNotAnsweredAllEngagementSurveyQuestionsWarning = false;
        public bool HasNotAnsweredAllEngagementSurveyQuestionsWarning
        {
            get { return _hasNotAnsweredAllEngagementSurveyQuestionsWarning; }
            set { SetProperty(ref _hasNotAnsweredAllEngagementSurveyQuestionsWarning, value); }
        }

        List<UserEngagementSurveyDto>? _userEngagementSurveyQuestions;
        public List<UserEngagementSurveyDto>? UserEngagementSurveyQuestions
        {
            get { return _userEngagementSurveyQuestions; }
            set { SetProperty(ref _userEngagementSurveyQuestions, value); }
        }

        List<UserEngagementResultsInputModel>? _userEngagementSurveyResults;
        public List<UserEngagementResultsInputModel>? UserEngagementSurveyResults
        {
            get { return _userEngagementSurveyResults; }
            set { SetProperty(ref _userEngagementSurveyResults, value); }
        }

        CourseReview _review = new CourseReview();
        public CourseReview Review
        {
            get { return _review; }
            set { SetProperty(ref _review, value); }
        }

        DifficultyLevel _currentDifficultyLevel;
        public DifficultyLevel CurrentDifficultyLevel
        {
            get { return _currentDifficultyLevel; }
            set { SetProperty(ref _currentDifficultyLevel, value); }
        }

        DifficultyLevel _proposedDifficultyLevel;
        public DifficultyLevel ProposedDifficultyLevel
        {
            get { return _proposedDifficultyLevel; }
            set { SetProperty(ref _proposedDifficultyLevel, value); }
        }

        bool _levelShouldGoUp;
        /// <summary>
        /// The getter computes the value from ShowEndOfModulePopup and the two levels, and the
        /// setter only stores a field the getter does not read. Because the comparison is &gt;=, an
        /// equal proposed level also counts as going up unless the learner is already at the
        /// highest level.
        /// </summary>
        public bool LevelShouldGoUp
        {
            get { return ShowEndOfModulePopup && ProposedDifficultyLevel >= CurrentDifficultyLevel && !IsAlreadyHighestLevel; }
            set { SetProperty(ref _levelShouldGoUp, value); }
        }

        bool _levelShouldGoDown;
        /// <summary>
        /// Computed in the same way; true only while the end-of-module popup shows and the proposed
        /// level is below the current one.
        /// </summary>
        public bool LevelShouldGoDown
        {
            get { return ShowEndOfModulePopup && ProposedDifficultyLevel < CurrentDifficultyLevel; }
            set { SetProperty(ref _levelShouldGoDown, value); }
        }

        bool _isAlreadyLowestLevel;
        /// <summary>
        /// True only while the popup shows and both the current and the proposed level are EASIER.
        /// </summary>
        public bool IsAlreadyLowestLevel
        {
            get { return ShowEndOfModulePopup && CurrentDifficultyLevel == DifficultyLevel.EASIER && ProposedDifficultyLevel == DifficultyLevel.EASIER; }
            set { SetProperty(ref _isAlreadyLowestLevel, value); }
        }

        bool _isAlreadyHighestLevel;
        /// <summary>
        /// True only while the popup shows and both the current and the proposed level are
        /// MORE_ADVANCED. A true value here turns LevelShouldGoUp off.
        /// </summary>
        public bool IsAlreadyHighestLevel
        {
            get { return ShowEndOfModulePopup && CurrentDifficultyLevel == DifficultyLevel.MORE_ADVANCED && ProposedDifficultyLevel == DifficultyLevel.MORE_ADVANCED; }
            set { SetProperty(ref _isAlreadyHighestLevel, value); }
        }

        bool _levelShouldStayTheSame;
        /// <summary>
        /// Unlike the other level flags, this one does not depend on the popup being shown.
        /// </summary>
        public bool LevelShouldStayTheSame
        {
            get { return ProposedDifficultyLevel == CurrentDifficultyLevel; }
            set { SetProperty(ref _levelShouldStayTheSame, value); }
        }
        #endregion Properties

        #region Methods

        // ========== Navigation ===========
        ///<summary>
        ///Update data after navigating away from a page.
        ///</summary>
        public async Task PageCloseHandler()
        {
            // Only records the last visit if a node with content was selected. With -1, no node is
            // marked as visited.
            if (_selectedItemNode != null && _currentContent != null)
            {
                // Not awaited, so this handler returns before the visit is posted. Passing -1
                // makes ChangedContent stop once the time is recorded.
                ChangedContent(
                    newNodeId: -1,
                    previousNodeId: _currentNodeId,
                    previousContentId: _currentContent.ContentId,
                    previousContentVariantId: (int)_currentVariant,
                    estimatedContentViewTime: _currentContent.EstimatedViewTime
                );
            }
        }

        /// <summary>
        /// Does nothing on the first node in the stack, where there is no previous entry.
        /// </summary>
        public async Task PreviousNodeButtonHandler()
        {
            if (_selectedItemNode?.Previous != null)
            {
                // Calls the page's JavaScript ScrollToTop function before routing.
                await _jsRuntime.InvokeVoidAsync("ScrollToTop");
                NavigateToNode(_selectedItemNode.Previous.Value);
            }
        }

        /// <summary>
        /// Chooses among three outcomes. A next node with no parent ends the module and asks the
        /// learner state model for a level. Any other next node is navigated to. When there is no
        /// next node, the last visit is recorded and the end-of-course popup opens.
        /// </summary>
        public async Task NextNodeButtonHandler()
        {
            int? nextNodeId = _selectedItemNode?.Next?.Value;
            // The CourseContents indexer throws KeyNotFoundException if the next id in the stack
            // is not a key of the dictionary.
            CourseNodeDto? nextNode = nextNodeId.HasValue ? CourseContents[nextNodeId.Value] : null;
            var tree = new CourseContentService(CourseContents, true, true).rootNode;

            // A next node without a parent is a top-level node, so moving to it ends the current
            // module. The learner stays on this node here and is not routed.
            if (nextNode != null && nextNode.Parent == null)
            {
                // The learning vector carries the current level with a CONST direction. The
                // current self-valuation uses the fixed values 5, 4 and 3.
                LearnerStateModelInput input = new LearnerStateModelInput()
                {
                    Common = new Common() { UserId = userId },
                    Module = new Module()
                    {
                        CurrentNodeId = CurrentNodeId,
                        CourseId = _courseId
                    },
                    PreviousModuleSelfValuation = new ModuleValuation(),
                    PreviousModuleValuation = new ModuleValuation(),
                    PreviousLearningVector = new LearningVector()
                    {
                        DifficultyLevel = CurrentDifficultyLevel,
                        Direction = LearningVectorDirection.CONST
                    },
                    CurrentModuleSelfValuation = new ModuleValuation()
                    {
                        Boredom = 5,
                        Frustration = 4,
                        Engagement = 3
                    }
                };
                var learnerStateModelOutput = await _learnerStateModelApi.GetOutput(input);

                // When self-estimation does not apply, nothing else happens: no popup opens and
                // the learner is not routed.
                if (learnerStateModelOutput.NextStepOnLearningPath.IsSelfEstimationApplicable)
                {
                    // The popup text follows from how the proposed level compares with the current
                    // one. Exactly one of the three checks below matches.
                    ProposedDifficultyLevel = learnerStateModelOutput.NextStepOnLearningPath.DifficultyLevel;
                    if (ProposedDifficultyLevel == CurrentDifficultyLevel)
                    {
                        EndOfModulePopupMessage = "Good job! Let's continue.";
                    }
                    if (ProposedDifficultyLevel > CurrentDifficultyLevel)
                    {
                        EndOfModulePopupMessage = "We noticed that you might be already familiar with current content so we are proposing you to continue with more advanced level.";
                    }
                    if (ProposedDifficultyLevel < CurrentDifficultyLevel)
                    {
                        EndOfModulePopupMessage = "We noticed that you might have troubles with this course and we would like to propose more suitable level of content.";
                    }

                    // Written to the backing field, so no change notification is raised from here.
                    _showEndOfModulePopup = true;
                }
            }
            else if (nextNode != null)
            {
                await _jsRuntime.InvokeVoidAsync("ScrollToTop");
                NavigateToNode(nextNodeId.Value);
            }
            else
            {
                // As in NavigateToNode, a node without content records no visit.
                if (_currentContent != null)
                {
                    // Records the last node's visit. Passing -1 means no node is marked as visited
                    // afterwards.
                    await ChangedContent(
                        -1, _currentNodeId, _currentContent.ContentId, (int)_currentVariant, _currentContent.EstimatedViewTime
                    );
                }
                // A result of 0 means the course has no survey for after the course.
                surveyAfterId = await _surveyApi.GetSurveyId(_courseId, "after");

                if (surveyAfterId != 0)
                {
                    var surveyAfter = await _surveyApi.GetTakenSurvey(surveyAfterId, userId);
                    // An already taken survey sets the id to 0, so the end popup offers no survey
                    // link.
                    surveyAfterId = surveyAfter != null ? 0 : surveyAfterId;
                }

                _showEndOfCoursePopup = true;
            }
        }


        /// <summary>
        /// Keyboard navigation. Next - Right arrow, Previous - Left arrow. 
        /// If Home key is pressed use url to get out of this page without sending any data, 
        /// navigate to home page,
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>

        public async Task CourseContentKeyboardNavigation(KeyboardEventArgs e)
        {

            // The JavaScript helper's result is compared with "TEXTAREA", so arrow and space keys
            // typed into a text area do not turn pages.
            var currentElement = await _jsRuntime.GetCurrentElement();
            if (currentElement != "TEXTAREA")
            {
                // Space and ArrowRight both move forward. Other keys are ignored.
                switch (e.Code)
                {
                    case "ArrowRight":
                        {
                            await NextNodeButtonHandler();
                            break;
                        }
                    case "Space":
                        {
                            await NextNodeButtonHandler();
                            break;
                        }
                    case "ArrowLeft":
                        {
                            await PreviousNodeButtonHandler();
                            break;
                        }
                }
            }
            else
            {
                // Home is acted on only while focus is in a text area. Everywhere else it falls
                // outside the switch and is ignored.
                if (e.Code == "Home")
                {
                    // Relative route "user", with no forced reload and no history replacement.
                    _navigationManager.NavigateTo("user", false, false);
                }
            }
        }

        private async Task ClickElementById(string elementId)
        {
            // Passes the id to the page's JavaScript function named ClickeElementById.
            await _jsRuntime.InvokeVoidAsync("ClickeElementById", elementId);
        }

        /// <summary>
        /// Records the visit being left, then routes to the reader URL of the new node. The new
        /// route's parameters then select that node.
        /// </summary>
        public void NavigateToNode(int nextNodeId)
        {
            if (_currentContent != null)
            {
                // Not awaited, so routing starts before the visit is posted.
                ChangedContent(
                    nextNodeId, _currentNodeId, _currentContent.ContentId, (int)_currentVariant,_currentContent.EstimatedViewTime
                );
            }

            // A null _groupId interpolates as an empty string: course 3, node 12 and no group give
            // "/course/3/node/12/".
            _navigationManager.NavigateTo($"/course/{_courseId}/node/{nextNodeId}/{_groupId}", false, false);
        }

        public void NavigateToNodeManage(int nextNodeId)
        {
            // An unknown id shows an error toast and does not navigate.
            if (!CourseContents.ContainsKey(nextNodeId))
            {
                ShowNotificationToast("Course does not contain node with id: " + nextNodeId, "error");
                return;
            }
            _navigationManager.NavigateTo($"/course/{_courseId}/manage/node/{nextNodeId}", false, false);
        }
        public void NavigateToSurveyAfterCourse()
        {
            // Uses surveyAfterId as set by NextNodeButtonHandler at the end of the course.
            _navigationManager.NavigateTo($"survey/{surveyAfterId}/{_courseId}/after/{_groupId}", false, false);
        }

        public void NavigateToPage(string page)
        {
            _navigationManager.NavigateTo(page, false, false);
        }

        // ========== CurrentContent ===========

        private bool contentExists(ContentVariantValues variant, PublishStatusValues status)
        {
            // True when the current node has content of that variant with that publish status.
            return _currentContentList.Exists(x => x.ContentVariant == variant && x.PublishStatus == status);
        }

        private ContentDto? getContent(ContentVariantValues variant, PublishStatusValues status)
        {
            // Returns the first content of that variant and status, or null when there is none.
            return _currentContentList.Find(x => x.ContentVariant == variant && x.PublishStatus == status);
        }

        /// <summary>
        /// Picks the node's content in a fixed order. First comes published content of the variant
        /// that matches the difficulty level, then the first published content of any variant, then
        /// the first approved content. The node's content list must be set before these checks.
        /// </summary>
        public void setCurrentContent(int nodeId)
        {
            _currentContent = null;
            // Throws KeyNotFoundException when nodeId is not in CourseContents, so callers check
            // the key first.
            _currentContentList = CourseContents[nodeId].ContentDtos;

            // Example: EASIER maps to Easy. For a node holding published Hard and approved Easy
            // content, Hard is chosen, because published content wins over an approved match.
            var contentVariantForCurrentDifficultyLevel = GetContentVariantFromDifficultyLevel(CurrentDifficultyLevel);

            if (contentExists(contentVariantForCurrentDifficultyLevel, PublishStatusValues.Published))
            {
                _currentContent = getContent(contentVariantForCurrentDifficultyLevel, PublishStatusValues.Published);
            }
            else if(_currentContentList.Exists(x => x.PublishStatus == PublishStatusValues.Published))
            {
                _currentContent = _currentContentList.Find(x => x.PublishStatus == PublishStatusValues.Published);
            }
            else if(_currentContentList.Exists(x => x.PublishStatus == PublishStatusValues.Apporved))
            {
                _currentContent = _currentContentList.Find(x => x.PublishStatus == PublishStatusValues.Apporved);
            }

            if (_currentContent != null)
            {
                _currentVariant = _currentContent.ContentVariant;
                _currentContentId = _currentContent.ContentId;
            }
            else
            {
                // With nothing selectable, the id becomes -1 and the variant falls back to Medium.
                // Comments and engagement results then carry a content id of -1.
                _currentContent = null;
                _currentContentId = -1;
                _currentVariant = ContentVariantValues.Medium;
            }

            // Filtered by the variant chosen above, so it stays empty when the node has no content
            // of that variant.
            _currentVariantList = _currentContentList.Where(x => x.ContentVariant == _currentVariant).ToList();
            // The Medium fallback gives tab 2.
            _activeTabIndex = variants.IndexOf(_currentVariant);
        }


        // ========== Stats ===========

        public void ShowNotificationToast(string text, string themeColor)
        {
            // NotificationToast must already be set, since Show is called on it directly.
            NotificationToast.Show(new NotificationModel
            {
                Text = text,
                ThemeColor = themeColor
            });
        }

        /// <summary>
        /// Posts the time spent on the previous content when the visit lasted at least a tenth of
        /// its estimated view time. It then starts a new visit. Unless newNodeId is -1, it marks
        /// newNodeId as visited when the current content counts as seen.
        /// </summary>
        public async Task ChangedContent(int newNodeId, int previousNodeId, int previousContentId, int previousContentVariantId, int estimatedContentViewTime)
        {
            _currentVisit.LeaveTime = DateTime.UtcNow;
            // Example: an estimated time of 120 needs at least 12 seconds, so a 5-second visit is
            // not posted. An estimated time of 0 lets any visit through.
            if (_currentVisit.LeaveTime.Subtract(_currentVisit.VisitTime).TotalSeconds >= estimatedContentViewTime*0.1)
            {
                try
                {
                    UserNodeVisitInputModel visitInputModel = new UserNodeVisitInputModel()
                    {
                        UserId = userId,
                        CourseId = _courseId,
                        NodeId = previousNodeId,
                        ContentId = previousContentId,
                        VariantId = previousContentVariantId,
                        VisitTime = _currentVisit.VisitTime,
                        LeaveTime = _currentVisit.LeaveTime,
                        GroupId = _groupId
                    };
                    await _userCourseApi.SetVisitDuration(visitInputModel);
                }

                catch 
                {
                    // A failed post is only logged. The method goes on to reset the visit and
                    // update progress.
                    _logger.Error($"Failed to SetVisitDuration() in CourseViewModel.cs - UserId: {userId}. CourseId: {_courseId}. ContentId: {previousContentId}. VariantId: {previousContentVariantId}");
                }
            }
            // Reset in every case, so timing the next node starts here whether or not anything was
            // posted.
            _currentVisit = new UserNodeVisitDto();

            if (newNodeId == -1)
            {
                return;
            }

            // _currentContent still holds the content being left, because setCurrentContent for
            // the next node runs only after the route changes.
            if (CheckIfVisited(_currentContent))
            {
                UpdateVisited(newNodeId);
            }
        }

        public void AnswerQuestion(QuestionAnswerDto question)
        {
            // Answering marks the current node as visited, since CheckIfVisited counts a question
            // as seen only once it is answered.
            _AnsweredQuestions.Add(question);
            UpdateVisited(CurrentNodeId);
        }

        public void AnswerQuiz(QuizAnswerDto quiz)
        {
            _AnsweredQuizzes.Add(quiz);
            UpdateVisited(CurrentNodeId);
        }

        /// <summary>
        /// Adds a node to the visited list only once and recomputes progress from the list size.
        /// Math.Round uses banker's rounding: 7 of 20 gives 35, and 1 of 8 gives 12.5, which rounds
        /// to 12.
        /// </summary>
        private void UpdateVisited(int newNodeId)
        {
            if (CourseService.isNewVisitedNode(newNodeId))
            {
                CourseService.addVisitedNode(newNodeId);
                _visitedCount = CourseService.Visited.Count;
                _percentageDone = (int)Math.Round(100.0 * _visitedCount / _totalCount);
            }
        }

        /// <summary>
        /// Refuses to post while any result still has a negative rating. setupUserEngagementSurvey
        /// sets each rating to -1 until it is answered. On success the popup closes, the results
        /// are posted and a fresh unanswered set is prepared.
        /// </summary>
        public async Task submitEngagementResults()
        {
            foreach (var result in UserEngagementSurveyResults)
            {
                // Stops at the first unanswered result without posting anything. LocalCloseTime
                // may already be set on the earlier results.
                if(result.Rating < 0)
                {
                    _hasNotAnsweredAllEngagementSurveyQuestionsWarning = true;
                    return;
                }
                result.LocalCloseTime = DateTime.Now;
            }
            _engagementPopup = false;
            _hasNotAnsweredAllEngagementSurveyQuestionsWarning = false;
            await _userCourseApi.PostUserEngagementResults(userId, _courseId, UserEngagementSurveyResults);
            await setupUserEngagementSurvey();
        }
        
        /// <summary>
        /// Closes the popup without posting and resets the results to a fresh unanswered set.
        /// </summary>
        public async Task doNotSubmitEngagementResults()
        {
            _engagementPopup = false;
            await setupUserEngagementSurvey();
        }


        /// <summary>
        /// index must be a valid position in UserEngagementSurveyResults. The content id is taken
        /// at the moment of rating.
        /// </summary>
        public void updateEngagementResult(int index, int rating)
        {
            UserEngagementSurveyResults[index].Rating = rating;
            UserEngagementSurveyResults[index].ContentId = _currentContentId;
        }

        /// <summary>
        /// A review without a rating only raises hasNotSubmittedCourseRating; nothing is posted.
        /// </summary>
        public async Task submitUserRating()
        {
            if (!_review.Rating.HasValue)
            {
                hasNotSubmittedCourseRating = true;
                return;
            }
            await _userCourseApi.PostUserReview(userId, _courseId, _groupId, _review);
            hasPostedRating = true;
        }
        public void SetRating(int rating)
        {
            hasNotSubmittedCourseRating = false;
            _review.Rating = rating;
        }
        #endregion

        #region Logic
        /// <summary>
        /// A quiz or a question counts as seen only when an answer with its content id exists.
        /// Every other content type always counts as seen.
        /// </summary>
        private bool CheckIfVisited(ContentDto content)
        {
            if (content.ContentType == ContentType.Quiz)
            {
                return AnsweredQuizzes.Any(c => c.ContentId == content.ContentId);
            }
            else if (content.ContentType == ContentType.Question)
            {
                return AnsweredQuestions.Any(c => c.ContentId == content.ContentId);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the visited node list from the server's visited node ids. Ids not found in
        /// CourseContents are ignored. Returns the number of distinct visited nodes.
        /// </summary>
        private async Task<int> SetupVisitedNodesAsync()
        {
            // Visited node ids as stored on the server for this learner and course.
            IEnumerable<int> visitedNodeIds = await _userCourseApi.GetVisitedContent(userId, _courseId);

            var visitedList = new List<int>();

            if (visitedNodeIds != null)
            {
                // Ids missing from CourseContents are dropped. A node id is added once per content
                // that counts as seen, so a node with three plain contents is added three times. A
                // node whose contents are all unanswered quizzes or questions is not added.
                foreach (var nodeId in visitedNodeIds.Where(x => CourseContents.ContainsKey(x)))
                {
                    foreach (var content in
                        CourseContents[nodeId].ContentDtos.Where(x => CheckIfVisited(x))
                        )
                    {
                        visitedList.Add(nodeId);
                    }
                }
            }
            
            // Replaces any earlier service, so its visited list holds only the ids gathered here.
            CourseService = new CourseContentService(CourseContents, true, false);
            CourseService.Visited = visitedList.Distinct().ToList();
            return CourseService.Visited.Count;
        }
        #endregion
        private void createCourseNavLinks(string courseId, string nodeId, UserRole userRole) 
        {
            // Labels are localized keys. If two labels localize to the same text, the collection
            // initializer's Add throws ArgumentException.
            NavLinks = new Dictionary<string, string>
            {
                { _localizer["Statistics"], $"/courses/{courseId}/statistics/{_groupId}" },
                { _localizer["Chapters"], $"/course/{courseId}/node/{nodeId}/{_groupId}" },
                { _localizer["Sections overview"], $"/course/{courseId}/sections-overview/{_groupId}" },
                { _localizer["Tree View"], $"/course/{courseId}/tree-view/node/{_groupId}" }
            };
        }

        /// <summary>
        /// Fetches the survey questions for the localized value of the key "en". The results list
        /// is rebuilt with one entry per question, each starting at rating -1.
        /// UserEngagementSurveyResults must not be null here; InitializeViewModel sets it to an
        /// empty list.
        /// </summary>
        private async Task setupUserEngagementSurvey()
        {
            _userEngagementSurveyQuestions = await _userCourseApi.GetUserEngagementSurvey(_localizer.GetString("en"));

            UserEngagementSurveyResults.Clear();
            foreach (var question in _userEngagementSurveyQuestions)
            {
                UserEngagementSurveyResults.Add(new UserEngagementResultsInputModel()
                {
                    UserId = userId,
                    ContentId = _currentContentId,
                    CourseId = _courseId,
                    QuestionId = question.QuestionId,
                    Rating = -1
                });
            }
        }


        /// <summary>
        /// Full load for a course and group. It parses the route and claims, checks access, and may
        /// redirect to the before-course survey. It then loads the nodes, progress and review and
        /// selects the requested node. Every failure inside the try block becomes the generic Error
        /// text.
        /// </summary>
        public async Task InitializeViewModel(string courseId, string? groupId, string? nodeId, Task<AuthenticationState> authenticationState)
        {
            _showEndOfCoursePopup = false;
            // int.Parse runs before the try block, so a group id that is not a number throws to
            // the caller instead of setting Error.
            if (groupId != null)
                _groupId = int.Parse(groupId);
            else
                _groupId = null;

            // The loading flag is set before the awaits, so the page can show a loading state
            // while data is fetched. An error of an earlier course does not carry over.
            _isLoading = true;
            _error = null;
            var userIdClaim = (await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId");
            // int.Parse throws when the claim is missing. This also happens outside the try block.
            userId = int.Parse(userIdClaim?.Value);

            UserRole role;
            // The role claim is parsed case-insensitively. When parsing fails, role keeps the
            // enum's default value.
            Enum.TryParse((await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value, true, out role);
            userRole = role;

            try
            {
                _courseId = int.Parse(courseId);

                CurrentUserCourse = await _userCourseApi.GetRegisteredCourse(userId, _courseId, _groupId);
                _userEngagementSurveyQuestions = new List<UserEngagementSurveyDto>();
                _userEngagementSurveyResults = new List<UserEngagementResultsInputModel>();
                createCourseNavLinks(courseId, nodeId, userRole);
                AnsweredQuestions = await _questionAnswerApi.GetAllAnsweredQuestions(userId, _courseId);
                AnsweredQuizzes = await _quizAnswerApi.GetAllQuizzes(userId, _courseId);
                // Item1 tells whether access is allowed, and Item2 carries the message shown when
                // it is not.
                var userAllowedAccessValues = await _userCourseApi.GetUserAllowedAccess(userId, _courseId, _groupId);
                if (!userAllowedAccessValues.Item1)
                {
                    _error = userAllowedAccessValues.Item2;
                }
                else
                {
                    surveyBeforeId = await _surveyApi.GetSurveyId(int.Parse(courseId), "before");
                    // Only roles ordered at or below STUDENT must take the survey shown before the
                    // course, and only when such a survey exists.
                    bool surveyNotFilled = userRole <= UserRole.STUDENT && surveyBeforeId != 0;
                    if (surveyNotFilled)
                    {
                        var takenSurvey = await _surveyApi.GetTakenSurvey(surveyBeforeId, userId);
                        surveyNotFilled = takenSurvey == null;
                    }

                    if (surveyNotFilled)
                    {
                        // Leaving for the survey skips the rest of the load. CourseContents and
                        // CourseService keep whatever they held before.
                        _navigationManager.NavigateTo($"/survey/{surveyBeforeId}/{courseId}/before/{groupId}", false, false);
                    }
                    else
                    {
                        _userLang = await _courseAPI.GetDefaultCulture(int.Parse(courseId));

                        // Starts one above the period because ParametersSetViewModel decrements
                        // before testing. The first popup comes on the tenth node change; after
                        // each reset to 9, it comes on every ninth.
                        _engagementQuestionCountdown = _engagementQuestionPeriod + 1;

                        var userReview = await _userCourseApi.GetUserReview(userId, _courseId, _groupId);
                        // A review with a rating means the learner has already rated this course.
                        hasPostedRating = userReview.Rating.HasValue;

                        CourseContents = await _courseNodeApi.GetPublishedCourseNodes(_courseId, _userLang);

                        // Counts only nodes that have at least one published content.
                        _totalCount = CourseContents
                            .Where(x => x.Value.ContentDtos.Exists(y => y.PublishStatus == PublishStatusValues.Published))
                            .Distinct()
                            .Count();

                        // Also rebuilds CourseService, which the node selection below relies on.
                        _visitedCount = await SetupVisitedNodesAsync();

                        _percentageDone = (int)Math.Round(100.0 * _visitedCount / _totalCount);


                        // An unknown node id shows a toast and continues with no node selected.
                        if (nodeId != null && !CourseContents.ContainsKey(int.Parse(nodeId)))
                        {
                            ShowNotificationToast("Course does not contain node with id: " + nodeId, "error");
                            nodeId = null;
                        }
                        else if (nodeId == null)
                        {
                            // Without a node id the reader redirects to the course root node, in the
                            // same group. The new route then calls ParametersSetViewModel with that id.
                            _navigationManager.NavigateTo($"/course/{_courseId}/node/{CourseService.rootNode.CourseNodeId}/{_groupId}", false, false);
                        }
                        else
                        {
                            // Only this branch selects a node. In the other two, _currentNodeId
                            // keeps its previous value, which UpdateVisited then receives.
                            _currentNodeId = int.Parse(nodeId);
                            _selectedItemNode = CourseService.CourseNodeStack.Find(_currentNodeId);
                            setCurrentContent(_currentNodeId);
                        }

                        UpdateVisited(_currentNodeId);
                    }
                }

                // Runs even after an access denial or a survey redirect. Convert.ToInt32 turns a
                // null node id into 0.
                await GetCourseComments(userId, _courseId, Convert.ToInt32(nodeId), _currentContentId);
            }
            catch (Exception e)
            {
                // Logged with the exception, while the learner sees only the generic text.
                _logger.Error(e, "Failed to load course");

                _error = "Something went wrong";
            }

            _isLoading = false;
        }

        /// <summary>
        /// Called on each route change. A different course or group triggers the full
        /// InitializeViewModel. Otherwise it selects the requested node, refreshes the nav links
        /// and advances the engagement survey countdown.
        /// </summary>
        public async Task ParametersSetViewModel(string courseId, string? groupId, string? nodeId, Task<AuthenticationState> authenticationState)
        {
            if (groupId != null)
                _requestedGroupId = int.Parse(groupId);
            else
                _requestedGroupId = null;

            // On the first call _courseId is still 0, so any real course id triggers a full load.
            if (int.Parse(courseId) != _courseId || _requestedGroupId!=_groupId)
            {
                _groupId = _requestedGroupId;
                await InitializeViewModel(courseId, groupId, nodeId, authenticationState);
                return;
            }
            _isLoading = true;
            // After a load error, when the load went on to the survey, or for a node the course
            // does not hold, the node is neither selected nor counted by the engagement countdown.
            if (_error == null && CourseService != null && CourseContents.ContainsKey(int.Parse(nodeId)))
            {
                _currentNodeId = int.Parse(nodeId);
                _selectedItemNode = CourseService.CourseNodeStack.Find(_currentNodeId);
                setCurrentContent(_currentNodeId);
                createCourseNavLinks(courseId, nodeId, userRole);
                // Reaching 1 opens the popup, prepares a fresh result set and restarts the
                // countdown at the period.
                if (_engagementQuestionCountdown == 1)
                {
                    _engagementPopup = true;
                    await setupUserEngagementSurvey();
                    _engagementQuestionCountdown = _engagementQuestionPeriod;
                    foreach (UserEngagementResultsInputModel result in UserEngagementSurveyResults)
                    {
                        // Each result gets the time the popup opened.
                        result.LocalOpenTime = DateTime.Now;
                    }
                }
                else
                {
                    _engagementQuestionCountdown--;
                }
            }
            // Comments follow the node from the route and the current content id, whether or not
            // the node was selected above.
            await GetCourseComments(userId, _courseId,Convert.ToInt32(nodeId),_currentContentId);
            _isLoading = false;
        }

        public string GetCurrentCourseId()
        {
            return _courseId.ToString();
        }


        public async Task GetCourseComments(int userId, int courseId, int nodeId, int contentId)
        {
            // Written to the backing field, so the list is replaced without a change notification.
            _courseCommentsList = await _courseNodeApi.GetCourseComment(userId, courseId, nodeId, contentId);
        }

        public async Task AddCourseComment(string comment)
        {
            try
            {
                // CreateTime uses local time, unlike the UTC leave time recorded for visits.
                await _courseNodeApi.AddCourseComment(new CourseCommentInputModel()
                {
                    UserId = userId,
                    CourseId = _courseId,
                    NodeId = _currentNodeId,
                    ContentId = this._currentContentId,
                    Type = CommentType.Comment,
                    CreateTime = DateTime.Now,
                    Comment = comment
                });
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown, so the comment list is not
                // refreshed after a failure.
                Console.WriteLine(e);
                throw;
            }
            await GetCourseComments(userId, _courseId, _currentNodeId, _currentContentId);
        }

        public string GetCurrentContentId()
        {
            return _currentContentId.ToString();
        }

        public async Task<string> GetNodeName(int courseId, int nodeId)
        {
            // Fetched from the API rather than looked up in CourseContents.
            var courseNode = await _courseNodeApi.GetCourseNode(courseId, nodeId);
            return courseNode.Title;
        }

        public async Task<string> GetAnswerFromSemanticKernel(int courseId, int contentVariant, string query)
        {
            return await _semanticKernelApi.GetAnswer(courseId, contentVariant, query);
        }

        /// <summary>
        /// Maps the current variant to a level: Medium gives RECOMMENDED_LEVEL, Easy gives EASIER
        /// and Hard gives MORE_ADVANCED. Any other variant also gives RECOMMENDED_LEVEL.
        /// </summary>
        private DifficultyLevel GetCurrentDifficultyLevel()
        {
            if(_currentVariant == ContentVariantValues.Medium)
            {
                return DifficultyLevel.RECOMMENDED_LEVEL;
            }
            if (_currentVariant == ContentVariantValues.Easy)
            {
                return DifficultyLevel.EASIER;
            }
            if (_currentVariant == ContentVariantValues.Hard)
            {
                return DifficultyLevel.MORE_ADVANCED;
            }
            return DifficultyLevel.RECOMMENDED_LEVEL; 
        }

        /// <summary>
        /// Inverse of the level mapping, with Medium for any other level. Wimpy and Practice
        /// therefore round-trip to Medium: they map to RECOMMENDED_LEVEL, which maps back to
        /// Medium.
        /// </summary>
        private ContentVariantValues GetContentVariantFromDifficultyLevel(DifficultyLevel difficultyLevel)
        {
            if (DifficultyLevel.EASIER == difficultyLevel)
            {
                return ContentVariantValues.Easy;
            }
            if (DifficultyLevel.RECOMMENDED_LEVEL == difficultyLevel)
            {
                return ContentVariantValues.Medium;
            }
            if (DifficultyLevel.MORE_ADVANCED == difficultyLevel)
            {
                return ContentVariantValues.Hard;
            }
            return ContentVariantValues.Medium;
        }

        
        /// <summary>
        /// Each part is posted only when present, badges first. An exception from the badge call
        /// stops the points from being posted.
        /// </summary>
        public async Task SaveWidgetResults(SaveWidgetResultsModel saveWidgetResultsModel)
        {
            if (saveWidgetResultsModel.BadgeResults != null)
            {
                await _userApi.AddUserBadge(saveWidgetResultsModel.BadgeResults);
            }
            if (saveWidgetResultsModel.PointResults != null)
            {
                await _userApi.AddOrUpdateUserDetails(saveWidgetResultsModel.PointResults);
            }
        }
    }
}
