/*
 * Defines the data a course statistics page shows: completion percentage, question totals with
 * answered and correct counts, badges and user details. CourseChapters maps each chapter node to a
 * pair of ints whose meaning is left to the implementation. Initialization and parameter updates
 * both take the route's course and group ids as strings.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;

namespace BelraNo.Client.ViewModels.Interfaces;

public interface ICourseStatisticsViewModel
{
    bool IsLoading { get; set; }
    string Error { get; set; }
    int PercentageDone { get; set; }
    int TotalQuestions { get; set; }
    int answeredQuestions { get; set; }
    int totalCorrect { get; set; }
    UserCourseDto UserCourseDto { get; set; }
    Dictionary<CourseNodeDto, Tuple<int, int>> CourseChapters { get; set; }
    List<UserBadgeDto> Badges { get; set; }
    UserDetailsDto UserDetailsDto { get; set; }

    void startCourse();
    /// <summary>
    /// Returns a double, so the implementation can return a fractional value.
    /// </summary>
    double calculateCorrectValue();
    void NavigateToNode(int nodeId);
    Task InitializeViewModel(string courseId, string groupId, Task<AuthenticationState> authenticationState);
    Task ParametersSetViewModel(string courseId, string groupId, Task<AuthenticationState> authenticationState);
}
