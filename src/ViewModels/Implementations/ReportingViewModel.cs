/*
 * Lets a teacher pick one of their groups, then one of that group's courses, and view per-student
 * quiz and engagement results for that pair, three rows per page. Calls are expected in order:
 * InitializeViewModel fills Groups, UpdateCourseList fills Courses for the chosen group,
 * AfterCourseUpdate loads and flattens the results, and ChangePage then slices the shared Data
 * list into ViewData.
 */
using Marvin.Models.Dtos;
using System.Dynamic;
using APIServices.Interfaces;
using System.Security.Claims;
using APIServices.Implementations;
using BelraNo.Client.ViewModels.Interfaces;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class ReportingViewModel : IReportingViewModel
    {

        private IReportingApi _reportingApi;
        private UserInfoCache _userInfoCache;
        private IGroupApi _groupApi;
        private ICourseApi _courseApi;

        public ReportingViewModel(IReportingApi reportingApi, UserInfoCache userInfoCache, IGroupApi groupApi, ICourseApi courseApi) 
        {
            _reportingApi = reportingApi;
            _userInfoCache = userInfoCache;
            _groupApi = groupApi;
            _courseApi = courseApi;
        }

        /// <summary>
        /// Rows per page, used both to count pages and to slice Data.
        /// </summary>
        private const int pageSize = 3;

        public int PageCount { get; set; }

        public List<object> ViewData { get; set; }
        public List<object> Data { get; set; } = new();

        public List<GroupDropDownDto> Groups { get; set; }
        public List<CourseDropDownDto> Courses { get; set; }
        public async Task AfterCourseUpdate(int groupId, int courseId) 
        {
            UserQuizEngagementResults = await _reportingApi.GetUserQuizEngagementsSp(groupId, courseId);
            Data = ConvertToDynamicObjects(UserQuizEngagementResults);
            // Ceiling division: 7 rows gives 2 + 1 = 3 pages, 6 rows gives 2, and no rows gives 0.
            PageCount = (Data.Count / pageSize) + (Data.Count % pageSize == 0 ? 0 : 1);
            // Shows page one right after a reload.
            ViewData = Data.Take(pageSize).ToList();
        }

        public async Task InitializeViewModel()
        {
            Groups = await _groupApi.GetGroupForTeacher((await _userInfoCache.GetUserInfo()).UserID);
        }

        public List<UserQuizEngagementResult> UserQuizEngagementResults { get; set; } = new();
        /// <summary>
        /// Each row gets Number and StudentName, then Quiz1/Engagement1, Quiz2/Engagement2 and so
        /// on in block order, so students with different block counts get different columns.
        /// </summary>
        public List<object> ConvertToDynamicObjects(List<UserQuizEngagementResult> data)
        {
            List<object> exp = new List<object>();
            foreach (UserQuizEngagementResult item in data)
            {
                dynamic expandoObj = new ExpandoObject();
                expandoObj.Number = item.OrderNumber;
                expandoObj.StudentName = item.DisplayName;
                for (int i = 0; i < item.QuizEnagementBlocks.Count; i++)
                {
                    ((IDictionary<String, Object>)expandoObj)[$"Quiz{i + 1}"] = item.QuizEnagementBlocks[i].Quiz;
                    ((IDictionary<String, Object>)expandoObj)[$"Engagement{i + 1}"] = item.QuizEnagementBlocks[i].Engagement;
                }
                exp.Add(expandoObj);
            }
            return exp;
        }

        public async Task UpdateCourseList(int groupId) 
        {
            Courses = await _courseApi.GetCourseForGroup(groupId);
        }

        public void ChangePage(int page)
        {
            // Pages are 1-based: page 2 skips 3 rows and shows rows 4 to 6; a page past the end
            // gives an empty list.
            ViewData = Data.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }
    }
}
