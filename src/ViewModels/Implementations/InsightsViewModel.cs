/*
 * Backs a filtered, paged report. InitializeViewModel fills the groups, UpdateCourseList fills the
 * courses of a chosen group, AfterCourseUpdate fills the modules, quizzes and nodes of a chosen
 * course, and Generate fetches per-student rows for the chosen filters. The full result stays in
 * Data and one page of it in ViewData. The calls do not check one another, so each list keeps its
 * last contents until its own method runs again.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations
{
    /// <summary>
    /// Filter lists and paged per-student rows for the insights page. The groups are the ones the
    /// signed-in teacher teaches, as on the gradebook.
    /// </summary>
    public class InsightsViewModel : IInsightsViewModel
    {
        private readonly IReportingApi _reportingApi;
        private readonly UserInfoCache _userInfoCache;
        private readonly IGroupApi _groupApi;
        private readonly ICourseApi _courseApi;

        public InsightsViewModel(IReportingApi reportingApi, UserInfoCache userInfoCache, IGroupApi groupApi, ICourseApi courseApi)
        {
            _reportingApi = reportingApi;
            _userInfoCache = userInfoCache;
            _groupApi = groupApi;
            _courseApi = courseApi;
        }

        // Matches the grid's own page size, so the grid never pages within one view page.
        private const int pageSize = 20;

        public int PageCount { get; set; }
        public List<UserCourseDetail> ViewData { get; set; } = new();
        public List<UserCourseDetail> Data { get; set; } = new();
        public List<GroupDropDownDto> Groups { get; set; }
        public List<CourseDropDownDto> Courses { get; set; }
        public List<ModuleDropDownDto> Modules { get; set; }
        public List<QuizDropDownDto> Quizzes { get; set; }
        public List<NodeDropDownDto> Nodes { get; set; }

        public async Task InitializeViewModel()
        {
            // The user id comes from UserInfoCache, not from the authentication claims as in
            // ManageGroupViewModel.
            Groups = await _groupApi.GetGroupForTeacher((await _userInfoCache.GetUserInfo()).UserID);
        }

        public async Task UpdateCourseList(int groupId)
        {
            Courses = await _courseApi.GetCourseForGroup(groupId);
        }

        public async Task AfterCourseUpdate(int courseId)
        {
            // Three separate requests for the same course, awaited in turn.
            Modules = await _reportingApi.GetModulesForCourse(courseId);
            Quizzes = await _reportingApi.GetQuizzesForCourse(courseId);
            Nodes = await _reportingApi.GetNodesForCourse(courseId);
        }

        public async Task Generate(int groupId, int courseId, int nodeId, int quizId, int moduleId)
        {
            Data = await _reportingApi.GetUserCourseDetails(groupId, courseId, nodeId, quizId, moduleId);
            // Rounds up. For example, 45 rows give 2 full pages plus 1 for the 5 left over, so 3;
            // 40 rows give 2; no rows give 0.
            PageCount = (Data.Count / pageSize) + (Data.Count % pageSize == 0 ? 0 : 1);
            // Every new Generate shows the first page again.
            ViewData = Data.Take(pageSize).ToList();
        }

        public void ChangePage(int page, Action updateGridData)
        {
            // Pages count from 1. Page 3 skips 40 rows and takes up to 20; a page past the end
            // gives an empty list.
            ViewData = Data.Skip((page - 1) * pageSize).Take(pageSize).ToList();
            // Runs after ViewData is replaced, so the grid rebinds to the new slice.
            updateGridData();
        }
    }
}
