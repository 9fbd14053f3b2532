using BelraNo.Client.Pages.InnerPage;
using Bunit;

namespace BelraNo.Tests;

public class AccountJobTests(Backend backend) : IClassFixture<Backend>
{
    [Fact]
    public void User_page_lists_enrolled_courses()
    {
        using var ctx = new ClientContext(backend, 1);
        var page = ctx.Render<User>();
        page.WaitForAssertion(() => Assert.Contains("Enrolled Courses", page.Markup), TimeSpan.FromSeconds(10));
    }
}
