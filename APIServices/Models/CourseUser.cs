namespace APIServices.Models;

/// <summary>An enrolment joined with its user, for the course users grid.</summary>
public class CourseUser
{
    public int UserId { get; set; }
    public int? GroupId { get; set; }
    public int CourseId { get; set; }
    public string UserName { get; set; }
    public string Mail { get; set; }
}
