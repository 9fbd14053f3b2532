/*
 * Declares what a course overview view model exposes: course node display items, navigation links
 * as string pairs, and error and loading flags. All of these are filled through two methods that
 * take the same course, group and node ids plus the authentication state.
 */
using APIServices.Models;
using Microsoft.AspNetCore.Components.Authorization;
using BelraNo.Client.ViewModels.Implementations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    internal interface ICourseOverviewViewModel
    {
        List<CourseNodesDisplay> CourseNodes { get; set; }

        Dictionary<string, string> NavLinks { get; set; }
        string Error { get; set; }
        bool IsLoading { get; set; }
        void goToManage(string route);
        Task InitializeViewModel(string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState);
        /// <summary>
        /// Has the same signature as InitializeViewModel. The ids arrive as strings, so converting
        /// them to numbers, where needed, is left to the implementation.
        /// </summary>
        Task ParametersSetViewModel (string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState);
    }
}
