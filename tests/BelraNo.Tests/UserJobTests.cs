/*
 * Drives the user management and course enrollment pages through bUnit, acting as the sysadmin (id
 * 1) or as freshly created users. Each test asserts both the toast shown and the resulting rows in
 * backend.Store. Every test uses distinct emails because the fixture's store is shared by all
 * tests in the class. UsersPage waits for a loaded grid, and Add fills and submits the add-user
 * form without waiting for any result, leaving that to the caller.
 */
using APIServices.Implementations;
using BelraNo.Client.Pages.InnerPage;
using Bunit;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Forms;

namespace BelraNo.Tests;

/// <summary>Jobs 5 (/users/manage) and 6 (/CourseUsers).</summary>
public class UserJobTests(Backend backend) : IClassFixture<Backend>
{
    private static IRenderedComponent<ManageUsers> UsersPage(ClientContext ctx)
    {
        var page = ctx.Render<ManageUsers>();
        // The seeded sysadmin row is the readiness signal, so any test using this helper fails
        // after ten seconds if that row never renders.
        page.WaitForAssertion(() => Assert.Contains("sysadmin@localhost", page.Find("tbody").TextContent), TimeSpan.FromSeconds(10));
        return page;
    }

    private static async Task Add(IRenderedComponent<ManageUsers> page, string email, string role)
    {
        page.Change("#addUser input", email);
        page.Change("#addUser select:not(.shadow-none)", role); // the Access select; a Supervisor also gets an organization select
        // The form enclosing #addUser is submitted on the renderer's dispatcher; callers then wait
        // on a toast or validation message themselves.
        await page.InvokeAsync(() => page.Find("#addUser").Closest("form").SubmitAsync());
    }


    [Fact]
    public async Task Sysadmin_adds_a_user_who_shows_in_the_grid()
    {
        using var ctx = new ClientContext(backend, 1);
        var page = UsersPage(ctx);

        await Add(page, "ada@test", "Teacher");

        page.Toast("User has been created");
        var stored = backend.Store.Users.Single(u => u.Email == "ada@test");
        // The new user should take the Teacher role and organization 1.
        Assert.Equal(("Teacher", 1), (stored.Role, stored.OrganizationId));
        page.WaitForAssertion(() => Assert.Contains("ada@test", page.Find("tbody").TextContent));
    }

    [Fact]
    public async Task Adding_refuses_a_bad_email_a_known_email_and_a_higher_role()
    {
        var sup = await backend.NewUser("sup-add@test", UserRole.Supervisor);
        using var ctx = new ClientContext(backend, sup.UserID);
        var page = UsersPage(ctx);
        // Closes reports whether the Add button carries data-bs-dismiss, meaning a click would
        // close the modal.
        bool Closes() => page.FindAll("#addUser button").First(b => b.TextContent == "Add").HasAttribute("data-bs-dismiss");
        Assert.False(Closes()); // an empty form keeps the modal open

        await Add(page, "not-an-email", "Student");
        page.WaitForAssertion(() => Assert.Contains("The Email field is not a valid e-mail address.", page.Markup));
        Assert.False(Closes());
        // This address passes client-side validation, so the button may close the modal, but the
        // backend refuses the duplicate and only a toast reports it.
        await Add(page, "sysadmin@localhost", "Student");
        page.Toast("User with this email already exists");
        Assert.True(Closes());
        // Sysadmin ranks above the supervisor doing the adding, so it is refused.
        await Add(page, "boss@test", "Sysadmin");
        page.Toast("Cannot create an user with higher access");

        Assert.DoesNotContain(backend.Store.Users, u => u.Email is "not-an-email" or "boss@test");
    }

    [Fact]
    public async Task Supervisor_edits_a_lower_user_but_not_a_higher_one_or_themself()
    {
        var sup = await backend.NewUser("sup-edit@test", UserRole.Supervisor);
        var student = await backend.NewUser("stu-edit@test", UserRole.Student);
        using var ctx = new ClientContext(backend, sup.UserID);
        var page = UsersPage(ctx);

        // A supervisor may not save edits to a higher user or to themself, and each refusal is
        // shown as a toast.
        page.Command("sysadmin@localhost", "Edit");
        page.Click("tr.table-active button", "Save");
        page.Toast("Cannot modify user with higher access");
        page.Command("sup-edit@test", "Edit");
        page.Command("sup-edit@test", "Save");
        page.Toast("Error: Cannot modify yourself");
        page.Command("stu-edit@test", "Edit");
        page.Change("tr.table-active select", ""); // the organization picker, cleared
        page.Change("tr.table-active select", "Teacher", 1); // after the organization picker
        page.Command("stu-edit@test", "Save");
        page.Toast("User successfully updated");

        Assert.Equal("Teacher", backend.Store.Users.Single(u => u.Id == student.UserID).Role);
        // The earlier refused edit left the sysadmin's role unchanged.
        Assert.Equal("Sysadmin", backend.Store.Users.Single(u => u.Id == 1).Role);
    }

