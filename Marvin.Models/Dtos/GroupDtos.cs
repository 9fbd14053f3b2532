/*
 * Group and organization shapes. A GroupDto nests its type, organization and creator as whole
 * objects and its subgroups as further GroupDto items, while parents are kept as nullable ids. The
 * link classes pair a group with a course, or a user with a group and a role.
 */
namespace Marvin.Models.Dtos;

public class OrganizationDto
{
    public int OrganizationId { get; set; }
    public string Name { get; set; }
    public string LongName { get; set; }
    public string LogoURL { get; set; }
    public int? OrganizationParentId { get; set; }
}

public class GroupDto
{
    public int GroupId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int? GroupParentId { get; set; }
    public GroupTypeDto GroupType { get; set; }
    public OrganizationDto Organization { get; set; }
    public UserInfoDto Creator { get; set; }
    public DateTime CreateTime { get; set; }
    /// <summary>
    /// The group grid leaves out rows with this set, and a subgroup with it set does not block
    /// deleting its parent.
    /// </summary>
    public bool IsDeleted { get; set; }
    public List<GroupDto> SubGroups { get; set; }
}

public class GroupTypeDto
{
    public int GroupTypeId { get; set; }
    public string Name { get; set; }
}

public class GroupRoleDto
{
    public int GroupRoleId { get; set; }
    public string Name { get; set; }
}

public class GroupCourseDto
{
    public CourseDto Course { get; set; }
    public GroupDto Group { get; set; }
}

public class UserGroupDto
{
    public int UserGroupId { get; set; }
    public UserInfoDto User { get; set; }
    public GroupDto Group { get; set; }
    public GroupRoleDto GroupRole { get; set; }
    public int CreatorId { get; set; }
}
