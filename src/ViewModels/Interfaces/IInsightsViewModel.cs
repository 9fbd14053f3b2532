/*
 * Describes an insights view model with filter dropdown lists for groups, courses, modules,
 * quizzes and nodes. It also holds two lists of UserCourseDetail, Data and ViewData, plus a page
 * count. A group id feeds UpdateCourseList, a course id feeds AfterCourseUpdate, and Generate
 * takes all five filter ids at once.
 */
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IInsightsViewModel
    {
        int PageCount { get; set; }
        List<UserCourseDetail> ViewData { get; set; }
        /// <summary>
        /// The only nullable list in this interface.
        /// </summary>
        List<GroupDropDownDto>? Groups { get; set; }
        List<UserCourseDetail> Data { get; set; }
        List<CourseDropDownDto> Courses { get; set; }
        List<ModuleDropDownDto> Modules { get; set; }
        List<QuizDropDownDto> Quizzes { get; set; }
        List<NodeDropDownDto> Nodes { get; set; }

        Task InitializeViewModel();
        Task Generate(int groupId, int courseId, int nodeId, int quizId, int moduleId);
        Task UpdateCourseList(int groupId);
        Task AfterCourseUpdate(int courseId);
        /// <summary>
        /// Takes an Action the caller supplies, so the grid refresh after a page change is handed
        /// in rather than awaited.
        /// </summary>
        void ChangePage(int page, Action updateGridData);
    }
}
