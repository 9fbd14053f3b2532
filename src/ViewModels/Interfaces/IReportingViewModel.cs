/*
 * Describes a reporting view model. It holds group and course dropdown lists, quiz engagement
 * results, and two untyped object lists, Data and ViewData, with a page count.
 * ConvertToDynamicObjects turns the typed results into those object lists.
 */
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Implementations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IReportingViewModel
    {
        int PageCount { get; set; }
        List<object> ViewData { get; set; }
        List<GroupDropDownDto>? Groups { get; set; }
        List<CourseDropDownDto> Courses { get; set; }
        List<object> Data { get; set; }

        List<UserQuizEngagementResult> UserQuizEngagementResults { get; set; }
        /// <summary>
        /// Returns List&lt;object&gt;, the same element type as Data and ViewData, so its output
        /// can be stored in either.
        /// </summary>
        List<object> ConvertToDynamicObjects(List<UserQuizEngagementResult> data);

        Task UpdateCourseList(int groupId);

        Task InitializeViewModel();

        /// <summary>
        /// Takes both the group id and the course id, where the matching insights method takes only
        /// the course id.
        /// </summary>
        Task AfterCourseUpdate(int groupId, int courseId);

        /// <summary>
        /// Takes only the page number, with no refresh callback as in the insights version.
        /// </summary>
        void ChangePage(int page);
    }
}
