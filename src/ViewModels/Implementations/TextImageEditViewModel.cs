/*
 * Backs an image picker for one course. It loads the course's blob image list, uploads a chosen
 * file to blob storage, lets the user select an image, and holds the URL, alt text and height of
 * the image to insert. SetUpViewModel or InitializeViewModel must run first to set courseId and
 * fill blobPathDtos, and both do nothing when the course id is unchanged. LoadFile and
 * DeleteCourseImage reload blobPathDtos from the blob API after a successful call. setImageHeight
 * and DeleteCourseImage report through NotificationToast, which the page has to assign beforehand.
 */
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Forms;
using BelraNo.Client.ViewModels.Interfaces;
using Telerik.Blazor.Components;


namespace BelraNo.Client.ViewModels.Implementations
{
    public class TextImageEditViewModel : ObservableObject, ITextImageEditViewModel
    {
        private readonly IBlobStorageApi _blobStorageApi;


        public string middleAlign;
        public string? modalStyles;

        public string searchFilter { get; set; } = "";


        public string? userMessage { get; set; } = "";
        public string storedImage;


        /// <summary>
        /// String and integer forms of the same height limit. setImageHeight compares against the
        /// integer and stores the string.
        /// </summary>
        public readonly string? maxImageHeightString = "1080";
        public readonly int maxImageHeight = 1080;
        /// <summary>
        /// Upload limit in bytes. It is checked against the file size and also passed to
        /// OpenReadStream, so a read past it throws.
        /// </summary>
        private readonly int maxImageFileSize = 512000;

        public string show = "";

        public string inLineStyle = "";






        public TextImageEditViewModel(IBlobStorageApi blobStorageApi)
        {
            _blobStorageApi = blobStorageApi;
        }

        public string? title { get; set; }
        public string? size { get; set; }
        public string? classname { get; set; }
        public Action? onClose { get; set; }
        public Action? onImageAdd { get; set; }

        public string? courseId { get; set; }
        public List<CourseBlobPathDto> blobPathDtos { get; set; }

        public TelerikNotification NotificationToast { get; set; }


        /// <summary>
        /// stores image information
        /// </summary>
        public CourseBlobPathDto? SelectedImage { get; set; }

        /// <summary>
        /// checks if selected. Used to show/hide selected symbol on images when in viewmode
        /// </summary>
        public bool selected { get; set; } = false;

        /// <summary>
        /// URL for uploaded images
        /// </summary>
        public string SaveUrl { get; set; } = null;

        /// <summary>
        /// stores images url, alt and height
        /// </summary>
        public string? imageUrl { get; set; }
        public string? ImageAlt { get; set; }

        public string? ImageHeight { get; set; }





        /// <summary>
        /// Stores the value and returns it unchanged, as the other two setters do.
        /// </summary>
        public string setImageUrl(string s)
        {
            imageUrl = s;
            return imageUrl;
        }
        public string setImageAlt(string s)
        {
            ImageAlt = s;
            return ImageAlt;
        }
        public string setImageHeight(string s)
        {
            // Input that is not a number is refused with a notice and the height stays as it was. A
            // value above 1080, for example "1200", is stored as "1080" and a notice is shown.
            if (!int.TryParse(s, out int height))
            {
                // The returned value is the earlier height, which is null until a valid number has
                // been entered.
                ShowNotificationToast("The image height must be a number", "error");
            }
            else if (height > maxImageHeight)
            {
                ImageHeight = maxImageHeightString;
                ShowNotificationToast("The image height is too great. It will automatically be set to " + maxImageHeightString, "error");
            }
            else
            {
                // Zero and negative numbers pass both checks. The original text is stored rather
                // than the parsed number, so surrounding whitespace that int.TryParse accepts is
                // kept.
                ImageHeight = s;
            }
            return ImageHeight;
        }

