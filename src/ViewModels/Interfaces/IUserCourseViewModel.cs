/*
 * Declares the contract for a view model managing which users belong to a course: lists of users,
 * course memberships and courses, busy flags, initialization from the authentication state, and
 * create and delete of memberships by course id.
 */
using APIServices.Models;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Generic;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace BelraNo.Client.ViewModels.Interfaces 
{
    public interface IUserCourseViewModel
    {
        List<UserInfoDto> Users { get; set; }
        List<UserCourseDto> CourseUsers { get; set; }   
        List<CourseUser> UsersInCourse { get; set; }
        List<CourseDto> Courses { get; set;}
        bool isBusy { get; set; }
        bool isAddingNewUser { get; set; }
        Task InitializeViewModel(Task<AuthenticationState> authenticationState);
        Task DeleteCourseUser(int courseId, GridCommandEventArgs args);
        Task CreateCourseUser(int courseId, int userId);
    }
}