    [Fact]
    public async Task Delete_asks_first_and_keeps_a_user_with_dependent_data()
    {
        var gone = await backend.NewUser("gone@test", UserRole.Student);
        var kept = await backend.NewUser("kept@test", UserRole.Student);
        // The agreement row is the dependent data that makes the later delete of this user fail.
        backend.Store.UserAgreements.Add(new() { UserId = kept.UserID, AgreementId = 1, Accepted = true });
        using var ctx = new ClientContext(backend, 1);
        var page = UsersPage(ctx);

        page.Command("gone@test", "Delete");
        page.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete user: gone?", page.Find(".k-window").TextContent));
        page.Click(".k-window button", "Confirm");
        page.Toast("The user has been deleted.");
        // The first dialog must be gone before the next Delete, or ".k-window button" could match
        // the old dialog's Confirm.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".k-window")));
        page.Command("kept@test", "Delete");
        page.Click(".k-window button", "Confirm");
        page.Toast("Cannot delete user because of dependent data.");

        Assert.DoesNotContain(backend.Store.Users, u => u.Id == gone.UserID);
        Assert.Contains(backend.Store.Users, u => u.Id == kept.UserID);
    }

    [Fact]
    public async Task Import_previews_the_file_and_adds_its_users()
    {
        using var ctx = new ClientContext(backend, 1);
        var page = UsersPage(ctx);
        page.Click("button", "Import");
        // The dialog's Import button stays disabled until a file has been read.
        page.WaitForAssertion(() => Assert.True(page.FindAll(".k-window button").First(b => b.TextContent.Contains("Import")).HasAttribute("disabled")));

        page.Change(".k-window select:not(.shadow-none)", "Author");
        // The blank line between the two addresses is expected to be skipped, leaving exactly two
        // imported users.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("imp1@test\n\nimp2@test\n", "users.txt"));
        page.WaitForAssertion(() => Assert.Contains("imp2@test", page.Find(".k-window tbody").TextContent));
        page.Click(".k-window button", "Import");
        page.Toast("Users have been added.");

        var imported = backend.Store.Users.Where(u => u.Email.StartsWith("imp")).ToList();
        // Display names come out as the part of each address before "@", in file order.
        Assert.Equal(["imp1", "imp2"], imported.Select(u => u.DisplayName));
        Assert.All(imported, u => Assert.Equal(("Author", 1), (u.Role, u.OrganizationId)));
    }

    [Fact]
    public async Task Course_enrollments_save_without_a_picked_user_enrolls_nobody()
    {
        var orgs = new OrganizationApi(backend.ClientFor(1));
        var org = await orgs.AddOrganization(new OrganizationInputModel { Name = "Quiet org" });
        var course = await new CourseApi(backend.ClientFor(1)).AddCourse(new CourseInputModel { Name = "Quiet", CourseName = "Quiet course" });
        await orgs.AddOrganizationCourse(org.OrganizationId, course.CourseId, new OrganizationCourseInputModel());
        // The supervisor belongs to an organization that has one course and no enrollments at all.
        var sup = await backend.NewUser("quiet-sup@test", UserRole.Supervisor);
        await orgs.AddOrganizationUser(org.OrganizationId, sup.UserID, new OrganizationUserInputModel());
        using var ctx = new ClientContext(backend, sup.UserID);
        var page = ctx.Render<UserCourse>();
        page.WaitForAssertion(() => Assert.Contains("Quiet course", page.Markup), TimeSpan.FromSeconds(10));
        page.Click("tbody tr button", "+");
        page.Click("button", "Add New User"); // the organization has no enrollments, so no user is preselected
        // Saving the new row with no user picked must not create an enrollment for the course.
        page.Click("tr.table-active button", "Save");

        Assert.DoesNotContain(backend.Store.Enrollments, e => e.CourseId == course.CourseId);
    }

    [Fact]
    public async Task Course_enrollments_add_and_delete_a_direct_enrollment_but_not_a_group_one()
    {
        var api = backend.ClientFor(1);
        var course = await new CourseApi(api).AddCourse(new CourseInputModel { Name = "Enrol", CourseName = "Enrol course" });
        var member = await backend.NewUser("member@test", UserRole.Student);
        var group = await new GroupApi(api).AddGroup(new GroupInputModel { Name = "Enrol group", OrganizationId = 1, GroupTypeId = 1, CreatorId = 1 });
        // Registering through the group creates the group enrollment that the page must refuse to
        // delete.
        await new UserCourseApi(api).RegisterForCourse(member.UserID, course.CourseId, group.GroupId);
        using var ctx = new ClientContext(backend, 1);
        var page = ctx.Render<UserCourse>();
        page.WaitForAssertion(() => Assert.Contains("Enrol course", page.Markup), TimeSpan.FromSeconds(10));
        void Expand() => page.Click("tbody tr button", "+");
        Expand();

        // The group enrollment's button is labelled "User In Group" and disabled, so it cannot be
        // removed from this grid.
        page.WaitForAssertion(() => Assert.True(page.FindAll("button").Single(b => b.TextContent.Contains("User In Group")).HasAttribute("disabled")));
        page.Click("button", "Add New User");
        page.Change("tr.table-active select", "0"); // member@test, the only enrolled user
        page.Click("tr.table-active button", "Save");
        page.WaitForAssertion(() => Assert.DoesNotContain("Add New User", page.Markup)); // reloaded, rows collapsed
        Assert.Contains(backend.Store.Enrollments, e => e.UserId == member.UserID && e.GroupId == null);
        Expand();
        page.Click(".k-grid .k-grid tbody button", "Delete"); // the direct enrollment; the group one is "User In Group"

        page.WaitForAssertion(() => Assert.DoesNotContain(backend.Store.Enrollments, e => e.UserId == member.UserID && e.GroupId == null));
        // Only the direct enrollment was removed, and the group one is still there.
        Assert.Contains(backend.Store.Enrollments, e => e.UserId == member.UserID && e.GroupId == group.GroupId);
    }
}
