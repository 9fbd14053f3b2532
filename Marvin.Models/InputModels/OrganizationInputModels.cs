/*
 * Input shapes for creating organizations and groups, and for linking a course or user to an
 * organization or group. Each link records a CreatorId. GroupInputModel holds the organization,
 * type and creator as flat ids where GroupDto holds objects.
 */
namespace Marvin.Models.InputModels;

public class OrganizationInputModel
{
    public string Name { get; set; }
    public string LongName { get; set; }
    public string LogoURL { get; set; }
    public int? OrganizationParentId { get; set; }
}

public class OrganizationCourseInputModel
{
    public int CourseId { get; set; }
    public int OrganizationId { get; set; }
    public int CreatorId { get; set; }
}

public class OrganizationUserInputModel
{
    public int UserId { get; set; }
    public int OrganizationId { get; set; }
    public int CreatorId { get; set; }
}

// Filled by AutoMapper from GroupDto (Organization/GroupType/Creator ids mapped explicitly).
public class GroupInputModel
{
    public string Name { get; set; }
    public string Description { get; set; }
    public int? GroupParentId { get; set; }
    public int OrganizationId { get; set; }
    public int GroupTypeId { get; set; }
    /// <summary>
    /// ManageGroupViewModel fills GroupDto.Creator before mapping (on edit, only when it is null),
    /// so this id comes from that object.
    /// </summary>
    public int CreatorId { get; set; }
}

public class GroupCourseInputModel
{
    public int CourseId { get; set; }
    public int GroupId { get; set; }
    public int CreatorId { get; set; }
}

public class UserGroupInputModel
{
    public int UserId { get; set; }
    public int GroupId { get; set; }
    public int GroupRoleId { get; set; }
    public int CreatorId { get; set; }
}
