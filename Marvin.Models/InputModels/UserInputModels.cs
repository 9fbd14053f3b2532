/*
 * Input shapes for a user's profile, badges, points, engagement ratings, node visits and course
 * sessions.
 */
namespace Marvin.Models.InputModels;

public class UserInputModel
{
    public string DisplayName { get; set; }
    public string ProfileImage { get; set; }
}

public class UserBadgeInputModel
{
    public int UserId { get; set; }
    public string BadgeName { get; set; }
}

public class UserDetailsInputModel
{
    public int UserId { get; set; }
    /// <summary>
    /// Nullable. SaveWidgetResultsModel carries this together with a UserBadgeInputModel.
    /// </summary>
    public int? Points { get; set; }
}

public class UserEngagementResultsInputModel
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public int QuestionId { get; set; }
    public int Rating { get; set; }
    public DateTime LocalOpenTime { get; set; }
    public DateTime LocalCloseTime { get; set; }
}

public class UserNodeVisitInputModel
{
    public int UserId { get; set; }
    public int CourseId { get; set; }
    /// <summary>
    /// Nullable here, while CourseId and NodeId are required ints.
    /// </summary>
    public int? GroupId { get; set; }
    public int NodeId { get; set; }
    public int ContentId { get; set; }
    public int VariantId { get; set; }
    /// <summary>
    /// These have no defaults, unlike UserNodeVisitDto, so they stay DateTime.MinValue unless the
    /// caller sets them.
    /// </summary>
    public DateTime VisitTime { get; set; }
    public DateTime LeaveTime { get; set; }
}

public class UserSessionInputModel
{
    public int UserCourseId { get; set; }
    public Guid RegistrationGuid { get; set; }
}
