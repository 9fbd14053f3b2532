/*
 * Form model for a course editor. Its data-annotation attributes drive validation, and each error
 * message is looked up by resource name on the UserCourseEditor type. The text fields have
 * required and length rules, and the image must be a URL. The boolean flags, game points, publish
 * status and language id have no validation.
 */
using BelraNo.Client.Resources.Pages.InnerPage;
using System.ComponentModel.DataAnnotations;

namespace BelraNo.Client.Shared.Classes
{
    /// <summary>
    /// Connects in and out for UserCourseEditor
    /// </summary>
    public class InputData
    {
        /// <summary>
        /// Name must be 3 to 50 characters. Required also rejects an empty or whitespace-only
        /// string by default.
        /// </summary>
        [Required(ErrorMessageResourceName = "Name_field_is_required", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MinLength(3, ErrorMessageResourceName = "Name_cannot_be_shorter_than_3_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MaxLength(50, ErrorMessageResourceName = "Name_cannot_be_longer_than_50_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]

        public string Name { get; set; }
        [Required(ErrorMessageResourceName = "CouseName_field_is_required", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MinLength(3, ErrorMessageResourceName = "CouseName_cannot_be_shorter_than_3_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MaxLength(50, ErrorMessageResourceName = "CouseName_cannot_be_longer_than_50_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]
        public string CourseName { get; set; }

        [Required(ErrorMessageResourceName = "Short_description_is_required", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MinLength(3, ErrorMessageResourceName = "Short_description_cannot_be_shorter_than_3_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MaxLength(50, ErrorMessageResourceName = "Short_descriprion_cannot_be_longer_than_50_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]
        public string ShortDescription { get; set; }

        [Required(ErrorMessageResourceName = "Course_image_is_required", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [Url(ErrorMessageResourceName = "Course_image_has_to_have_a_valid_URL", ErrorMessageResourceType = typeof(UserCourseEditor))]
        public string CourseImageUrl { get; set; }

        /// <summary>
        /// The long description allows 10 to 250 characters: a 9-character text fails MinLength,
        /// and a 251-character text fails MaxLength.
        /// </summary>
        [Required(ErrorMessageResourceName = "Long_description_is_required", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MinLength(10, ErrorMessageResourceName = "Long_description_cannot_be_shorter_than_10_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]
        [MaxLength(250, ErrorMessageResourceName = "Long_descriprion_cannot_be_longer_than_250_characters", ErrorMessageResourceType = typeof(UserCourseEditor))]
        public string LongDescription { get; set; }

        [Required(ErrorMessageResourceName = "Authors_are_required", ErrorMessageResourceType = typeof(UserCourseEditor))]
        public string Authors { get; set; }
        public bool HasSection { get; set; }
        public bool teacherPresent { get; set; }
        public bool selfRegistration { get; set; }
        public bool contentBlocksOrderedList { get; set; }
        public double gamePoints { get; set; }
        public bool PublishStatus { get; set; }
        public Guid LanguageId { get; set; }

        /// <summary>
        /// Starts at one minute past DateTime.MinValue (00:01 on the first day of year 1) rather
        /// than at the zero default.
        /// </summary>
        [Required(ErrorMessageResourceName = "Expected_Duration_is_required", ErrorMessageResourceType = typeof(UserCourseEditor))]
        public DateTime ExpectedDuration { get; set; } = DateTime.MinValue.AddMinutes(1);
    }
}
