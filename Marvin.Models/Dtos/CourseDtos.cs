/*
 * Plain data shapes for courses and their content, with no logic of their own. CourseDto describes
 * a course. Its structure is a set of CourseNodeDto records linked to one another by int values
 * for parent, children and siblings, and each node holds a list of ContentDto items. A ContentDto
 * carries its kind, variant and publish state as enums, and may hold a QuizDto with its options or
 * a TextQuestionDto. The smaller classes each carry a single thing, such as a blob path, a
 * comment, a review or a language.
 */
using Marvin.Models.Constants;

namespace Marvin.Models.Dtos;

public class CourseDto
{
    public int CourseId { get; set; }
    public string Name { get; set; }
    public string CourseName { get; set; }
    public string ShortDescription { get; set; }
    public string LongDescription { get; set; }
    public string CourseImageUrl { get; set; }
    public string Authors { get; set; }
    /// <summary>
    /// ExpectedDuration is a string here but a TimeSpan in CourseInputModel, and the two bool?
    /// flags are plain bool there, so code copying between the two must account for the differing
    /// types.
    /// </summary>
    public string ExpectedDuration { get; set; }
    public bool? TeacherPresent { get; set; }
    public bool? SelfRegistrationAllowed { get; set; }
    public double? GamePoints { get; set; }
}

public class CourseNodeDto
{
    public int CourseNodeId { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Parent is nullable, while the sibling ids are plain ints that default to 0.
    /// </summary>
    public int? Parent { get; set; }
    /// <summary>
    /// Holds int values, not nested CourseNodeDto objects.
    /// </summary>
    public List<int> Children { get; set; }
    public List<ContentDto> ContentDtos { get; set; }
    public int PreviousSiblingId { get; set; }
    public int NextSiblingId { get; set; }
    public bool GrowingVariantOrder { get; set; }
    public bool Finished { get; set; }
    public string NodeHierarchyId { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime LastUpdateTime { get; set; }
}

/// <summary>
/// ContentInputModel mirrors these members by name, so a renamed member here would no longer be
/// matched when content is saved.
/// </summary>
public class ContentDto
{
    public int ContentId { get; set; }
    public ContentType ContentType { get; set; }
    public ContentVariantValues ContentVariant { get; set; }
    public PublishStatusValues PublishStatus { get; set; }
    public string ContentString { get; set; }
    public string SecondColumn { get; set; }
    public int EstimatedViewTime { get; set; }
    public bool Obsolete { get; set; }
    public int LastUpdateAuthorId { get; set; }
    public string LastUpdateAuthorComment { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime LastUpdateTime { get; set; }
    public QuizDto Quiz { get; set; }
    public TextQuestionDto TextQuestion { get; set; }
}

public class QuizDto
{
    public int QuizId { get; set; }
    public string Question { get; set; }
    public string QuestionDiscussion { get; set; }
    public bool MultipleAnswersAllowed { get; set; }
    public List<QuizOptionDto> Options { get; set; }
}

public class QuizOptionDto
{
    public int OptionNum { get; set; }
    public string OptionText { get; set; }
    /// <summary>
    /// IsCorrect and UserSelect sit on the same option object, so a list carrying the user's
    /// choices also carries which options are correct.
    /// </summary>
    public bool IsCorrect { get; set; }
    public bool UserSelect { get; set; }
}

public class TextQuestionDto
{
    public int Id { get; set; }
    public string Text { get; set; }
    public string Question { get; set; }
    public string Explanation { get; set; }
}

public class CourseBlobPathDto
{
    public string BlobPath { get; set; }
}

public class CourseCommentsDto
{
    public string Comment { get; set; }
}

public class CourseReview
{
    public int? Rating { get; set; }
    public string Comment { get; set; }
}

public class LanguageDto
{
    public Guid GuidId { get; set; }
    public string CultureInfoName { get; set; }
    public string DisplayName { get; set; }
}

public class CourseDivisionDto
{
}

public class CourseCategoryDto
{
}
