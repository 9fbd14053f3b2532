/*
 * Checks the group management pages end to end: making, retyping and deleting groups, and giving a
 * group its courses and members. It also checks that enrollments appear and disappear with them.
 * Setup that is not under test goes straight to the API through an administrator client, and pages
 * are then rendered as the user under test through bUnit. xUnit shares one Backend fixture across
 * every test in the class, so the store holds data from other tests too, and every lookup filters
 * by a name used only in its own test. The pages load and save asynchronously, so each step waits
 * for the markup it needs or for a message before it acts again.
 */
using System.Net.Http.Json;
using APIServices.Models;
using BelraNo.Client.Pages.InnerPage;
using Bunit;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;

namespace BelraNo.Tests;

/// <summary>Issue 11: groups made, edited and deleted; their courses and members, and the enrollments that follow.</summary>
public class GroupJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// A shared ten second timeout for the first load of each page.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// User id 1 is used for all setup calls, so setup does not depend on the permissions of the
    /// user under test.
    /// </summary>
    private HttpClient Admin => backend.ClientFor(1);

    /// <summary>
    /// Turns a short name into a name@localhost address and returns only the new user's id. The
    /// members' select lists users by this address.
    /// </summary>
    private async Task<int> NewUser(string name, UserRole role) => (await backend.NewUser(name + "@localhost", role, accessOpen: true)).UserID;

    /// <summary>
    /// Scope is put in front of " button" as a CSS ancestor, so an empty scope matches every button
    /// on the page. First throws when no button has exactly the trimmed text, which lets
    /// WaitForAssertion retry the click.
    /// </summary>
    private static void Click(IRenderedComponent<ManageGroupUsers> cut, string text, string scope = "") =>
        cut.FindAll(scope + " button").First(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public async Task Supervisor_creates_edits_and_deletes_groups_on_groups_manage()
    {
        var sid = await NewUser("sid", UserRole.Supervisor);
        await using var ctx = new ClientContext(backend, sid);
        var page = ctx.Render<ManageGroupUsers>();
        page.WaitForAssertion(() => Assert.Contains("Add a new group", page.Markup), Wait);
        await page.Settle();
        // Opens a new row, names it in the second cell and picks a type in the fourth, then saves
        // from that active row. When type is null the select is left alone, which makes the
        // missing type case.
        async Task Add(string name, string type)
        {
            await page.Settle();
            // The Add button can be briefly absent while the page re-renders after a save, so the
            // click is retried until it succeeds.
            page.WaitForAssertion(() => Click(page, "Add a new group"), Wait);
            page.Find("tr.table-active td:nth-child(2) input").Change(name);
            if (type != null) page.Find("tr.table-active td:nth-child(4) select").Change(type);
            Click(page, "Save", "tr.table-active");
        }
        await Add("Club", null);
        page.WaitForAssertion(() => Assert.Contains("Group needs a group type", page.Markup));
        // Type option "0" maps to GroupTypeId 1, as the next lines check.
        await Add("Club", "0");
        page.WaitForAssertion(() => Assert.Contains("Group successfully created", page.Markup));
        var club = backend.Store.Groups.Single(g => g.Name == "Club" && !g.IsDeleted);
        Assert.Equal(1, club.GroupTypeId);
        // Team is made through the API as a child of Club, so Club now has a live subgroup.
        await Admin.PostAsJsonAsync("groups", new GroupInputModel { Name = "Team", OrganizationId = 1, GroupTypeId = 2, GroupParentId = club.Id, CreatorId = sid });
        // The page is rendered again so that it loads the group made outside it.
        page = ctx.Render<ManageGroupUsers>();
        page.WaitForAssertion(() => Assert.Contains("Team", page.Find("tbody").TextContent), Wait);
        await page.Settle();
        // A group with a live subgroup stays; the subgroup itself goes.
        foreach (var (name, message) in new[] { ("Club", "Cannot delete a group which has subgroups"), ("Team", "Group successfully deleted") })
        {
            // The Delete button is found in the row for each name in turn and waited on, because
            // the table re-renders after each deletion.
            page.WaitForAssertion(() => page.FindAll("tbody tr").First(r => r.TextContent.Contains(name)).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Delete").Click(), TimeSpan.FromSeconds(10));
            Click(page, "Confirm");
            page.WaitForAssertion(() => Assert.Contains(message, page.Markup));
            await page.Settle();
        }
        // The refused deletion left Club in place, and only Team is marked deleted.
        Assert.False(club.IsDeleted);
        Assert.True(backend.Store.Groups.Single(g => g.Name == "Team").IsDeleted);
    }

    [Fact]
    public async Task Supervisor_changes_a_groups_type_on_groups_manage()
    {
        var sam = await NewUser("sam", UserRole.Supervisor);
        await Admin.PostAsJsonAsync("groups", new GroupInputModel { Name = "Debate", OrganizationId = 1, GroupTypeId = 2, CreatorId = 1 });
        await using var ctx = new ClientContext(backend, sam);
        var page = ctx.Render<ManageGroupUsers>();
        // The Edit button sits in the last row whose text contains the name, and it is clicked
        // inside WaitForAssertion until the rows have loaded.
        page.WaitForAssertion(() => page.FindAll("tbody tr").Last(r => r.TextContent.Contains("Debate")).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Edit").Click(), Wait);
        // As with creation, option "0" stores GroupTypeId 1.
        page.WaitForAssertion(() => page.Find("tr.table-active td:nth-child(4) select").Change("0")); // Class, after Study group
        Click(page, "Save", "tr.table-active");
        page.WaitForAssertion(() => Assert.Contains("Group successfully edited", page.Markup));
        Assert.Equal(1, backend.Store.Groups.Single(g => g.Name == "Debate").GroupTypeId);
    }

    [Fact]
    public async Task Teacher_gives_a_group_its_courses_and_members_who_are_enrolled_and_withdrawn()
    {
        var (tina, stu) = (await NewUser("tina", UserRole.Teacher), await NewUser("stu", UserRole.Student));
        // The course and group ids are read from the DTOs returned by the POST, so the later store
        // checks match on exactly these records.
        var course = (await (await Admin.PostAsJsonAsync("courses", new CourseInputModel { CourseName = "Rocks", Name = "Rocks", PublishStatus = 1 })).Content.ReadFromJsonAsync<CourseDto>()).CourseId;
        var group = (await (await Admin.PostAsJsonAsync("groups", new GroupInputModel { Name = "Geo", OrganizationId = 1, GroupTypeId = 1, CreatorId = 1 })).Content.ReadFromJsonAsync<GroupDto>()).GroupId;
        await Admin.PostAsJsonAsync("groups", new GroupInputModel { Name = "Lab", OrganizationId = 1, GroupTypeId = 2, CreatorId = 1 }); // roles loaded last
        await using var ctx = new ClientContext(backend, tina);
        // The organization id is passed as a route string, and the page lists that organization's
        // groups.
        var page = ctx.Render<ManageGroupUsers>(p => p.Add(x => x.OrganizationId, "1"));
        page.WaitForAssertion(() => Assert.Contains("Geo", page.Find("tbody").TextContent), Wait);
        await page.Settle();
        // The link button in the group's row opens its course and member lists below the table.
        page.FindAll("tbody tr").First(r => r.TextContent.Contains("Geo")).QuerySelector("button.btn-link").Click();
        await page.Settle();
        Click(page, "Add an course to the group");
        // Saving the new course row with nothing selected must be refused with a message.
        Click(page, "Save", "tr.table-active");
        page.WaitForAssertion(() => Assert.Contains("No course selected", page.Markup));
        foreach (var role in new[] { null, "1" }) // none, then Student
        {
            // After the refused save the active row is still open, so the second pass reuses it
            // instead of adding another.
            if (page.FindAll("tr.table-active").Count == 0) Click(page, "Add an user to the group");
            page.Find("tr.table-active select").Change(page.FindAll("tr.table-active option").First(o => o.TextContent == "stu@localhost").GetAttribute("value"));
            if (role != null) page.FindAll("tr.table-active select")[1].Change(role);
            Click(page, "Save", "tr.table-active");
            if (role == null) page.WaitForAssertion(() => Assert.Contains("No group role is selected", page.Markup));
            await page.Settle();
        }
        // Only the pass with role "1" is expected to save.
        page.WaitForAssertion(() => Assert.Contains("User successfully added to the group", page.Markup));
        await page.Settle();
        // The add is retried until an active row with a select exists, and the count check keeps a
        // retry from opening a second row.
        page.WaitForAssertion(() => { if (page.FindAll("tr.table-active").Count == 0) Click(page, "Add an course to the group"); page.Find("tr.table-active select"); });
        page.Find("tr.table-active select").Change(page.FindAll("tr.table-active option").First(o => o.TextContent == "Rocks").GetAttribute("value"));
        Click(page, "Save", "tr.table-active");
        page.WaitForAssertion(() => Assert.Contains("Course successfully added to the group", page.Markup));
        await page.Settle();
        // Adding the course enrolled the existing member in it for this group, so enrollment
        // follows membership.
        Assert.Contains(backend.Store.Enrollments, e => e.UserId == stu && e.CourseId == course && e.GroupId == group);
        // The role is changed among the roles of the group's own type, and removing the member withdraws them.
        page.WaitForAssertion(() => page.FindAll("tr").Last(r => r.TextContent.Contains("stu@localhost")).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Edit").Click());
        // The last select in the edited row is the role select, and option "0" is stored as
        // GroupRoleId 1, checked below.
        page.FindAll("tr.table-active select").Last().Change("0"); // Teacher
        Click(page, "Save", "tr.table-active");
        page.WaitForAssertion(() => Assert.Contains("Group user successfully edited", page.Markup));
        await page.Settle();
        Assert.Equal(1, backend.Store.UserGroups.Single(m => m.UserId == stu).GroupRoleId);
        page.FindAll("tr").Last(r => r.TextContent.Contains("stu@localhost")).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Delete").Click();
        page.WaitForAssertion(() => Assert.Contains("User removed from the group", page.Markup));
        // Removing the member from the group also removed their enrollments for it.
        Assert.DoesNotContain(backend.Store.Enrollments, e => e.UserId == stu && e.GroupId == group);
    }

    [Fact]
    public async Task A_member_or_course_the_server_refuses_enrolls_no_one()
    {
        var (stu, mem) = (await NewUser("bay-stu", UserRole.Student), await NewUser("bay-mem", UserRole.Student));
        var kelp = (await (await Admin.PostAsJsonAsync("courses", new CourseInputModel { CourseName = "Kelp", Name = "Kelp", PublishStatus = 1 })).Content.ReadFromJsonAsync<CourseDto>()).CourseId;
        await Admin.PostAsJsonAsync("courses", new CourseInputModel { CourseName = "Tides", Name = "Tides", PublishStatus = 1 });
        var group = (await (await Admin.PostAsJsonAsync("groups", new GroupInputModel { Name = "Bay", OrganizationId = 1, GroupTypeId = 1, CreatorId = 1 })).Content.ReadFromJsonAsync<GroupDto>()).GroupId;
        // The group gets a course and a member through the API, so it has enrollment data before
        // the page acts on it.
        await Admin.PostAsJsonAsync($"groups/{group}/courses/{kelp}", new GroupCourseInputModel { GroupId = group, CourseId = kelp, CreatorId = 1 });
        await Admin.PostAsJsonAsync($"groups/{group}/users?creatorId=1", new UserGroupInputModel { UserId = mem, GroupId = group, GroupRoleId = 2, CreatorId = 1 });
        await using var ctx = new ClientContext(backend, 1);
        var page = ctx.Render<ManageGroupUsers>(p => p.Add(x => x.OrganizationId, "1"));
        page.WaitForAssertion(() => Assert.Contains("Bay", page.Find("tbody").TextContent), Wait);
        await page.Settle();
        page.FindAll("tbody tr").First(r => r.TextContent.Contains("Bay")).QuerySelector("button.btn-link").Click();
        await page.Settle();
        Click(page, "Add an user to the group");
        page.Find("tr.table-active select").Change(page.FindAll("tr.table-active option").First(o => o.TextContent == "bay-stu@localhost").GetAttribute("value"));
        page.FindAll("tr.table-active select")[1].Change("1"); // Student
        await Admin.DeleteAsync($"groups/{group}"); // meanwhile, in another window
        Click(page, "Save", "tr.table-active");
        // The user is chosen before the group is deleted and saved after, so the server refuses
        // the save and the page reports it.
        page.WaitForAssertion(() => Assert.Contains("Could not add user to the group", page.Markup));
        await page.Settle();
        Click(page, "Add an course to the group");
        page.Find("tr.table-active select").Change(page.FindAll("tr.table-active option").First(o => o.TextContent == "Tides").GetAttribute("value"));
        Click(page, "Save", "tr.table-active");
        page.WaitForAssertion(() => Assert.Contains("Could not add course to the group", page.Markup));
        // No enrollment of any user remains for the deleted group, including the member added
        // through the API.
        Assert.DoesNotContain(backend.Store.Enrollments, e => e.GroupId == group);
    }

    [Fact]
    public async Task A_member_of_a_retyped_group_is_saved_only_with_a_role_of_the_new_type()
    {
        var stu = await NewUser("cove-stu", UserRole.Student);
        var group = (await (await Admin.PostAsJsonAsync("groups", new GroupInputModel { Name = "Cove", OrganizationId = 1, GroupTypeId = 1, CreatorId = 1 })).Content.ReadFromJsonAsync<GroupDto>()).GroupId;
        await Admin.PostAsJsonAsync($"groups/{group}/users?creatorId=1", new UserGroupInputModel { UserId = stu, GroupId = group, GroupRoleId = 2, CreatorId = 1 });
        // The group is switched to type 2 after the member was given role 2 under type 1.
        await Admin.PutAsJsonAsync($"groups/{group}", new GroupInputModel { Name = "Cove", OrganizationId = 1, GroupTypeId = 2, CreatorId = 1 });
        await using var ctx = new ClientContext(backend, 1);
        var page = ctx.Render<ManageGroupUsers>(p => p.Add(x => x.OrganizationId, "1"));
        page.WaitForAssertion(() => Assert.Contains("Cove", page.Find("tbody").TextContent), Wait);
        await page.Settle();
        page.FindAll("tbody tr").First(r => r.TextContent.Contains("Cove")).QuerySelector("button.btn-link").Click();
        await page.Settle();
        page.WaitForAssertion(() => page.FindAll("tr").Last(r => r.TextContent.Contains("cove-stu@localhost")).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Edit").Click());
        Click(page, "Save", "tr.table-active"); // the Student role of the former type is not among the new type's roles
        // Saving without touching the role select is refused, because the old role is not among
        // the choices for the new type.
        page.WaitForAssertion(() => Assert.Contains("No group role is selected", page.Markup));
        await page.Settle();
        page.FindAll("tr").Last(r => r.TextContent.Contains("cove-stu@localhost")).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Edit").Click();
        page.FindAll("tr.table-active select").Last().Change("1"); // Member
        Click(page, "Save", "tr.table-active");
        page.WaitForAssertion(() => Assert.Contains("Group user successfully edited", page.Markup));
        // Option "1" among the new type's roles is stored as GroupRoleId 4.
        Assert.Equal(4, backend.Store.UserGroups.Single(m => m.UserId == stu).GroupRoleId);
    }

    [Fact]
    public async Task Supervisor_changes_a_groups_type_on_myorggroups()
    {
        var sue = await NewUser("sue", UserRole.Supervisor);
        await Admin.PostAsJsonAsync("groups", new GroupInputModel { Name = "Chess", OrganizationId = 1, GroupTypeId = 2, CreatorId = 1 });
        await using var ctx = new ClientContext(backend, sue);
        var page = ctx.Render<MyOrgGroups>();
        page.WaitForAssertion(() => page.FindAll("tbody tr").Last(r => r.TextContent.Contains("Chess")).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Edit").Click(), Wait);
        // A group of type 2 shows option "1" as selected, which is the type id minus one, the same
        // mapping used on groups manage.
        page.WaitForAssertion(() => Assert.Equal("1", page.FindAll("tr.table-active select")[0].GetAttribute("value"))); // Study group
        page.FindAll("tr.table-active select")[0].Change("0"); // Class
        page.FindAll("tr.table-active button").First(b => b.TextContent.Trim() == "Save").Click();
        page.WaitForAssertion(() => Assert.Contains("Group successfully edited", page.Markup));
        // Choosing "0" stored GroupTypeId 1, so both pages store the type the same way.
        Assert.Equal(1, backend.Store.Groups.Single(g => g.Name == "Chess").GroupTypeId);
    }
}
