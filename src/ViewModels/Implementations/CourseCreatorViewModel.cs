/*
 * Backs a Blazor page for creating or editing a course, holding the form state in an InputData
 * object and turning it into API calls. SetParameters or InitializeViewModel must run first: they
 * read the user's id, role and first organization from the cache and authentication claims, and
 * load the course, organizations and languages. addNewCourse then either creates the course or
 * updates it, depending on courseId. Creating a course builds its root node or imports a selected
 * zip archive, registers the creator and may link the course to the organization. Image methods
 * upload tile and content images to blob storage and build their URLs from the same base address.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using BelraNo.Client.ViewModels.Interfaces;
using BelraNo.Client.Pages.InnerPage;
using System.Globalization;
using System.IO.Compression;
using System.Net.Http;
using System.Text.RegularExpressions;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared.Classes;

namespace BelraNo.Client.ViewModels.Implementations
{
	/// <summary>
	/// courseId is the mode switch for the whole class: 0 means a course not yet created, a
	/// positive value means an existing course, and addNewCourse ignores negative values.
	/// </summary>
	public class CourseCreatorViewModel : ICourseCreatorViewModel
	{
        #region APIs
        private readonly ICourseNodeApi _courseNodeAPI;
        private readonly IOrganizationApi _organizationAPI;
        private readonly ICourseApi _courseAPI;
        private readonly IBlobStorageApi _blobStorageApi;
        private readonly IUserCourseApi _userCourseApi;
        #endregion

        #region Injections
        private readonly IStringLocalizer<CourseCreator> _localizer;
		private readonly UserInfoCache _userInfoCache;
		private readonly NavigationManager _navigationManager;
        #endregion

        #region Fields
        /// <summary>
        /// Parsed from the user id claim in InitializeViewModel and sent as both the registering
        /// user and the organization course creator.
        /// </summary>
        private int userId;
        /// <summary>
        /// Set by LoadFile and read only by ImportCourseFromJson; InitializeViewModel clears it so
        /// a file picked earlier is not imported into a later course.
        /// </summary>
        private IBrowserFile file;
        /// <summary>
        /// Base for every image URL built here; the interpolations append "coursetileblobs/..."
        /// directly, so it must keep its trailing slash.
        /// </summary>
        private readonly Uri _serviceUri = new("https://coursestorage.example/courseblobs/"); 
        private OrganizationDto currentOrg;
        /// <summary>
        /// 60 * 1024 * 1024 = 62,914,560 bytes, the most OpenReadStream will read from an imported
        /// archive before it throws.
        /// </summary>
        private const int MaxFileSize = 60 * 1024 * 1024; //60Mb
        #endregion

        #region Properties
        public double MaxValue { get; set; } = 100;
        public List<CourseBlobPathDto> courseContentImages { get; set; } = new List<CourseBlobPathDto>();
        public List<OrganizationDto> Organizations { get; set; }  = new List<OrganizationDto>();
        public List<LanguageDto> Languages { get; set; }
        private CourseDto course = new CourseDto();
        /// <summary>
        /// Starts with a default tile image so a new course always has a CourseImageUrl;
        /// ClearModalData and InitializeViewModel reset to the same value.
        /// </summary>
        public InputData data { get; set; } = new InputData
        {
            CourseImageUrl = "https://coursestorage.example/courseblobs/c-1/geometryshapes-stock.jpg",
        };
        /// <summary>
        /// Assigned by the owning component; UpdateProgressBar calls it unconditionally, so it must
        /// be set before an import runs.
        /// </summary>
        public Action StateHasChanged { get; set; }
        public FormValidationMessageType ValidationMessageType { get; set; } = FormValidationMessageType.None;
        public List<FormValidationMessageType> ValidationMessageTypes { get; set; } = new List<FormValidationMessageType>
        {
            FormValidationMessageType.Inline,
            FormValidationMessageType.Tooltip,
            FormValidationMessageType.None,
        };
        public bool ValidSubmit { get; set; }
        public bool IsBusyWorking { get; set; }
        public bool FileIsLoaded { get; set; }
        public bool isAddImagesVisible { get; set; } = false;
        UserInfoDto userInfo { get; set; }
        public string UserOrgName { get; set; }
        public List<CourseDto> orgCourses { get; set; }
        public int currentOrgId { get; set; }
        public int courseId { get; set; } 
        public bool confirmCourseCreation { get; set; }
        public bool isImportingCourseContentsFromJson { get; set; }
        public bool CropImageModalShow { get; set; } = false;
        public TelerikNotification ImportNotificationRef { get; set; }
        public TelerikNotification UpdateCourseNotificationRef { get; set; }
        public double ProgressValue { get; set; }
        public UserRole userRole { get; set; }
        #endregion

        #region Constructor
        public CourseCreatorViewModel(ICourseNodeApi courseNodeApi, ICourseApi courseApi, IBlobStorageApi blobStorageApi, IUserCourseApi userCourseApi, IStringLocalizer<CourseCreator> localizer, NavigationManager navigationManager, IOrganizationApi organizationApi, UserInfoCache userInfoCache)
        {
            _courseNodeAPI = courseNodeApi;
            _courseAPI = courseApi;
            _blobStorageApi = blobStorageApi;
            _userCourseApi = userCourseApi;
            _organizationAPI = organizationApi;
            _localizer = localizer;
            _navigationManager = navigationManager;
            _userInfoCache = userInfoCache;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Skips the whole save while the crop modal is open, so a submit from inside that dialog
        /// does nothing.
        /// </summary>
        public async Task addNewCourse() {
            if (CropImageModalShow == true)
            {
                return;
            }
            CourseInputModel courseInput = GetCourseInputModel();
            if (courseId == 0)
            {
                // The id returned here replaces 0 before the import or root node runs, because
                // both of those calls and the later image uploads need the real course id.
                CourseDto newCourse = await _courseAPI.AddCourse(courseInput);
                courseId = newCourse.CourseId;
                if (file != null) {
                    await ImportCourseFromJson();
                }
                else {
                    // Without an imported archive, a course gets a single unfinished root node
                    // with no parent and sibling ids of 0.
                    CourseNodeInputModel root = new CourseNodeInputModel()
                    {
                        Title = "Beginning of course",
                        Finished = false,
                        Parent = null,
                        PreviousSiblingId =0,
                        NextSiblingId =0,
                        GrowingVariantOrder = true
                    };
                    await _courseNodeAPI.AddCourseNode(newCourse.CourseId, root);
                }
                await _userCourseApi.RegisterForCourse(userId, newCourse.CourseId, null);

                // Only roles ordered below Editor in UserRole get the new course linked to their
                // current organization.
                if(userRole < UserRole.Editor) {
                    await addNewOrgCourse();
                }
                ShowNotificationToast(_localizer["Course successfully created"], "success");
            } else {
                // Negative ids fall through to here and return without saving or showing a toast.
                if (courseId < 0)
                {
                    return;
                }
                await _courseAPI.UpdateCourse(courseId, courseInput);
                ShowNotificationToast(_localizer["Course successfully updated"], "success");
            }
        }

        private CourseInputModel GetCourseInputModel()
        {
            TimeSpan parsedTimeSpan;
            // ExpectedDuration is formatted as a 24-hour time and reparsed as a span, so a value
            // at 14:30 becomes 14 hours 30 minutes; if parsing fails, parsedTimeSpan keeps its
            // zero default.
            TimeSpan.TryParseExact(data.ExpectedDuration.ToString("HH:mm"), "hh\\:mm", CultureInfo.InvariantCulture, out parsedTimeSpan);
            return new CourseInputModel()
            {
                Name = data.Name,
                CourseName = data.CourseName,
                ShortDescription = data.ShortDescription,
                LongDescription = data.LongDescription,
                CourseImageUrl = data.CourseImageUrl,
                Authors = data.Authors,
                TeacherPresent = data.teacherPresent,
                SelfRegistrationAllowed = data.selfRegistration,
                ContentBlocksOrderedList = false,
                ExpectedDuration = parsedTimeSpan,
                PublishStatus = data.PublishStatus != false ? 1 : 0,
                Language = Languages.First(l => l.GuidId == data.LanguageId).CultureInfoName
            };
        }

        public void HandleInvalidSubmit() {
            ValidSubmit = false;
        }

        public void OpenImportModal() {
            ClearModalData();
        }

        public void ClearModalData() 
        {
            data = new InputData
            {
                CourseImageUrl = "https://coursestorage.example/courseblobs/c-1/geometryshapes-stock.jpg",
            };
            courseId = 0;
        }

        /// <summary>
        /// Copies the loaded course into the form and sets courseId, which moves addNewCourse into
        /// update mode; TeacherPresent, GamePoints and SelfRegistrationAllowed must have values,
        /// since .Value is read directly.
        /// </summary>
        public async Task editCourse(CourseDto course) {
            courseId = course.CourseId;
            data.Name = course.Name;
            data.ShortDescription = course.ShortDescription;
            data.LongDescription = course.LongDescription;
            data.CourseImageUrl = course.CourseImageUrl;
            data.CourseName = course.CourseName;
            data.Authors = course.Authors;
            data.teacherPresent = course.TeacherPresent.Value;
            data.gamePoints  = course.GamePoints.Value;
            data.selfRegistration = course.SelfRegistrationAllowed.Value;
            data.contentBlocksOrderedList = false;
            courseContentImages = await _blobStorageApi.GetCourseBlobPathDtos(courseId);

            // Marks the form as loaded for an existing course, the same flag LoadFile sets after a
            // file is picked.
            FileIsLoaded = true;
        }

        /// <summary>
        /// Checks the list that addNewOrgCourse fetched just before calling this; a list that was
        /// never fetched counts as not having the course.
        /// </summary>
        private bool orgHasCourse() {
            if (orgCourses == null) {
                return false;
            }
            if (orgCourses.Find(co => co.CourseId == courseId) == null) {
                return false;
            }
            return true;
        }

        public async Task addNewOrgCourse() {
            OrganizationCourseInputModel orgCourse = new OrganizationCourseInputModel(){
                CourseId = courseId,
                OrganizationId = currentOrgId,
                CreatorId = userId,
            };
            // currentOrgId stays 0 when the user has no organization in InitializeViewModel, so a
            // user without one gets an error toast and no request.
            if (currentOrgId != 0) {
                orgCourses = await _organizationAPI.GetOrganizationCourses(currentOrgId);
            } else {
                ShowNotificationToast(_localizer["No organization selected"], "error");
                return;
            }
            if (!orgHasCourse()) {
                // A null result from AddOrganizationCourse is treated as failure.
                if (await _organizationAPI.AddOrganizationCourse(currentOrgId,courseId,orgCourse) == null) {
                    ShowNotificationToast(_localizer["Could not add the course to an organization"], "error");
                } else {
                    ShowNotificationToast(_localizer["Course added to the organization"], "success");
                }
            } else {
                ShowNotificationToast(_localizer["This organization already has the course"], "warning");
            }
        }

        /// <summary>
        /// Expects file and a positive courseId to be set already; addNewCourse calls it right
        /// after creating the course. Every failure inside, from reading the archive to any upload,
        /// ends in the catch, which shows the error notification.
        /// </summary>
        public async Task ImportCourseFromJson() {
            ProgressValue = 0;
            IsBusyWorking = true;
            try {
                isImportingCourseContentsFromJson = true;
            using (var fs = file.OpenReadStream(MaxFileSize)) {
                // The whole upload is copied into memory before it is opened as a zip archive.
                MemoryStream ms = new MemoryStream();
                try
                {
                    await fs.CopyToAsync(ms);

                    using (var archive = new ZipArchive(ms))
                    {
                        var entries = archive.Entries.ToList();
                        // Only the first entry whose name ends in .json is imported; imagesEntries
                        // collects everything under an images/ folder.
                        ZipArchiveEntry fileEntry = entries.Find(x => x.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
                        List<ZipArchiveEntry> imagesEntries = entries.Where(x => x.FullName.StartsWith("images/", StringComparison.OrdinalIgnoreCase)).ToList();
                        string newCourseJson = "";
                        if (fileEntry != null)
                        {
                            using (var sr = new StreamReader(fileEntry.Open()))
                            {
                                newCourseJson = await sr.ReadToEndAsync();
                                // The server imports the raw JSON; the same text is also
                                // deserialized below only to find image links.
                                await _courseNodeAPI.ImportCourseContentsFromJson(courseId, newCourseJson);
                            }
                        }
                        // With no JSON entry newCourseJson stays empty, and the null-coalescing on
                        // the next line makes the loop run zero times when deserialization yields
                        // null.
                        var nodeContents = JsonConvert.DeserializeObject<List<CourseNodeDto>>(newCourseJson);
                        foreach (var item in nodeContents ?? new List<CourseNodeDto>()) {
                    
                                // Only the first content of each node is scanned; each <img
                                // src="..."> match gives its quoted URL as group 1.
                                var links = Regex.Matches(item.ContentDtos.FirstOrDefault()?.ContentString ?? "", @"<img src=""(.*?)"".*?>")
                                .Select(match => match.Groups[1].Value).ToList();
                            foreach (string imageLink in links) {
                                using var httpClient = new HttpClient();
                                // Each linked image is downloaded and uploaded under its full URL
                                // as the name.
                                var imageBytes = await httpClient.GetByteArrayAsync(imageLink);
                                var image = new ImageInputModel
                                    {
                                        Image = imageBytes,
                                        Name = imageLink
                                    };
                                await _blobStorageApi.UploadImages(courseId, image);
                            }
                         }
                         isImportingCourseContentsFromJson = false;
                        double uploaded = 0;       
                        // Because uploaded++ passes the value before incrementing, the calls run
                        // from 0 to Count - 1: with 3 entries the total is 2 and progress goes 0,
                        // 50, 100 percent; with a single entry the total is 0 and only a re-render
                        // happens.
                        double total = imagesEntries.Count - 1;
                        foreach (ZipArchiveEntry entry in imagesEntries)
                        {
                            MemoryStream entryMs = new MemoryStream();
                            using (var entryStream = entry.Open())
                                entryStream.CopyTo(entryMs);

                            byte[] dataBin = entryMs.ToArray();
                            var image = new ImageInputModel
                            {
                                Image = dataBin,
                                Name = entry.Name
                            };
                            await _blobStorageApi.UploadImages(courseId, image);
                            UpdateProgressBar(uploaded++, total);
                        }
                        ImportNotificationRef.Show(new NotificationModel
                        {
                            Text = _localizer["Congrats! You have imported new course"],
                            ThemeColor = "success"
                        });
                    }
                }
                finally
                {
                    if (ms != null)
                        await ms.DisposeAsync();
                    }
                }
            } catch (Exception) {
                ImportNotificationRef.Show(new NotificationModel
                {
                    Text = _localizer["Something went wrong when trying to import this file, please contact support if you are in trouble."],
                    ThemeColor = "error"
                });
            }
            // Runs after both success and failure, because the catch does not rethrow.
            IsBusyWorking = false;
            ProgressValue = 0;
        }

        public async Task LoadFile(InputFileChangeEventArgs eventArgs)
        {
            // Only the file reference is kept here; its contents are read later by
            // ImportCourseFromJson.
            await Task.Delay(0);
            file = eventArgs.File;
            FileIsLoaded = true;
            return;
        }

        public void UpdateProgressBar(double done, double total) { 
            // A total of zero or less leaves ProgressValue unchanged, which also avoids dividing
            // by zero.
            if (total > 0) {
                ProgressValue = (done / total) * 100.0;
            }
            StateHasChanged();
        }

        public void ShowNotificationToast(string text, string themeColor) {
            // Relies on the component having bound UpdateCourseNotificationRef before any save or
            // upload reports a result.
            UpdateCourseNotificationRef.Show(new NotificationModel
            {
                Text = text,
                ThemeColor = themeColor
            });
        }

        public async Task insertImage() {
            await Task.Delay(0);
            isAddImagesVisible = true;
        }

        /// <summary>
        /// Tile images are limited to 512,000 bytes; a larger file returns without uploading and
        /// without a toast.
        /// </summary>
        public async Task uploadCourseImage(InputFileChangeEventArgs e) {
            int maxAllowedFileSize = 512000;
            var selectedFile = e.File;
            var buffers = new byte[selectedFile.Size];
            if (selectedFile.Size > maxAllowedFileSize)
            {
                _ = e.File.Name + " Image cannot exceed " + maxAllowedFileSize + " bytes";  
                return;
            }
            else
            {
                // ReadExactlyAsync fills a buffer sized to the reported file size, reading through
                // a stream capped at the same limit.
                await selectedFile.OpenReadStream(maxAllowedFileSize).ReadExactlyAsync(buffers);
            }
            var image = new ImageInputModel
            {
                Image = buffers,
                Name = e.File.Name
            };
            if (await _blobStorageApi.UploadCourseImage(courseId, image)) {
            // Before the course exists the tile sits directly under coursetileblobs; afterwards it
            // goes under a per-course folder, for example courseId 7 and tile.png give
            // coursetileblobs/c-7/tile.png.
            if (courseId == 0) {
                data.CourseImageUrl = $"{_serviceUri}coursetileblobs/{image.Name}";
            } else
            data.CourseImageUrl = $"{_serviceUri}coursetileblobs/c-{courseId}/{image.Name}";
            // Adding the URL locally makes the new tile show in the picker without reloading the
            // blob list.
            courseContentImages.Add(new CourseBlobPathDto() { BlobPath = data.CourseImageUrl });
            }
        }

        /// <summary>
        /// Handles a pick from the image list: it sets the tile URL and closes the picker.
        /// </summary>
        public void addImage(string imgUrl) {
            data.CourseImageUrl = imgUrl;
            isAddImagesVisible = false;
        }

        public void goBack() {
            // Resetting courseId keeps the next visit to the page from staying in update mode for
            // this course.
            courseId = 0;
            _navigationManager.NavigateTo("/user/course/", false);
        }

        public void goToCourse() {
            _navigationManager.NavigateTo($"/Course/{courseId}/manage/node/", false);
        }

        public async Task InitializeViewModel(string? courseId, Task<AuthenticationState> authenticationState)
        {
            userInfo = await _userInfoCache.GetUserInfo();
            UserRole parsedRole;
            // int.Parse throws if the user id claim is missing or not a number.
            userId = int.Parse((await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinUserId")?.Value);
            // The role is matched ignoring case; if it does not parse, userRole gets the enum's
            // default value.
            Enum.TryParse<UserRole>((await authenticationState).User.Claims.FirstOrDefault(m => m.Type == "extension_MarvinRole")?.Value, true, out parsedRole);
            userRole = parsedRole;
            // Only the user's first organization is used; with none, currentOrgId stays 0.
            currentOrg = userInfo.Organizations.FirstOrDefault();
            currentOrgId = 0;
            UserOrgName = userInfo.OrganizationName;
            if (currentOrg != null)
            {
                currentOrgId = currentOrg.OrganizationId;
            }
            // A null route id means a blank form for a new course; otherwise the course is fetched
            // and copied into the form through editCourse.
            if (courseId == null)
            {
                FileIsLoaded = false;
                data = new InputData
                {
                    CourseImageUrl = "https://coursestorage.example/courseblobs/c-1/geometryshapes-stock.jpg",
                };
                this.courseId = 0;
                courseContentImages = new List<CourseBlobPathDto>();
            }
            else
            {
                this.courseId = int.Parse(courseId);
                course = await _courseAPI.GetCourse(this.courseId);
                await editCourse(course);
            }

            Organizations = await _organizationAPI.GetAllOrganizations();
            // Languages must be loaded before a save, since GetCourseInputModel looks up the
            // chosen language in this list.
            Languages = await _courseAPI.GetLanguagesList();
            file = null;
            return;
        }

        /// <summary>
        /// Reinitializes only when there is no route id or the id differs from the one already
        /// loaded, so re-rendering with the same id keeps unsaved form input.
        /// </summary>
        public async Task SetParameters(string? courseId, Task<AuthenticationState> authenticationState)
        {
            if (courseId == null)
            {
                await InitializeViewModel(courseId, authenticationState);
            }
            else
            {
                int parsedCourseId = int.Parse(courseId);
                if (parsedCourseId != this.courseId)
                {
                    await InitializeViewModel(courseId, authenticationState);
                }
            }
        }

        public async Task Upload(string imageBase64)
        {
            CropImageModalShow = false;
            // Expects a PNG data URL from the cropper; the prefix is removed so that only the
            // Base64 payload is decoded.
            byte[] imageBytes = Convert.FromBase64String(imageBase64.Replace("data:image/png;base64,", ""));
            var image = new ImageInputModel
            {
                Image = imageBytes,
                Name = Guid.NewGuid().ToString() + ".png"
            };
            // Uses the same tile-path rule as uploadCourseImage: coursetileblobs for an unsaved
            // course, coursetileblobs/c-{id} once it exists.
            if (await _blobStorageApi.UploadCourseImage(courseId, image)) {
                if (courseId == 0) {
                    data.CourseImageUrl = $"{_serviceUri}coursetileblobs/{image.Name}";
                } else
                data.CourseImageUrl = $"{_serviceUri}coursetileblobs/c-{courseId}/{image.Name}";
                courseContentImages.Add(new CourseBlobPathDto() { BlobPath = data.CourseImageUrl });
            } else {
                ShowNotificationToast("Could not upload the course image", "error");
            }
            // The image picker is reopened after both success and failure, so the user returns to
            // the list.
            isAddImagesVisible = true;
        }

        public async Task DeleteCourseImage(int courseId, string blobPath)
        {
            // isTile is the text "True" or "False", depending on whether the path lies under
            // coursetileblobs.
            var isTile = blobPath.Contains("coursetileblobs").ToString();
            if (await _blobStorageApi.DeleteCourseImage(courseId, blobPath, isTile)){
                // After a successful delete the list is reloaded from storage rather than edited
                // locally.
                courseContentImages = await _blobStorageApi.GetCourseBlobPathDtos(courseId);
                ShowNotificationToast("Image deleted successfully", "success");
            } else {
                ShowNotificationToast("An error occurred during deletion", "error");
            }
        }
        #endregion

    }
}
