// Stands in for the backend's database: an in-memory store, seeded from appsettings.json ("Store").
namespace MarvinApi.Data;

public partial class Store
{
    public List<StoredUser> Users { get; set; } = new();
    public List<StoredOrganization> Organizations { get; set; } = new();

    public Store(IConfiguration configuration) => configuration.GetSection("Store").Bind(this);
}

public class StoredUser
{
    public int Id { get; set; }
    public string Email { get; set; }
    public string DisplayName { get; set; }
    public string Role { get; set; } // Student|Author|Teacher|Supervisor|Sysadmin
    public int OrganizationId { get; set; }
    public bool AccessOpen { get; set; }
}

public class StoredOrganization
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string LongName { get; set; }
}
