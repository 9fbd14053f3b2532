/*
 * Loads a user's progress in one course for a statistics page and lets the user start or resume
 * that course. InitializeViewModel does the load. It parses the route values and claims, checks
 * access, and fetches the published node tree, the quiz and question answers, the user details and
 * the badges. From these it derives per-chapter and overall progress and the quiz scores, held in
 * fields the page binds to. ParametersSetViewModel reruns that load only when the course or group
 * changes. startCourse and NavigateToNode record a root visit and start a session before
 * navigating, and both need the data that InitializeViewModel loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using APIServices.Implementations;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using BelraNo.Client.ViewModels.Interfaces;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Serilog;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class CourseStatisticsViewModel : ObservableObject, ICourseStatisticsViewModel
    {
        private static readonly ILogger _logger = Log.ForContext<CourseStatistics>();
        private readonly ICourseNodeApi _courseNodeApi;
        private readonly IUserCourseApi _userCourseApi;
        private readonly IQuizAnswerApi _quizAnswerApi;
        private readonly IQuestionAnswerApi _questionAnswerApi;
        private readonly NavigationManager _navigationManager;
        private readonly IUserApi _userApi;
        private readonly IStringLocalizer<CourseStatistics> _localizer;
        private readonly UserInfoCache _userInfoCache;
        private readonly ICourseUsersApi _courseUsersApi;
        private readonly ICourseApi _courseAPI;
        /// <summary>
        /// Course and group from the route. ParametersSetViewModel compares them with the new route
        /// values to decide whether to reload.
        /// </summary>
        private int _courseId;
        private int? _groupId;
        /// <summary>
        /// Group from the latest route. It is only compared with _groupId and is not used for
        /// loading.
        /// </summary>
        private int? _requestedGroupId;
        private int _rootNodeId;
        private int userId;
        private UserRole userRole;
        private bool _isLoading;
        private string _error;    
        private int _percentageDone;        
        /// <summary>
        /// Shared target node. calculateProgress sets it from the last visited node, and
        /// startCourse overwrites it with the first chapter before navigating.
        /// </summary>
        private int _lastNodeId;
        private UserCourseDto _userCourseDto;
        /// <summary>
        /// Published nodes keyed by CourseNodeId. The tree is walked through each node's Parent and
        /// Children ids.
        /// </summary>
        private Dictionary<int, CourseNodeDto> publishedCourseContents;
        /// <summary>
        /// For each chapter, a pair of (visited, total) node counts over its subtree, filled by
        /// calculateProgress.
        /// </summary>
        private Dictionary<CourseNodeDto, Tuple<int, int>> _courseChapters;
        private List<UserBadgeDto> _userBadges;
        private UserDetailsDto _userDetailsDto;

        public CourseStatisticsViewModel(ICourseNodeApi courseNodeApi, IUserCourseApi userCourseApi, NavigationManager navigationManager, IStringLocalizer<CourseStatistics> localizer, IQuizAnswerApi quizAnswerApi, IQuestionAnswerApi questionAnswerApi, UserInfoCache userInfoCache, ICourseUsersApi courseUsersApi, IUserApi userApi, ICourseApi courseApi)
        {
            _courseNodeApi = courseNodeApi;
            _navigationManager = navigationManager;
            _userCourseApi = userCourseApi;
            _localizer = localizer;
            _quizAnswerApi = quizAnswerApi;
            _questionAnswerApi = questionAnswerApi;
            _userInfoCache = userInfoCache;
            _courseUsersApi = courseUsersApi;
            _courseAPI = courseApi;
            _userApi = userApi;
        }

        public int TotalQuestions { get; set; }    
        /// <summary>
        /// Number of distinct quiz contents the user has answered. totalCorrect counts those with
        /// at least one correct answer. Both are set by getAnsweredQuizzesFromUser.
        /// </summary>
        public int answeredQuestions { get; set; }        
        public int totalCorrect { get; set; }   
        /// <summary>
        /// Answer lists loaded by InitializeViewModel before calculateProgress and the quiz counts
        /// read them.
        /// </summary>
        private List<QuizAnswerDto> _quizzes { get; set; }    
        private List<QuestionAnswerDto> _questions { get; set; }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public string Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }

        // Percentage of nodes the user has visited for current course
        public int PercentageDone
        {
            get => _percentageDone;
            set => SetProperty(ref _percentageDone, value);
        }

        // Only the User course for current course
        public UserCourseDto UserCourseDto
        {
            get => _userCourseDto;
            set => SetProperty(ref _userCourseDto, value);
        }

        // All available content for the current course
        public Dictionary<int, CourseNodeDto> PublishedCourseContents
        {
            get => publishedCourseContents;
            set => SetProperty(ref publishedCourseContents, value);
        }
        
        // All chapters for the current course for the users progress
        public Dictionary<CourseNodeDto, Tuple<int, int>> CourseChapters
        {
            get => _courseChapters;
            set => SetProperty(ref _courseChapters, value);
        }

        // All badges for the user in the current course
        public List<UserBadgeDto> Badges
        {
            get => _userBadges;
            set => SetProperty(ref _userBadges, value);
        }
        
        public UserDetailsDto UserDetailsDto
        {
            get => _userDetailsDto;
            set => SetProperty(ref _userDetailsDto, value);
        }

        private async Task GetQuizWidgetDetails()
        {
        }
        

        /// <summary>
        /// async void, so callers cannot await it or catch its exceptions. If no node has the root
        /// as parent, _lastNodeId becomes 0 and the URL points at node 0.
        /// </summary>
        public async void startCourse()
        {
            await SetRootNode();
            await StartSession();
            _lastNodeId = publishedCourseContents
                .Where(x => x.Value.Parent ==
                            _rootNodeId)                    // Get all chapters of the course (with root as parent)
                .Select(y => y.Value.CourseNodeId).FirstOrDefault(); // Get CourseNodeId for the first chapter of the course
            _navigationManager.NavigateTo($"/course/{_courseId}/node/{_lastNodeId}/{_groupId}", false);
        }

        /// <summary>
        /// Counts a node plus every descendant. Example: a chapter with two leaf children gives 1 +
        /// 1 + 1 = 3. Every child id must be a key of the dictionary, or the lookup throws.
        /// </summary>
        private int countTotalNodes(int parent, Dictionary<int, CourseNodeDto> publishedCourseContents) // Calculates the number of nodes that the course has
        {
            int counter = 1;
            foreach (int childId in publishedCourseContents[parent].Children)
            {
                counter += countTotalNodes(childId, publishedCourseContents);
            }
            return counter;
        }

        /// <summary>
        /// Example: chapter 10 has children 11 and 12, and the visited list is [10, 12]. That gives
        /// 1 + 0 + 1 = 2.
        /// </summary>
        private int countVisitedNodes(int parent, Dictionary<int, CourseNodeDto> publishedCourseContents, List<int> visitedCourseNodes)
        // Counts the number of nodes the user has visited (Including the root node) in course for a given node
        {

            int counter = visitedCourseNodes.Contains(parent) == true ? 1 : 0;          // counter = 1 if the root has been visited else 0
            if (publishedCourseContents[parent].Children.Count == 0) return counter;    // If there's no children of this node, return counter
            foreach (var childId in publishedCourseContents[parent].Children)           // For node in children
            {                                                                           // count_nodes(node)
                counter += countVisitedNodes(childId, publishedCourseContents, visitedCourseNodes);     // counter += count_nodes(node)
            }
            return counter;
        }

        /// <summary>
        /// Task.Delay(0) is already completed, so this runs synchronously over _quizzes. Example:
        /// answers for contents 7, 7 and 9, where one answer to 7 is correct, give totalCorrect 1
        /// and answeredQuestions 2.
        /// </summary>
        public async Task getAnsweredQuizzesFromUser()
        {
                    
            await Task.Delay(0);

            // Calculate all distincts questions that have at least one correct answer
            totalCorrect = _quizzes
                .Where(qu => qu.CorrectAnswer)
                .GroupBy(c => c.ContentId)
                .Count();
 
            // Calculate all distinct questions that the user has answered
            answeredQuestions = _quizzes
                .GroupBy(c => c.ContentId)
                .Count();
        }
        
        public async Task getTotalQuizzesFromCourse()
        {
            TotalQuestions = await _quizAnswerApi.getTotalQuizCount(_courseId);
        }


        /// <summary>
        /// Percentage of answered quiz contents that have a correct answer, rounded to two
        /// decimals. Example: 3 correct of 4 answered gives 75. With nothing answered it returns
        /// 100 instead of dividing by zero.
        /// </summary>
        public double calculateCorrectValue()
        {
            if (answeredQuestions == 0) return 100;
            return Math.Round(((double)totalCorrect / answeredQuestions) * 100, 2);
        }        
            
        /// <summary>
        /// Needs _quizzes, _questions and a fresh _courseChapters from InitializeViewModel, because
        /// it appends to that dictionary.
        /// </summary>
        public async Task calculateProgress(List<CourseNodeDto> courseChapterNodes, Dictionary<int, CourseNodeDto> publishedCourseContents) {

            List<int> visitedCourseNodes = await _userCourseApi.GetVisitedContent(userId, _courseId);
            int? userLastVisitedContent = await _userCourseApi.GetLastVisitedContent(userId, _courseId);
            // With no recorded last visit, it falls back to the parent of the first chapter, which
            // is the root. First throws when the course has no chapters.
            _lastNodeId = userLastVisitedContent ?? courseChapterNodes.First().Parent.Value;
            List<int> visitedActivities = new List<int>();
            
            /*
             Get all nodes the user has visited that are published, and drop the user's
             quizzes and questions that are unanswered.
             Calculate percentage done from that
             */
            // Stage 1:
            // Keep only visited nodes that are published
            List<int> validNodesVisited = visitedCourseNodes.Where(node => publishedCourseContents.ContainsKey(node)).ToList();

            if(visitedCourseNodes != null)
            {
                // Stage 2:
                // Filter out unanswered quizzes and questions
                foreach(var nodeId in validNodesVisited)
                {
                    // A node's kind is judged by its first content only. A node with an empty
                    // ContentDtos list throws here.
                    ContentDto firstContent = publishedCourseContents[nodeId].ContentDtos[0];
                    if (firstContent.ContentType == ContentType.Question)
                    {
                        // A question or quiz node counts only once the user has an answer for that
                        // content. Every other node type counts just by being visited.
                        if (_questions.Find(c => c.ContentId == firstContent.ContentId) != null)
                        {
                            visitedActivities.Add(nodeId);
                        }
                    }
                    else if (firstContent.ContentType == ContentType.Quiz)
                    {
                        if (_quizzes.Find(c => c.ContentId == firstContent.ContentId) != null) // If we find the node visited in the quizzes that the user has answered
                        {                                                                    // then we add the course node Id to the visited list
                            visitedActivities.Add(nodeId);
                        }
                    }
                    else
                    {
                        visitedActivities.Add(nodeId);
                    }
                }
            }

            // Stage 3:
            // We now have the correct number of nodes, calculate the course done for each chapter of the course.
            foreach (CourseNodeDto courseNode in courseChapterNodes)
            {
                // Each chapter's pair covers its whole subtree, with the chapter node itself
                // included.
                int totalNodes = countTotalNodes(courseNode.CourseNodeId, publishedCourseContents);
                int visitedNodes = countVisitedNodes(courseNode.CourseNodeId, publishedCourseContents, visitedActivities);
                _courseChapters.Add(courseNode, new Tuple<int, int>(visitedNodes, totalNodes));
            }

            // Calculate the chapter percentage.
            int totalPublishedNodes = publishedCourseContents.Count;
            // The denominator is every published node, the root included. The numerator is only
            // the qualifying visits. Example: 7 of 20 gives round(700 / 20.0) = 35.
            int totalActivitiesVisited = visitedActivities.Count;

            // Assigns the backing field rather than the property. The page picks the value up with
            // the IsLoading change at the end of the load.
            _percentageDone = (int)Math.Round((double)(100 * totalActivitiesVisited) / totalPublishedNodes);
        }

        /// <summary>
        /// Runs in two phases. A parsing failure ends the load with Error set. Failures after the
        /// access check are only logged and keep whatever was loaded so far.
        /// </summary>
        public async Task InitializeViewModel(string courseId, string groupId, Task<AuthenticationState> authenticationState)
        {
            try {
                // When this page has not been loaded yet. An error of an earlier course does not
                // carry over.
                _isLoading = true;
                _error = null;
                _courseId = int.Parse(courseId);
                // A missing group stays null. A non-numeric id throws into the catch below.
                _groupId = groupId != null ? int.Parse(groupId) : null;
                AuthenticationState authState = await authenticationState;
                // Throws if the user-id claim is missing. The catch below then ends the load with
                // an error.
                userId = int.Parse(authState.User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId").Value);
                // An unparsable role leaves userRole at its default. A missing role claim throws,
                // like a missing user-id claim.
                Enum.TryParse((await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole").Value, true, out userRole);
                // Fresh collections, so a reload does not add chapters or badges on top of an
                // earlier course.
                _courseChapters = new Dictionary<CourseNodeDto, Tuple<int, int>>();
                _userBadges = new List<UserBadgeDto>();
                _userDetailsDto = new UserDetailsDto();
            } catch (Exception ex) {
                _logger.Error(ex.Message);
                Console.WriteLine(ex.Message);
                _error = "Something went wrong";
                IsLoading = false;
                return;
            }

            try {
                // Check if we can view this page
                var userAllowedAccess = await _userCourseApi.GetUserAllowedAccess(userId, _courseId, _groupId);
                if (!userAllowedAccess.Item1)
                {
                    _error = userAllowedAccess.Item2;
                    IsLoading = false;
                    return;
                }

                _userCourseDto = await _userCourseApi.GetRegisteredCourse(userId, _courseId, _groupId);
                // Nodes are fetched in the course's default culture, which is looked up first.
                publishedCourseContents = await _courseNodeApi.GetPublishedCourseNodes(_courseId, await _courseAPI.GetDefaultCulture(int.Parse(courseId)));
                Console.WriteLine("Getting root node");
                // FirstOrDefault yields 0 when every node has a parent.
                _rootNodeId = publishedCourseContents
                    .Where(x => x.Value.Parent == null)                // Get the root of the course
                    .Select(y => y.Value.CourseNodeId).FirstOrDefault(); // Get CourseNodeId for the root of the course
                Console.WriteLine("Getting course chapters");
                // Only chapters from root node
                List<CourseNodeDto> courseChapterNodes = publishedCourseContents
                    .Where(x => x.Value.Parent == _rootNodeId) // Get all chapters of the course
                    .Select(y => y.Value).ToList();

                // Both answer lists must be loaded before calculateProgress and
                // getAnsweredQuizzesFromUser, which read them.
                _quizzes= await _quizAnswerApi.GetAllQuizzes(userId, _courseId);
                _questions = await _questionAnswerApi.GetAllAnsweredQuestions(userId, _courseId);

                // Compute progress percentage & get user info for the cards
                Console.WriteLine("Getting visited nodes");
                await calculateProgress(courseChapterNodes, publishedCourseContents); 
                Console.WriteLine("Getting answered quizzes");
                await getAnsweredQuizzesFromUser();
                Console.WriteLine("Getting total quizzes");
                await getTotalQuizzesFromCourse();
                _userDetailsDto = await _userApi.GetUserDetails(userId);
                _userBadges = await _userApi.GetUserBadges(userId);
            }
            catch (Exception ex) {
                // Errors here are only logged. Error stays null, and the page shows whatever was
                // loaded once IsLoading clears.
                _logger.Error(ex.Message);
            }
            // Set through the property so the page is notified. The fields written above without
            // SetProperty become visible with this change.
            IsLoading = false;
        }

        public async Task ParametersSetViewModel(string courseId, string groupId, Task<AuthenticationState> authenticationState)
        {
            // Example: moving from group 3 to no group reloads the data even for the same course.
            _requestedGroupId = groupId != null ? int.Parse(groupId) : null;

            if (int.Parse(courseId) == _courseId && _requestedGroupId == _groupId) return;

            //Clears cached data when navigating to another course
            _userCourseDto = null;
            // _userCourseDto is cleared first so the registration of the previous course is not
            // reused.
            await InitializeViewModel(courseId, groupId, authenticationState);
        }

        /// <summary>
        /// async void, like startCourse. It follows the same order: root visit, then session, then
        /// navigation to the chosen node with the current group.
        /// </summary>
        public async void NavigateToNode(int nodeId)
        {
            await SetRootNode();
            await StartSession();
            _navigationManager.NavigateTo($"/course/{_courseId}/node/{nodeId}/{_groupId}", false);
        }

        /// <summary>
        /// Records a visit to the root node with equal visit and leave times.
        /// publishedCourseContents must contain _rootNodeId, so a completed InitializeViewModel is
        /// needed first.
        /// </summary>
        private async Task SetRootNode() 
        {
            CourseNodeDto rootNode = publishedCourseContents[_rootNodeId];
            var variant = ContentVariantValues.Original;
            int contentId;
            ContentDto dto = new ContentDto();
            // Prefers the first published content of the root, then the first unpublished one.
            // With neither, dto keeps the object created above.
            if (rootNode.ContentDtos.Exists(x => x.PublishStatus == PublishStatusValues.Published))
            {
                dto = rootNode.ContentDtos.Find(x => x.PublishStatus == PublishStatusValues.Published);
            }
            else if (rootNode.ContentDtos.Exists(x => x.PublishStatus == PublishStatusValues.Unpublished))
            {
                dto = rootNode.ContentDtos.Find(x => x.PublishStatus == PublishStatusValues.Unpublished);
            }

            if (dto != null)
            {
                variant = dto.ContentVariant;
                contentId = dto.ContentId;
            }
            else
            {
                contentId = -1;
                variant = ContentVariantValues.Original;
            }

            UserNodeVisitInputModel inputModel = new UserNodeVisitInputModel
            {
                UserId = userId,
                CourseId = _courseId,
                NodeId = _rootNodeId,
                ContentId = contentId,
                VariantId = (int)variant,
                VisitTime = DateTime.UtcNow,
                LeaveTime = DateTime.UtcNow,
                GroupId = _groupId
            };
            await _userCourseApi.SetVisitDuration(inputModel);
        }

        /// <summary>
        /// Reads the registration from _userCourseDto. InitializeViewModel loads it, and
        /// ParametersSetViewModel clears it before reloading.
        /// </summary>
        private async Task StartSession()
        {
            await _userInfoCache.StartSession(userId, new UserSessionInputModel
            {
                RegistrationGuid = _userCourseDto.RegistrationGuid,
                UserCourseId = _userCourseDto.Id
            });
        }
    }
}