        private void ShowNotificationToast(string text, string themeColor)
        {
            // The theme color string selects the toast style, e.g. "error" or "success".
            NotificationToast.Show(new NotificationModel()
            {
                Text = text,
                ThemeColor = themeColor
            });

        }
        /// <summary>
        /// loads and uploads requested file to blob storage
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public async Task LoadFile(InputFileChangeEventArgs e)
        {
            // Cleared first so that only the outcome of this upload is shown.
            userMessage = "";
            var file = e.File;
            // Sized from the reported file size before the limit check below.
            byte[] buffers = new byte[file.Size];

            // Files over 512000 bytes get a message and nothing is read or uploaded.
            if (file.Size > maxImageFileSize)
            {
                userMessage = e.File.Name + " Image cannot exceed " + maxImageFileSize.ToString() + " bytes";
            }
            else
            {
                using (var stream = file.OpenReadStream(maxImageFileSize))
                {
                    int totalRead = 0;
                    // ReadAsync may return fewer bytes than asked, so reading repeats until the
                    // buffer is full or the stream ends; if it ends early, the remaining bytes
                    // stay zero.
                    while (totalRead < buffers.Length)
                    {
                        int read = await stream.ReadAsync(buffers.AsMemory(totalRead));
                        if (read == 0) break;
                        totalRead += read;
                    }
                }
                ImageInputModel image = new ImageInputModel() { Image = buffers, Name = e.File.Name };


                // courseId has to parse as an integer. A true result counts as a successful upload
                // and triggers a reload of the list.
                if (await _blobStorageApi.UploadImages(int.Parse(courseId), image))
                {
                    userMessage = image.Name + " Successfully uploaded";
                    blobPathDtos = await _blobStorageApi.GetCourseBlobPathDtos(int.Parse(courseId));

                    // Reverses the API order in place. The lists loaded by InitializeViewModel and
                    // DeleteCourseImage keep the API order.
                    blobPathDtos.Reverse();

                }
                else
                {
                    userMessage = image.Name + " was not successfully uploaded";

                }
                e = null;
            }
        }


        /// <summary>
        /// returns image name
        /// </summary>
        /// <param name="imgUrl"></param>
        /// <returns></returns>
        public string getImageTitle(string imgUrl)
        {
            // Returns the last "/" segment, e.g. "a/b/cat.png" gives "cat.png". A path ending in
            // "/" gives an empty string.
            var urlParts = imgUrl.Split("/");
            return urlParts[urlParts.Length - 1];
        }

        /// <summary>
        /// handles the selection of object and image url generation from the blob path
        /// </summary>
        /// <param name="blob"></param>
        public void handleSelect(CourseBlobPathDto blob)
        {
            selected = true;
            SelectedImage = blob;
            // Overwrites any URL set earlier through setImageUrl.
            imageUrl = blob.BlobPath;
        }


        /// <summary>
        /// Initializes the view model only if the courseId is different
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Size"></param>
        /// <param name="ClassName"></param>
        /// <param name="OnClose"></param>
        /// <param name="OnImageAdd"></param>
        /// <param name="CourseId"></param>
        /// <returns></returns>
        public async Task SetUpViewModel(string Title, string Size, string ClassName, Action OnClose, Action OnImageAdd, string CourseId)
        {
            // InitializeViewModel repeats the same check, so calling it directly behaves the same.
            if (courseId != CourseId)
            {
                await InitializeViewModel(Title, Size, ClassName, OnClose, OnImageAdd, CourseId);
            }
        }



        /// <summary>
        /// Initializes view model
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Size"></param>
        /// <param name="ClassName"></param>
        /// <param name="OnClose"></param>
        /// <param name="OnImageAdd"></param>
        /// <param name="CourseId"></param>
        /// <returns></returns>
        public async Task InitializeViewModel(string Title, string Size, string ClassName, Action OnClose, Action OnImageAdd, string CourseId)
        {
            if (courseId != CourseId)
            {
                title = Title;
                size = Size;
                classname = ClassName;
                onClose = OnClose;
                onImageAdd = OnImageAdd;

                courseId = CourseId;
                // Cleared before the id is parsed. A non-numeric id throws FormatException after
                // the fields above are already set.
                blobPathDtos = new List<CourseBlobPathDto>();
                int parsedCourseId = int.Parse(CourseId);

                // Course id 0 gets an empty list without calling the blob API.
                if (parsedCourseId != 0)
                {
                    blobPathDtos = await _blobStorageApi.GetCourseBlobPathDtos(parsedCourseId);
                }
            }
        }

        public async Task DeleteCourseImage(int courseId, string blobPath)
        {
            // Paths containing "coursetileblobs" are flagged as course tile images; the flag is
            // sent as the text "True" or "False".
            bool CourseTile = blobPath.Contains("coursetileblobs");
            if (await _blobStorageApi.DeleteCourseImage(courseId, blobPath, CourseTile.ToString()))
            {
                // The list is reloaded only when the API reports success.
                blobPathDtos = await _blobStorageApi.GetCourseBlobPathDtos(courseId);

                NotificationToast.Show("Image deleted successfully", "success");
            }
            else
            {
                NotificationToast.Show("An error occurred during deletion", "error");
            }
        }
    }
}
