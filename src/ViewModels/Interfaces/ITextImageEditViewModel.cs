/*
 * Declares the contract for a course image dialog view model: state for the course id, a message,
 * a search filter, listed blob paths, the chosen URL and selection flag, plus operations to load
 * an input file, delete an image by course and blob path, and set image attributes.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces
{
    internal interface ITextImageEditViewModel
    {
        // Properties
        Action onImageAdd { get; set; }
        /// <summary>
        /// Held as a string, while DeleteCourseImage takes an int course id.
        /// </summary>
        string courseId { get; set; }
        string userMessage { get; set; }
        string searchFilter { get; set; }
        List<CourseBlobPathDto> blobPathDtos { get; set; }
        string imageUrl { get; set; }
        bool selected { get; set; }
        TelerikNotification NotificationToast { get; set; }

        // Methods
        Task DeleteCourseImage(int courseId, string blobPath);
        string setImageUrl(string s);
        string setImageAlt(string s);
        string setImageHeight(string s);
        Task LoadFile(InputFileChangeEventArgs e);
        string getImageTitle(string imgUrl);
        void handleSelect(CourseBlobPathDto blob);
        Task SetUpViewModel(string Title, string Size, string ClassName, Action OnClose, Action OnImageAdd, string CourseId);
        Task InitializeViewModel(string Title, string Size, string ClassName, Action OnClose, Action OnImageAdd, string CourseId);
    }
}
