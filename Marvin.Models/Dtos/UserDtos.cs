/*
 * User-facing shapes: account info, registration input, course enrollment, badges, points,
 * engagement survey questions, node visits, answers, and a bundle of widget results. Only
 * RegisterParameters carries validation attributes, and only UserNodeVisitDto sets a value itself.
 */
using System.ComponentModel.DataAnnotations;
using Marvin.Models.Constants;
using Marvin.Models.InputModels;

namespace Marvin.Models.Dtos;

public class UserInfoDto
{
    public int UserID { get; set; }
    public string UserName { get; set; }
    public string DisplayName { get; set; }
    public string ProfileImage { get; set; }
    public string OrganizationName { get; set; }
    /// <summary>
    /// ManageGroupViewModel walks this list for users who are not Sysadmin. OrganizationName is a
    /// separate single string.
    /// </summary>
    public List<OrganizationDto> Organizations { get; set; }
    public UserRole UserRole { get; set; }
    public bool AccessOpen { get; set; }
    public DateTime LastLoginDate { get; set; }
    public DateTime AccessDateCreated { get; set; }
}

public class RegisterParameters
{
    /// <summary>
    /// Required and EmailAddress apply only when data-annotation validation runs on the object. The
    /// other members carry no attributes, so an empty DisplayName passes.
    /// </summary>
    [Required]
    [EmailAddress]
    public string Email { get; set; }
    public string DisplayName { get; set; }
    public UserRole UserRole { get; set; }
    public bool AccessOpen { get; set; }
}

public class UserCourseDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int? GroupId { get; set; }
    public string GroupName { get; set; }
    public CourseDto Course { get; set; }
    public DateTime EnrollStart { get; set; }
    public DateTime? EnrollEnd { get; set; }
    public DateTime CurrentTime { get; set; }
    public bool IsEditor { get; set; }
    public Guid RegistrationGuid { get; set; }
}

public class UserBadgeDto
{
    public string BadgeName { get; set; }
}

public class UserDetailsDto
{
    public int? Points { get; set; }
}

public class UserEngagementSurveyDto
{
    public int QuestionId { get; set; }
    public string Question { get; set; }
    public string QuestionAdjective { get; set; }
    /// <summary>
    /// Nothing here checks that Min is at most Max.
    /// </summary>
    public int Min { get; set; }
    public int Max { get; set; }
}

// A new one starts a visit now (the reader measures the stay from it).
public class UserNodeVisitDto
{
    /// <summary>
    /// DateTime.UtcNow is read when the object is built, so VisitTime is in UTC. LeaveTime stays
    /// DateTime.MinValue until it is assigned.
    /// </summary>
    public DateTime VisitTime { get; set; } = DateTime.UtcNow;
    public DateTime LeaveTime { get; set; }
}

public class QuestionAnswerDto
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public string Answer { get; set; }
}

public class QuizAnswerDto
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public int OptionSelected { get; set; }
    public bool CorrectAnswer { get; set; }
}

/// <summary>
/// Either part may be left null; nothing here requires both.
/// </summary>
public class SaveWidgetResultsModel
{
    public UserBadgeInputModel BadgeResults { get; set; }
    public UserDetailsInputModel PointResults { get; set; }
}
