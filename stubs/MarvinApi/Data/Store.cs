// Stands in for the backend's database: an in-memory store, seeded from appsettings.json ("Store").
using Marvin.Models.Constants;
using Marvin.Models.Dtos;

namespace MarvinApi.Data;

public partial class Store
{
    public List<StoredUser> Users { get; set; } = new();
    public List<StoredOrganization> Organizations { get; set; } = new();
    public List<StoredOrganizationCourse> OrganizationCourses { get; set; } = new(); // course linked to an organization
    public List<StoredAgreement> Agreements { get; set; } = new();
    public List<StoredAgreementText> AgreementTexts { get; set; } = new();
    public List<StoredUserAgreement> UserAgreements { get; set; } = new(); // consent (true) / withdrawal (false) records
    public List<StoredGroupType> GroupTypes { get; set; } = new();
    public List<StoredGroupRole> GroupRoles { get; set; } = new();
    public List<StoredGroup> Groups { get; set; } = new();
    public List<StoredUserGroup> UserGroups { get; set; } = new(); // group members with their role
    public List<StoredGroupCourse> GroupCourses { get; set; } = new(); // courses assigned to a group
    public List<StoredSession> Sessions { get; set; } = new();
    public List<AzureLogInformationDto> Logs { get; set; } = new(); // backend and client (ingested) log events

    public Store(IConfiguration configuration) => configuration.GetSection("Store").Bind(this);

    /// <summary>Role claim names by UserRole value.</summary>
    public static readonly string[] RoleNames = { "None", "Student", "Author", "Teacher", "Supervisor", "Sysadmin" };

    public static int NextId(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;

    public OrganizationDto OrganizationInfo(StoredOrganization o) =>
        new() { OrganizationId = o.Id, Name = o.Name, LongName = o.LongName, LogoURL = o.LogoURL, OrganizationParentId = o.ParentId };

    /// <summary>A user as the client sees it; Organizations is never null.</summary>
    public UserInfoDto UserInfo(StoredUser u)
    {
        var org = Organizations.FirstOrDefault(o => o.Id == u.OrganizationId);
        return new UserInfoDto
        {
            UserID = u.Id, UserName = u.Email, DisplayName = u.DisplayName, ProfileImage = u.ProfileImage,
            OrganizationName = org?.Name, Organizations = org == null ? new() : new() { OrganizationInfo(org) },
            UserRole = Enum.TryParse<UserRole>(u.Role, true, out var role) ? role : UserRole.None,
            AccessOpen = u.AccessOpen, LastLoginDate = u.LastLogin, AccessDateCreated = u.CreatedAt
        };
    }

    public UserInfoDto UserInfo(int userId) => Users.FirstOrDefault(u => u.Id == userId) is { } u ? UserInfo(u) : null;

    /// <summary>A group with its type, organization, creator and (one level of) subgroups.</summary>
    public GroupDto GroupInfo(StoredGroup g, bool withSubGroups = true) => new()
    {
        GroupId = g.Id, Name = g.Name, Description = g.Description, GroupParentId = g.ParentId,
        GroupType = GroupTypes.FirstOrDefault(t => t.Id == g.GroupTypeId) is { } t ? new GroupTypeDto { GroupTypeId = t.Id, Name = t.Name } : null,
        Organization = Organizations.FirstOrDefault(o => o.Id == g.OrganizationId) is { } o ? OrganizationInfo(o) : null,
        Creator = UserInfo(g.CreatorId), CreateTime = g.CreateTime, IsDeleted = g.IsDeleted,
        SubGroups = withSubGroups ? Groups.Where(c => c.ParentId == g.Id).Select(c => GroupInfo(c, false)).ToList() : new()
    };
}

public class StoredUser
{
    public int Id { get; set; }
    public string Email { get; set; }
    public string DisplayName { get; set; }
    public string Role { get; set; } // Student|Author|Teacher|Supervisor|Sysadmin
    public int OrganizationId { get; set; } // 0 = none
    public bool AccessOpen { get; set; }
    public string ProfileImage { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime LastLogin { get; set; }
    public int? Points { get; set; }
    public List<string> Badges { get; set; } = new();
}

public class StoredOrganization
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string LongName { get; set; }
    public string LogoURL { get; set; }
    public int? ParentId { get; set; }
}

public class StoredOrganizationCourse { public int OrganizationId { get; set; } public int CourseId { get; set; } public int CreatorId { get; set; } }

public class StoredAgreement
{
    public int Id { get; set; }
    public int OrganizationId { get; set; }
    public int CreatorUserId { get; set; }
    public string Type { get; set; }
    public int Version { get; set; }
    public bool Active { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }
}

public class StoredAgreementText
{
    public int Id { get; set; }
    public int AgreementId { get; set; }
    public string Text { get; set; }
    public string Language { get; set; }
    public string Author { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }
}

public class StoredUserAgreement { public int Id { get; set; } public int UserId { get; set; } public int AgreementId { get; set; } public bool Accepted { get; set; } public DateTime Time { get; set; } }

/// <summary>A group type; OrganizationId 0 = offered to every organization.</summary>
public class StoredGroupType { public int Id { get; set; } public int OrganizationId { get; set; } public string Name { get; set; } }

/// <summary>A role within a group type; Teaches marks the roles whose members teach the group (gradebook, insights).</summary>
public class StoredGroupRole { public int Id { get; set; } public int GroupTypeId { get; set; } public string Name { get; set; } public bool Teaches { get; set; } }

public class StoredGroup
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int? ParentId { get; set; }
    public int OrganizationId { get; set; }
    public int GroupTypeId { get; set; }
    public int CreatorId { get; set; }
    public DateTime CreateTime { get; set; }
    public bool IsDeleted { get; set; }
}

public class StoredUserGroup { public int Id { get; set; } public int UserId { get; set; } public int GroupId { get; set; } public int GroupRoleId { get; set; } public int CreatorId { get; set; } }

public class StoredGroupCourse { public int GroupId { get; set; } public int CourseId { get; set; } public int CreatorId { get; set; } }

public class StoredSession { public int UserId { get; set; } public int UserCourseId { get; set; } public Guid RegistrationGuid { get; set; } public DateTime Start { get; set; } }
