/*
 * Input shapes sent when creating or changing data: agreements, courses, course nodes and content,
 * comments, chatbot exchanges, feedback, images, answers to questions and quizzes, and survey
 * results. Unlike the DTOs, most leave out the record's own id and its timestamps.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;

namespace Marvin.Models.InputModels;

public class AgreementInputModel
{
    public string Type { get; set; }
    public int Version { get; set; }
    public bool Active { get; set; }
}

public class AgreementTextInputModel
{
    public string Agreement_Text { get; set; }
    public string Language { get; set; }
    public string Author { get; set; }
}

public class CourseInputModel
{
    public string Name { get; set; }
    public string CourseName { get; set; }
    public string ShortDescription { get; set; }
    public string LongDescription { get; set; }
    public string CourseImageUrl { get; set; }
    public string Authors { get; set; }
    public bool TeacherPresent { get; set; }
    public bool SelfRegistrationAllowed { get; set; }
    public bool ContentBlocksOrderedList { get; set; }
    /// <summary>
    /// ExpectedDuration is a TimeSpan here, and the two flags above are non-nullable bools, unlike
    /// the string and bool? members of CourseDto.
    /// </summary>
    public TimeSpan ExpectedDuration { get; set; }
    /// <summary>
    /// A plain int here, while ContentDto and ContentInputModel use PublishStatusValues.
    /// </summary>
    public int PublishStatus { get; set; }
    public string Language { get; set; }
}

// Filled by AutoMapper from CourseNodeDto (same member names).
public class CourseNodeInputModel
{
    /// <summary>
    /// CourseNodeDto's Children, ContentDtos, NodeHierarchyId, node id and timestamps have no
    /// member here, so the mapping does not carry them.
    /// </summary>
    public string Title { get; set; }
    public int? Parent { get; set; }
    public int PreviousSiblingId { get; set; }
    public int NextSiblingId { get; set; }
    public bool Finished { get; set; }
    public bool GrowingVariantOrder { get; set; }
}

// Filled by AutoMapper from ContentDto when content is saved, so it carries the edited fields by name.
public class ContentInputModel
{
    /// <summary>
    /// ContentId, Obsolete and the create and update times of ContentDto have no counterpart here.
    /// </summary>
    public ContentType ContentType { get; set; }
    public ContentVariantValues ContentVariant { get; set; }
    public PublishStatusValues PublishStatus { get; set; }
    public string ContentString { get; set; }
    public string SecondColumn { get; set; }
    public int EstimatedViewTime { get; set; }
    public int LastUpdateAuthorId { get; set; }
    public string LastUpdateAuthorComment { get; set; }
    public QuizDto Quiz { get; set; }
    public TextQuestionDto TextQuestion { get; set; }
}

public class CourseCommentInputModel
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int NodeId { get; set; }
    public int ContentId { get; set; }
    public CommentType Type { get; set; }
    public DateTime CreateTime { get; set; }
    public string Comment { get; set; }
}

public class ChatBotQuestionInputModel
{
    public int UserId { get; set; }
    /// <summary>
    /// A plain int here, where other models use int?, so an unassigned group is sent as 0.
    /// </summary>
    public int GroupId { get; set; }
    public int CourseId { get; set; }
    public int CourseNodeId { get; set; }
    public int CourseContentItemId { get; set; }
    public string StudentQuestion { get; set; }
    public string ChatBotAnswer { get; set; }
}

public class FeedbackInputModel
{
    public int QuestionAnswersId { get; set; }
    /// <summary>
    /// Can arrive null, because UpdateHandler's range check lets a null grade through.
    /// </summary>
    public int? Grade { get; set; }
    public string Feedback { get; set; }
}

public class ImageInputModel
{
    public byte[] Image { get; set; }
    public string Name { get; set; }
}

public class QuestionAnswerInputModel
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public string Answer { get; set; }
}

public class QuizOptionInputModel
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    /// <summary>
    /// A list, unlike the single OptionSelected of QuizAnswerDto.
    /// </summary>
    public List<int> OptionsSelected { get; set; }
}

public class SurveyAnswerInputModel
{
    public int SurveyId { get; set; }
    public int QuestionId { get; set; }
    public string QuestionText { get; set; }
    public int AnswerData { get; set; }
    public string AnswerText { get; set; }
    public string AnswerDataType { get; set; }
    public string AnswerExplanation { get; set; }
    /// <summary>
    /// Answers carry a UserHash, while SurveyTakenInputModel records the UserId and time
    /// separately.
    /// </summary>
    public string UserHash { get; set; }
}

public class SurveyTakenInputModel
{
    public int SurveyId { get; set; }
    public int UserId { get; set; }
    public DateTime SurveyTime { get; set; }
}
