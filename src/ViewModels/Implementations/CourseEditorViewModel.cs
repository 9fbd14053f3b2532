/*
 * Backs the course list and management page. It loads the courses a signed-in user may see
 * according to a role claim, and puts edit, delete and manage navigation behind a per-course
 * access check on the course API. It also exports a course as a zip download. The export fetches
 * every node of the course, rewrites image sources in each content's SecondColumn HTML to bare
 * file names, serializes the nodes to indented JSON, adds each blob image under an images folder,
 * and hands the archive to a browser-side download function. Export progress and cancellation are
 * shared with the view through ProgressValue, IsBusyWorking and a state-changed callback from the
 * component.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.ViewModels.Interfaces;
using System.Net.Http;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.Extensions.Primitives;
using System.IO.Compression;
using Microsoft.AspNetCore.Components.Authorization;
using System.Threading.Tasks;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Classes;
using Cropper.Blazor.Extensions;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Text.RegularExpressions;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class CourseEditorViewModel : ICourseEditorViewModel
    {
        public bool isImportingCourseContentsFromJson { get; set; }
        public List<CourseDto> apiCourses { get; set; } = new List<CourseDto>();
        public bool deleteModalShow { get; set; } = false;
        public CourseDto CourseDelete { get; set; } = new CourseDto();
        public int courseId { get; set; }
        public TelerikNotification UpdateCourseNotificationRef { get; set; }
        public TelerikNotification ImportNotificationRef { get; set; }
        public bool ValidSubmit { get; set; }
        public CourseDto Course { get; set; } = new CourseDto();
        /// <summary>
        /// Starts with the same fallback image that getCourseImage returns for courses that have no
        /// image of their own.
        /// </summary>
        public InputData data { get; set; } = new InputData() { CourseImageUrl = "https://storage.example/courseblobs/c-1/geometryshapes-stock.jpg" };
        public double MaxValue { get; set; } = 100;

        public FormValidationMessageType ValidationMessageType { get; set; } = FormValidationMessageType.None;

        public List<CourseBlobPathDto> courseContentImages { get; set; } = new List<CourseBlobPathDto> { };

        private readonly ICourseNodeApi _courseNodeAPI;
        private readonly ICourseApi _courseAPI;
        private readonly IBlobStorageApi _blobStorageApi;
        private readonly IUserCourseApi _userCourseApi;
        private readonly NavigationManager _navigationManager;
        private readonly IUserApi _userApi;
        private readonly UserInfoCache _userInfoCache;
        private readonly ISemanticKernelApi _semanticKernelApi;
        private readonly IJSRuntime _js;
        private readonly IStringLocalizer<UserCourseEditor> _localizer;

        /// <summary>
        /// The string form of this root is removed from full image URLs to get a path relative to
        /// it. The last segment of that path is the file name used inside the zip and in the
        /// exported JSON.
        /// </summary>
        private readonly Uri _serviceUri = new Uri("https://storage.example/courseblobs/");
        private readonly int _maxFileSize = 1024 * 1024 * 60; // 60mb
        /// <summary>
        /// Set by LoadFile; only the browser file reference is kept, and nothing is read from it in
        /// this class.
        /// </summary>
        private IBrowserFile file;
        public List<FormValidationMessageType> ValidationMessageTypes { get; set; } = new List<FormValidationMessageType>() { FormValidationMessageType.Inline, FormValidationMessageType.Tooltip, FormValidationMessageType.None };
        public CourseEditorViewModel(ICourseNodeApi courseNodeApi, ICourseApi courseApi, IBlobStorageApi blobStorageApi, IUserCourseApi userCourseApi, IJSRuntime js, 
        IStringLocalizer<UserCourseEditor> localizer, NavigationManager navigationManager, IUserApi userApi, UserInfoCache userInfoCache,
        ISemanticKernelApi semanticKernelApi)
        {
            _courseNodeAPI = courseNodeApi;
            _courseAPI = courseApi;
            _blobStorageApi = blobStorageApi;
            _userCourseApi = userCourseApi;
            _userInfoCache = userInfoCache;
            _semanticKernelApi = semanticKernelApi;
            _userApi = userApi;
            _js = js;
            _localizer = localizer;
            _navigationManager = navigationManager;
        }
        private bool IsLoading { get; set; }
        /// <summary>
        /// Asks the course API whether the cached current user may access the course before
        /// navigating to its manage page; on denial only an error toast is shown.
        /// </summary>
        public async Task editCourse(CourseDto course)
        {
            UserInfoDto userInfo = await _userInfoCache.GetUserInfo();
            if (await isAccess(userInfo.UserID, course.CourseId))
            {
                _navigationManager.NavigateTo($"Manage/Courses/{course.CourseId}", false, false);
                await Task.Delay(0);
            }
            else
            {
                ShowNotificationToast("You do not have access to edit the course, please request access from Supervisor", "error");
            }

        }
        async Task<bool> isAccess(int userId, int courseId)
        {
            return await _courseAPI.isAccess(userId, courseId);
        }

        public async Task addCourse()
        {
            _navigationManager.NavigateTo("/Manage/Courses", false, false);
            await Task.Delay(0);
        }
        public bool FileIsLoaded { get; set; }
        /// <summary>
        /// FileIsLoaded goes false first and true only after the new file reference is stored, so
        /// it never reports a file that has not been captured yet.
        /// </summary>
        public async Task LoadFile(InputFileChangeEventArgs eventArgs)
        {
            FileIsLoaded = false;
            await Task.Delay(0);
            file = eventArgs.File;
            FileIsLoaded = true;
        }
        public bool IsBusyWorking { get; set; }
        public double ProgressValue { get; set; }

        /// <summary>
        /// The JSON goes in first, then images are downloaded one at a time. Setting IsBusyWorking
        /// to false from outside stops the loop at the next image and returns without producing any
        /// download.
        /// </summary>
        public async Task ExportCourse(int courseId, Action stateHasChanged)
        {
            ProgressValue = 0;
            IsBusyWorking = true;
            List<CourseBlobPathDto> blobList = await _blobStorageApi.GetCourseBlobPathDtos(courseId);
            Dictionary<int, CourseNodeDto> courseContent = await _courseNodeAPI.GetAllCourseNodes(courseId);
            List<CourseNodeDto> nodes = DictToList(courseContent);
            // The node DTOs are changed in place, so the serialized JSON refers to images only by
            // file name, matching the entries placed under images/ in the archive.
            var updatedBlobPathNodes = UpdateBlobPaths(nodes);
            string serializedJson = JsonConvert.SerializeObject(updatedBlobPathNodes, Newtonsoft.Json.Formatting.Indented);
            byte[] jsonAsBytes = System.Text.Encoding.UTF8.GetBytes(serializedJson);
            // For course 42 this gives c_42 followed by the local date formatted as _yyMMdd, then
            // .json; the zip below uses the same stem.
            string jsonFileName = "c_" + courseId.ToString() + DateTime.Now.ToString("_yyMMdd") + ".json";

            using (var zipMS = new MemoryStream())
            {
                // leaveOpen is true so zipMS survives the archive's disposal. The archive must be
                // disposed first so its directory is written before the stream is rewound and
                // copied out.
                using (var zipArchive = new ZipArchive(zipMS, ZipArchiveMode.Create, true))
                {
                    InsertFileToZip(zipArchive, jsonFileName, jsonAsBytes);

                    double downloaded = 0;
                    // Progress is reported before each image, with downloaded counting from 0.
                    // With 5 images, total is 4 and the bar reads 0, 25, 50, 75 and 100 percent.
                    // With one image, total is 0 and UpdateProgressBar leaves the bar as it was.
                    double total = blobList.Count - 1;
                    foreach (var blobImagePath in blobList)
                    {
                        if(IsBusyWorking == false)
                        {
                            return;
                        }
                        UpdateProgressBar(downloaded++, total, stateHasChanged);
                        var relativePath = blobImagePath.BlobPath.Replace(_serviceUri.ToString(), "");
                        // A blob at c12/img/a.png below the service root gives relativePath
                        // c12/img/a.png and imageName a.png.
                        var imageName = relativePath.Split('/')[relativePath.Split('/').Length - 1];

                        try { 
                            // The last argument tells DownloadImage whether the relative path has
                            // exactly three segments. An HTTP failure on one image skips it and
                            // the export continues with the rest.
                            InsertFileToZip(zipArchive, "images/" + imageName,
                                await _blobStorageApi.DownloadImage(courseId.ToString(), imageName, (relativePath.Split('/').Length == 3)));
                        } 
                        catch (HttpRequestException)
                        {
                            continue;
                        }
                    }
                }

                zipMS.Seek(0, SeekOrigin.Begin);
                string zipFileName = "c_" + courseId.ToString() + DateTime.Now.ToString("_yyMMdd") + ".zip";
                await SaveAs(_js, zipFileName, zipMS.ToArray());
                // Cleared only after the browser download call returns, so the view stays busy for
                // the whole export.
                IsBusyWorking = false;
            }
        }
        /// <summary>
        /// Each call creates a new entry and closes it by disposing the writer and stream. In
        /// create mode only one entry may be open at a time, so the next CreateEntry depends on
        /// this.
        /// </summary>
        private void InsertFileToZip(ZipArchive zipArchive, string fileName, byte[] bytes)
        {
            using (Stream fileStream = zipArchive.CreateEntry(fileName).Open())
            using (BinaryWriter bw = new BinaryWriter(fileStream))
            {
                bw.Write(bytes);
            }
        }
        private List<CourseNodeDto> UpdateBlobPaths(List<CourseNodeDto> nodes)
        {
            foreach (CourseNodeDto node in nodes)
            {
                foreach (ContentDto content in node.ContentDtos)
                {
                    HandleContentString(content, "SecondColumn");
                }
            }
            return nodes;
        }

        /// <summary>
        /// Reads and writes the named string property by reflection, and a null or empty value
        /// leaves the content unchanged. Each img src captured by the lazy pattern has every
        /// occurrence of its full URL replaced by its file name. The property is re-read on each
        /// pass so that earlier replacements are kept.
        /// </summary>
        private void HandleContentString(ContentDto content, string propName)
        {
            var propInfo = content.GetType().GetProperty(propName);

            if (propInfo.GetValue(content) == null){ return;}
            if (String.IsNullOrEmpty(propInfo.GetValue(content).ToString())) { return; }

            List<string> imagePaths = Regex.Matches(propInfo.GetValue(content).ToString(), "<img src=\"(.*?)\".*?>")
            .Select(match => match.Groups[1].Value).ToList();

            foreach (string blobPath in imagePaths)
            {
                // An empty src is skipped; later images in the same text are still handled.
                if(blobPath == "") { continue; }
                var relativePath = blobPath.Replace(_serviceUri.ToString(), "");
                var imageName = relativePath.Split('/')[relativePath.Split('/').Length - 1];
                string updatedValue = propInfo.GetValue(content).ToString().Replace(blobPath, imageName);
                propInfo.SetValue(content, updatedValue);
            }
        }
        /// <summary>
        /// Converts done of total into a percentage and re-renders; a total of zero or less is
        /// ignored, which also avoids dividing by zero. Example: done 3 and total 4 give 75.
        /// </summary>
        public void UpdateProgressBar(double done, double total, Action stateHasChanged)
        {
            if(total > 0)
            {
                ProgressValue = (done / total) * 100;
                stateHasChanged();
            }
        }
        private List<CourseNodeDto> DictToList(Dictionary<int, CourseNodeDto> courseContent)
        {
            return courseContent.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Hands the name and bytes to the JavaScript function BlazorDownloadFile with a generic
        /// binary MIME type.
        /// </summary>
        private static async Task SaveAs(IJSRuntime js, string filename, byte[] data)
        {
            const string mimeType = "application/octet-stream";
            await js.InvokeVoidAsync("BlazorDownloadFile", filename, mimeType, data);
        }
        /// <summary>
        /// Only records the course and opens the confirmation after the access check; the deletion
        /// itself happens in ConfirmDelete.
        /// </summary>
        public async Task DeleteCourseModal(CourseDto course)
        {

            UserInfoDto userInfo = await _userInfoCache.GetUserInfo();
            if (await isAccess(userInfo.UserID, course.CourseId))
            {
                CourseDelete = course;
                deleteModalShow = true;
            }
            else
            {
                ShowNotificationToast("You do not have access to edit the course, please request access from Supervisor", "error");
            }
        }
        /// <summary>
        /// The role comes from the extension_MarvinRole claim, parsed case-insensitively into
        /// UserRole. Sysadmin gets all courses, while Admin and ContentEditor get the courses of
        /// the user's organization, looked up through the user API. IsLoading brackets the whole
        /// load.
        /// </summary>
        public async Task InitializeViewModel(Task<AuthenticationState> authenticationState)
        {
            IsLoading = true;
            Enum.TryParse(
                (await authenticationState).User.Claims.FirstOrDefault((Claim m) => m.Type == "extension_MarvinRole")
                ?.Value, true, out UserRole result);
            if (result == UserRole.Sysadmin)
            {
                apiCourses = await _courseAPI.GetCourses();
            }
            else
            {
                switch (result)
                {
                    case UserRole.Admin:
                        {
                            UserInfoDto userInfo = await _userInfoCache.GetUserInfo();
                            int organizationId = await _userApi.GetOrganizationIdForUser(userInfo.UserID);
                            apiCourses = await _courseAPI.GetCoursesForOrganization(organizationId);
                            break;
                        }
                    case UserRole.ContentEditor:
                        {
                            UserInfoDto userInfo = await _userInfoCache.GetUserInfo();
                            int organizationId = await _userApi.GetOrganizationIdForUser(userInfo.UserID);
                            apiCourses = await _courseAPI.GetCoursesForOrganization(organizationId);
                            break;
                        }
                    case UserRole.CourseParticipant:
                        {
                            UserInfoDto userInfo = await _userInfoCache.GetUserInfo();
                            int organizationId = await _userApi.GetOrganizationIdForUser(userInfo.UserID);
                            organizationId = 0;
                            apiCourses = await _courseAPI.GetCoursesForOrganization(organizationId);
                            break;
                        }
                    case UserRole.SignedInUser:
                        {
                            UserInfoDto userInfo = await _userInfoCache.GetUserInfo();
                            int organizationId = await _userApi.GetOrganizationIdForUser(userInfo.UserID);
                            break;
                        }
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// Passes the course and optional content variant straight to PrepareData; null means no
        /// variant is given.
        /// </summary>
        public async Task SynchronizeCourse(int courseId, int? contentVariant = null)
        {
            await _semanticKernelApi.PrepareData(courseId, contentVariant);
        }

        /// <summary>
        /// UpdateCourseNotificationRef must already be assigned by the view; themeColor is passed
        /// through unchanged, for example "error" for access denials.
        /// </summary>
        public void ShowNotificationToast(string text, string themeColor)
        {
            UpdateCourseNotificationRef.Show(new NotificationModel()
            {
                Text = text,
                ThemeColor = themeColor
            });
        }
        public void CloseDeleteModal()
        {
            deleteModalShow = false;
        }
        /// <summary>
        /// The modal closes before the API call. The course leaves the local list only if
        /// DeleteCourse completes without throwing.
        /// </summary>
        public async Task ConfirmDelete()
        {
            deleteModalShow = false;
            await _courseAPI.DeleteCourse(CourseDelete.CourseId);
            apiCourses.Remove(CourseDelete);
        }
        /// <summary>
        /// Only a null URL falls back to the default image; an empty string is returned as it is.
        /// </summary>
        public string getCourseImage(CourseDto course)
        {
            if (course.CourseImageUrl == null)
            {
                return "https://storage.example/courseblobs/c-1/geometryshapes-stock.jpg";
            }
            return course.CourseImageUrl;
        }
        /// <summary>
        /// Uses the same access check as editCourse but opens the course's node manager instead.
        /// </summary>
        public async Task goToCourse(int courseId)
        {
            UserInfoDto userInfo = await _userInfoCache.GetUserInfo();
            if (await isAccess(userInfo.UserID, courseId))
            {
                _navigationManager.NavigateTo($"/course/{courseId}/manage/node/", false, false);
            }
            else
            {
                ShowNotificationToast("You do not have access to edit the course, please request access from Supervisor", "error");
            }
        }
    }
}
