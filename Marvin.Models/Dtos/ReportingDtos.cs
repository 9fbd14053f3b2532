/*
 * Report shapes filled from the reporting and statistics services. Progress data nests three
 * levels: a ProgressPageDto per group holds a CourseStatisticDto per course, which holds a
 * StatisticDto per user. Grading rows pair a question answer id with the answer, grade and
 * feedback. Quiz results give counts plus two doubles. The drop-down classes share an Id and Name
 * shape for report filters. UserCourseDetail carries one student's time spent, comments, chatbot
 * questions, engagement and completion.
 */
namespace Marvin.Models.Dtos;

public class AzureLogInformationDto
{
    public DateTime TimestampUTC { get; set; }
    public string Message { get; set; }
    public int SeverityLevel { get; set; }
    public string ClientCountryOrRegion { get; set; }
    public string ClientCity { get; set; }
    public string ClientIP { get; set; }
    public string ClientType { get; set; }
    public string DeviceName { get; set; }
}

public class GraderDto
{
    public int QuestionAnswersId { get; set; }
    public int CourseId { get; set; }
    public int? GroupId { get; set; }
    public string CourseName { get; set; }
    public string UserName { get; set; }
    public int QuizNumber { get; set; }
    public string Feedback { get; set; }
}

public class QuestionAnswerStringsDto
{
    public int QuestionAnswersId { get; set; }
    public string UserName { get; set; }
    public string QuestionTitle { get; set; }
    public string Answer { get; set; }
    /// <summary>
    /// Grade is nullable and is not checked here. GroupCourseResultsViewModel rejects values
    /// outside 0 to 100 before sending the grade back in a FeedbackInputModel.
    /// </summary>
    public int? Grade { get; set; }
    public string Feedback { get; set; }
}

public class QuizResultsDto
{
    public string UserName { get; set; }
    public int Correct { get; set; }
    public int Wrong { get; set; }
    public int Attempted { get; set; }
    public int TotalQuizzes { get; set; }
    /// <summary>
    /// These two doubles arrive as given; nothing here derives them from Correct, Attempted or
    /// TotalQuizzes.
    /// </summary>
    public double CorrectAttempted { get; set; }
    public double CorrectTotal { get; set; }
}

public class ProgressPageDto
{
    public string GroupName { get; set; }
    public List<CourseStatisticDto> CourseStatisticDtos { get; set; }
}

public class CourseStatisticDto
{
    public string CourseName { get; set; }
    public List<StatisticDto> StatisticDtos { get; set; }
}

public class StatisticDto
{
    public string UserName { get; set; }
    public double PercentageDone { get; set; }
    public int TotalCorrect { get; set; }
    public int AnsweredQuestions { get; set; }
    public int? Rating { get; set; }
    public string Comment { get; set; }
}

public class SurveyQuestionDto
{
    public int Id { get; set; }
    public string QuestionText { get; set; }
    public string AnswerDataType { get; set; }
}

public class GroupDropDownDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class CourseDropDownDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class ModuleDropDownDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class QuizDropDownDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class NodeDropDownDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class UserQuizEngagementResult
{
    public int OrderNumber { get; set; }
    public string DisplayName { get; set; }
    public List<QuizEngagementBlock> QuizEnagementBlocks { get; set; }
}

public class QuizEngagementBlock
{
    /// <summary>
    /// Both members are nullable, so a block may lack a quiz number or an engagement value.
    /// </summary>
    public int? Quiz { get; set; }
    public double? Engagement { get; set; }
}

/// <summary>
/// InsightsViewModel pages lists of this class twenty rows at a time. TotalTimeSpent is a TimeSpan
/// here, while the grid row holds time as a string.
/// </summary>
public class UserCourseDetail
{
    public string DisplayName { get; set; }
    public TimeSpan TotalTimeSpent { get; set; }
    public List<UserComment> DeserializedComments { get; set; }
    public List<UserChatBotQuestion> DeserializedUserChatBotQuestions { get; set; }
    public double? AverageEngagement { get; set; }
    public int TotalCorrectAnswers { get; set; }
    public double? PercentageCompleted { get; set; }
}

public class UserComment
{
    public string CommentText { get; set; }
}

public class UserChatBotQuestion
{
    public string StudentQuestion { get; set; }
    public string ChatBotAnswer { get; set; }
}
