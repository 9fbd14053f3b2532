/*
 * Defines the state and actions behind a course list editor. It lists apiCourses and opens, edits,
 * exports, synchronizes and deletes them. Deletion goes through DeleteCourseModal, then
 * ConfirmDelete or CloseDeleteModal. With no access modifier the interface is internal.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared.Classes;

namespace BelraNo.Client.ViewModels.Interfaces;

interface ICourseEditorViewModel
{
    List<CourseDto> apiCourses { get; set; }
    FormValidationMessageType ValidationMessageType { get; set; }
    bool IsBusyWorking { get; set; }
    bool FileIsLoaded { get; set; }
    double MaxValue { get; set; }
    bool isImportingCourseContentsFromJson { get; set; }
    bool deleteModalShow { get; set; }
    double ProgressValue { get; set; }
    InputData data { get; set; }
    TelerikNotification UpdateCourseNotificationRef { get; set; }
    TelerikNotification ImportNotificationRef { get; set; }
    int courseId { get; set; }
    string getCourseImage(CourseDto course);
    Task goToCourse(int courseId);
    Task LoadFile(InputFileChangeEventArgs eventArgs);
    Task editCourse(CourseDto course);
    Task DeleteCourseModal(CourseDto course);
    /// <summary>
    /// Takes the re-render callback as an argument, where the creator view model stores it as a
    /// property.
    /// </summary>
    Task ExportCourse(int courseId, Action stateHasChanged);
    Task addCourse();
    Task ConfirmDelete();
    void CloseDeleteModal();
    Task InitializeViewModel(Task<AuthenticationState> authenticationState);
    /// <summary>
    /// contentVariant defaults to null, so callers may synchronize without naming a variant.
    /// </summary>
    Task SynchronizeCourse(int courseId, int? contentVariant = null);
}
