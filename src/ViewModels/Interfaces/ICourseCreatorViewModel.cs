/*
 * Defines the state and actions behind a course creation view. These cover loading a course from a
 * file, with ProgressValue measured against MaxValue and import and update notifications, and
 * managing course images through upload, insert, crop and delete. It also covers creating a course
 * for the user or for an organization, picked among Organizations with currentOrgId and userRole.
 * InitializeViewModel and SetParameters take the same arguments: the course id as a string and the
 * pending authentication state.
 */
using Marvin.Models.Constants;
using Marvin.Models.InputModels;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared.Classes;

namespace BelraNo.Client.ViewModels.Interfaces;

public interface ICourseCreatorViewModel
{
    List<LanguageDto> Languages { get; set; }
    bool CropImageModalShow { get; set; }
    bool FileIsLoaded { get; set; }
    bool isAddImagesVisible { get; set; }
    bool IsBusyWorking { get; set; }
    double ProgressValue { get; set; }
    /// <summary>
    /// Held as a settable Action, so the component can hand its re-render callback to the view
    /// model.
    /// </summary>
    Action StateHasChanged { get; set; }
    bool isImportingCourseContentsFromJson { get; set; }
    InputData data { get; set; }
    int courseId { get; set; }
    double MaxValue { get; set; }
    bool confirmCourseCreation { get; set; }
    int currentOrgId { get; set; }
    UserRole userRole { get; set; }
    string UserOrgName { get; set; }
    List<OrganizationDto> Organizations { get; set; }
    List<CourseBlobPathDto> courseContentImages { get; set; }
    TelerikNotification ImportNotificationRef { get; set; }
    TelerikNotification UpdateCourseNotificationRef { get; set; }

    Task LoadFile(InputFileChangeEventArgs eventArgs);
    Task insertImage();
    Task addNewCourse();
    void goBack();
    void goToCourse();
    Task addNewOrgCourse();
    void addImage(string imgUrl);
    Task uploadCourseImage(InputFileChangeEventArgs e);
    Task InitializeViewModel(string courseId, Task<AuthenticationState> authenticationState);
    Task SetParameters(string courseId, Task<AuthenticationState> authenticationState);
    /// <summary>
    /// Takes the image as a base64 string rather than a file event, unlike uploadCourseImage.
    /// </summary>
    Task Upload(string imageBase64);
    /// <summary>
    /// Identifies the image by course id plus blob path.
    /// </summary>
    Task DeleteCourseImage(int courseId, string blobPath);
}
