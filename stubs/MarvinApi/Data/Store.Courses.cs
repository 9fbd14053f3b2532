// Stands in for the backend's database, course side: courses, node trees, contents, answers, enrolments,
// visits, surveys and blobs, in memory. Seeds (languages, surveys, engagement questions, and a blank placeholder for the
// client's default course cover) come from appsettings.json "CourseSeed", bound in Endpoints/Courses.cs.
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;

namespace MarvinApi.Data;

public partial class Store
{
    public List<StoredCourse> Courses { get; set; } = new();
    public List<StoredNode> Nodes { get; set; } = new();
    /// <summary>The last node id handed out; like a database identity, ids of deleted nodes are not used again.</summary>
    public int LastNodeId { get; set; }
    /// <summary>Contents of nodes; ContentDto.Quiz / TextQuestion hold the quiz (with options) and the open question.</summary>
    public List<StoredContent> Contents { get; set; } = new();
    public List<StoredComment> Comments { get; set; } = new();
    public List<ChatBotQuestionInputModel> ChatBotQuestions { get; set; } = new();
    public List<StoredQuizAnswer> QuizAnswers { get; set; } = new();
    public List<StoredQuestionAnswer> QuestionAnswers { get; set; } = new();
    /// <summary>User-course enrolments, directly (GroupId null) or via a group. Last visited node = latest NodeVisits entry.</summary>
    public List<StoredEnrollment> Enrollments { get; set; } = new();
    public List<UserNodeVisitInputModel> NodeVisits { get; set; } = new();
    public List<StoredReview> Reviews { get; set; } = new();
    public List<StoredSurvey> Surveys { get; set; } = new();
    public List<SurveyAnswerInputModel> SurveyAnswers { get; set; } = new();
    public List<SurveyTakenInputModel> SurveysTaken { get; set; } = new();
    public List<StoredEngagementQuestion> EngagementQuestions { get; set; } = new();
    public List<UserEngagementResultsInputModel> EngagementResults { get; set; } = new();
    public List<LanguageDto> Languages { get; set; } = new();
    public string DefaultCulture { get; set; } = "en-US";
    /// <summary>Uploaded images by path, e.g. "courseblobs/c-5/a.png", "userblobs/u-1/me.png".</summary>
    public Dictionary<string, StoredBlob> Blobs { get; set; } = new();
    /// <summary>Chat bot index: sentences of the published text per "courseId/variant".</summary>
    public Dictionary<string, List<string>> ChatBotData { get; set; } = new();
}

public class StoredCourse : CourseDto
{
    public int CreatorId { get; set; }
    public int PublishStatus { get; set; }
    public string Language { get; set; }
    public bool ContentBlocksOrderedList { get; set; }
    public DateTime CreateTime { get; set; }
}

/// <summary>A node of a course tree (Parent null = root; Children = child ids in order). ContentDtos stays unused here.</summary>
public class StoredNode : CourseNodeDto
{
    public int CourseId { get; set; }
}

public class StoredContent : ContentDto
{
    public int CourseId { get; set; }
    public int NodeId { get; set; }
    public string Culture { get; set; }
}

public class StoredComment : CourseCommentInputModel
{
    public int Id { get; set; }
}

public class StoredQuizAnswer
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public int QuizId { get; set; }
    public int OptionSelected { get; set; }
    public bool CorrectAnswer { get; set; }
    public DateTime Time { get; set; }
}

public class StoredQuestionAnswer
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public string Answer { get; set; }
    public int? Grade { get; set; }
    public string Feedback { get; set; }
    public DateTime Time { get; set; }
}

public class StoredEnrollment
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int? GroupId { get; set; }
    public DateTime EnrollStart { get; set; }
    public DateTime? EnrollEnd { get; set; }
    public Guid RegistrationGuid { get; set; }
}

public class StoredReview
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int? GroupId { get; set; }
    public int? Rating { get; set; }
    public string Comment { get; set; }
}

/// <summary>A survey shown before or after a course (CourseId 0 = every course).</summary>
public class StoredSurvey
{
    public int Id { get; set; }
    public int CourseId { get; set; }
    public string When { get; set; } // before|after
    public List<SurveyQuestionDto> Questions { get; set; } = new();
}

public class StoredEngagementQuestion : UserEngagementSurveyDto
{
    public string Language { get; set; }
}

public class StoredBlob
{
    public byte[] Bytes { get; set; }
    public string ContentType { get; set; }
}
