/*
 * Describes a course sections view model. It holds the caller's UserRole, a list of section items,
 * and course nodes in a dictionary with integer keys. It also holds navigation links, error and
 * loading state, and one navigation action that moves into a section.
 */
using Microsoft.AspNetCore.Components.Authorization;
using BelraNo.Client.ViewModels.Implementations;
using APIServices.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Marvin.Models.Dtos;
using Marvin.Models.Constants;

namespace BelraNo.Client.ViewModels.Interfaces
{
    internal interface ICourseSectionsViewModel
    {
        bool IsLoading { get; set; }
        string Error { get; set; }
        UserRole userRole {get; set;}
        List<SectionItem> sections {get; set;}
        /// <summary>
        /// Keyed by int, while every id in this interface's method parameters is passed as a
        /// string.
        /// </summary>
        Dictionary<int, CourseNodeDto> courseNodesDict {get; set;}
        Dictionary<string, string> NavLinks {get; set;}
        /// <summary>
        /// Takes a node id as a string and returns nothing, so any navigation it starts is not
        /// awaited by the caller.
        /// </summary>
        void navigateToFirstNodeInSection(string nodeId);
        Task InitializeViewModel(string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState);
        Task ParametersSetViewModel (string courseId, string groupId, string nodeId, Task<AuthenticationState> authenticationState);
    }
}
