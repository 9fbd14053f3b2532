/*
 * Defines the state and actions of the course-reading view. Routed string ids for course, group
 * and node feed InitializeViewModel and ParametersSetViewModel. The view model then walks the
 * CourseContents node map with previous/next handlers, keyboard navigation and direct
 * NavigateToNode calls. It also tracks progress through VisitedCount, TotalCount and
 * PercentageDone. Adaptive difficulty is exposed as a current and a proposed level, with flags for
 * moving up, moving down or staying the same, and for already being at either end. Around the
 * content sit end-of-module and end-of-course popups, an engagement survey, star ratings,
 * comments, quiz and question answers, widget results and a chatbot query.
 */
using APIServices.Interfaces;
using Marvin.Models.Constants;
using Marvin.Models.InputModels;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Classes;

namespace BelraNo.Client.ViewModels.Interfaces;

internal interface ICourseNodesViewModel
{
    int ActiveTabIndex { get; set; }
    Dictionary<int, CourseNodeDto> CourseContents { get; set; }
    ContentDto CurrentContent { get; set; }
    int CurrentContentId { get; set; }
    List<ContentDto> CurrentContentList { get; set; }
    List<CourseCommentsDto> CourseComments { get; set; }
    int CurrentNodeId { get; set; }
    /// <summary>
    /// CurrentVariant is the only read-only member here, so callers change the variant only through
    /// the implementation.
    /// </summary>
    ContentVariantValues CurrentVariant { get; }
    DifficultyLevel CurrentDifficultyLevel { get; set; }
    DifficultyLevel ProposedDifficultyLevel { get; set; }
    bool LevelShouldGoUp { get; set; }
    bool LevelShouldGoDown { get; set; }
    bool LevelShouldStayTheSame { get; set; }
    bool IsAlreadyHighestLevel { get; set; }
    bool IsAlreadyLowestLevel { get; set; }
    List<ContentDto> CurrentVariantList { get; set; }
    UserCourseDto CurrentUserCourse { get; set; }
    string Error { get; set; }
    bool IsLoading { get; set; }
    int userId { get; set; }
    UserRole userRole { get; set; }
    TelerikNotification NotificationToast { get; set; }
    /// <summary>
    /// Holds a position in a linked list of int ids, which gives direct access to the neighbors
    /// before and after it.
    /// </summary>
    LinkedListNode<int> SelectedItemNode { get; set; }
    List<string> ReviewStars { get; set; }
    int surveyAfterId { get; set; }
    int VisitedCount { get; set; }
    int TotalCount { get; set; }
    int PercentageDone { get; set; }
    bool EngagementPopup { get; set; }
    bool ShowEndOfCoursePopup { get; set; }
    bool ShowEndOfModulePopup { get; set; }
    bool hasPostedRating { get; set; }
    bool hasNotSubmittedCourseRating { get; set; }
    bool HasNotAnsweredAllEngagementSurveyQuestionsWarning { get; set; }
    List<UserEngagementSurveyDto> UserEngagementSurveyQuestions { get; set; }
    List<UserEngagementResultsInputModel> UserEngagementSurveyResults { get; set; }
    CourseReview Review { get; set; }
    /// <summary>
    /// Typed as the concrete CourseContentService rather than an interface.
    /// </summary>
    CourseContentService CourseService { get; set; }
    Dictionary<string, string> NavLinks { get; set; }
    List<QuizAnswerDto> AnsweredQuizzes { get; set; }
    List<QuestionAnswerDto> AnsweredQuestions { get; set; }
    string EndOfModulePopupMessage { get; set; }
    Task PageCloseHandler();
    Task PreviousNodeButtonHandler();
    Task NextNodeButtonHandler();

    /// <summary>
    /// Receives the raw KeyboardEventArgs, so the implementation decides which keys move between
    /// nodes.
    /// </summary>
    Task
        CourseContentKeyboardNavigation(KeyboardEventArgs e);

    void NavigateToNode(int nextNodeId);
    void NavigateToNodeManage(int nextNodeId);
    void NavigateToSurveyAfterCourse();
    void NavigateToPage(string page);
    Task submitEngagementResults();
    Task doNotSubmitEngagementResults();
    /// <summary>
    /// Records one rating by position rather than by question id.
    /// </summary>
    void updateEngagementResult(int index, int rating);

    Task InitializeViewModel(string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState);
    Task ParametersSetViewModel(string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState);
    void setCurrentContent(int nodeId);
    /// <summary>
    /// A property placed among the methods; it belongs to the same contract as the others.
    /// </summary>
    string QuizGameUri { get; set; }
    void ShowNotificationToast(string text, string themeColor);
    Task submitUserRating();
    void SetRating(int rating);
    /// <summary>
    /// Returns the id as a string, matching the string ids the view model receives.
    /// </summary>
    string GetCurrentCourseId();
    /// <summary>
    /// contentId is the content of the node whose comments are fetched.
    /// </summary>
    Task GetCourseComments(int userId, int courseId, int nodeId, int contentId);
    Task AddCourseComment(string comment);
    string GetCurrentContentId();
    void AnswerQuiz(QuizAnswerDto quiz);
    void AnswerQuestion(QuestionAnswerDto question);
    Task<string> GetNodeName(int courseId, int nodeId);
    /// <summary>
    /// Same signature as the chatbot view model's method, keyed by course id and content variant.
    /// </summary>
    Task<string> GetAnswerFromSemanticKernel(int courseId, int contentVariant, string query);
    Task SaveWidgetResults(SaveWidgetResultsModel submitWidgetResultsModel);
}
