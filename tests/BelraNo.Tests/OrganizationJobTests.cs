/*
 * Drives the organization management page and the agreements page through bUnit as a signed-in
 * user, then checks both the rendered markup and the backend's in-memory store. All tests in the
 * class share one Backend fixture, so the store keeps what earlier tests wrote, and each test uses
 * its own names ("South", "Spare", "Child", "terms", "empty", "swap") to avoid finding another
 * test's rows. Some tests seed data through the API clients first and only then render the page,
 * so that the first load already shows the seeded rows. The private render helpers wait up to ten
 * seconds for the first data to appear before any clicks are made.
 */
using APIServices.Implementations;
using BelraNo.Client.Pages.InnerPage;
using Bunit;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;

namespace BelraNo.Tests;

/// <summary>Jobs 7 (/organizations/manage), 8 (/agreements) and 29 (crop and upload an organization's logo).</summary>
public class OrganizationJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// Renders the organizations page and returns only after the table body contains the given
    /// text, so later clicks never hit an empty, still-loading table.
    /// </summary>
    private static IRenderedComponent<ManageOrganizations> OrganizationsPage(ClientContext ctx, string shown)
    {
        var page = ctx.Render<ManageOrganizations>();
        page.WaitForAssertion(() => Assert.Contains(shown, page.Find("tbody").TextContent), TimeSpan.FromSeconds(10));
        return page;
    }

    [Fact]
    public void Sysadmin_adds_an_organization_under_a_parent_and_gives_it_a_cropped_logo()
    {
        // Signs in as user 1, the user the sysadmin tests run as, who also owns the seeded
        // organization "Marvin".
        using var ctx = new ClientContext(backend, 1);
        // The crop call on the cropper module resolves, for any arguments, to a fixed PNG data
        // URL, so the crop window's Confirm has image data to upload without a real browser.
        ctx.JSInterop.SetupModule("./_content/ClientPackages/cropper.js").Setup<string>("crop", _ => true).SetResult("data:image/png;base64,iVBORw0KGgo=");
        var page = OrganizationsPage(ctx, "Marvin");

        page.Click("button", "Add a new organization");
        page.Change("tr.table-active input", "South");
        page.Change("tr.table-active select", "0"); // Marvin, after "No Parent Org"
        page.Click("tr.table-active button", "Save");
        page.Toast("Organization successfully created");
        var south = backend.Store.Organizations.Single(o => o.Name == "South");
        // Marvin has id 1, so picking the first option after "No Parent Org" stores ParentId 1.
        Assert.Equal(1, south.ParentId);

        page.Command("South", "Edit");
        Assert.DoesNotContain("South", page.WaitForElement("tr.table-active select").TextContent); // not its own parent
        // The logo can only be set while the row is in edit mode, because the Setup Image button
        // sits in the active row.
        page.Click("tr.table-active button", "Setup Image");
        page.Click(".k-window button", "Confirm");
        page.Toast("Uploaded image successfully");
        // The uploaded image becomes the logo only after the edit is saved, which is why a second
        // toast is awaited.
        page.Click("tr.table-active button", "Save");
        page.Toast("Organization successfully edited");

        // Each organization's logos live under its own "o-{id}" folder in the organization blob
        // container, for example "o-5" for an organization with id 5.
        Assert.StartsWith($"https://organizationstorage.example/organizationblobs/o-{south.Id}/", south.LogoURL);
        // The store's blob keys include the container name, so a URL ending in
        // "organizationblobs/o-5/x.png" must match the key "organizationblobs/o-5/x.png".
        Assert.Contains("organizationblobs/" + south.LogoURL.Split("organizationblobs/")[1], backend.Store.Blobs.Keys);
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody img"), i => i.GetAttribute("src") == south.LogoURL));
    }

    [Fact]
    public async Task Delete_asks_first_keeps_an_organization_in_use_and_View_opens_its_groups()
    {
        // "Spare" is created through the API rather than the page, so it has no groups or other
        // dependent data and can be deleted.
        var api = new OrganizationApi(backend.ClientFor(1));
        await api.AddOrganization(new OrganizationInputModel { Name = "Spare" });
        using var ctx = new ClientContext(backend, 1);
        var page = OrganizationsPage(ctx, "Spare");

        page.Command("Spare", "Delete");
        page.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete organization Spare?", page.Find(".k-window").TextContent));
        page.Click(".k-window button", "Confirm");
        page.Toast("The organization has been deleted.");
        page.WaitForAssertion(() => Assert.DoesNotContain("Spare", page.Find("tbody").TextContent));
        // Marvin is seeded with dependent data, so the same confirm flow ends in a refusal instead
        // of a deletion.
        page.Command("Marvin", "Delete");
        page.Click(".k-window button", "Confirm");
        page.Toast("Cannot delete organization because of dependent data.");
        // View leads to the organization's group list, so for Marvin (id 1) the URI ends in
        // "/1/groups/manage".
        page.Command("Marvin", "View");

        Assert.DoesNotContain(backend.Store.Organizations, o => o.Name == "Spare");
        Assert.EndsWith("/1/groups/manage", ctx.Services.GetService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Supervisor_of_an_organization_with_a_parent_sees_it_without_delete()
    {
        // Creates "Child" under Marvin (id 1), so the supervisor's organization has a parent that
        // they are not a member of.
        var child = await new OrganizationApi(backend.ClientFor(1)).AddOrganization(new OrganizationInputModel { Name = "Child", OrganizationParentId = 1 });
        var sup = await new UserApi(backend.ClientFor(1)).AddUser(new RegisterParameters { Email = "childsup@test", DisplayName = "Child Sup", UserRole = UserRole.Supervisor });
        // Making the supervisor a member of Child is what lets them see Child at all.
        await new OrganizationApi(backend.ClientFor(1)).AddOrganizationUser(child.OrganizationId, sup.UserID, new OrganizationUserInputModel());
        using var ctx = new ClientContext(backend, sup.UserID);

        var page = OrganizationsPage(ctx, "Child");

        // The supervisor sees only their own organization, not its parent.
        Assert.DoesNotContain("Marvin", page.Find("tbody").TextContent);
        Assert.DoesNotContain(page.FindAll("tbody button"), b => b.TextContent.Contains("Delete"));
    }

    /// <summary>
    /// The agreements page shows "Add Agreement" only once it has loaded, which is the signal to
    /// start clicking.
    /// </summary>
    private static IRenderedComponent<Agreements> AgreementsPage(ClientContext ctx)
    {
        var page = ctx.Render<Agreements>();
        page.WaitForAssertion(() => Assert.Contains("Add Agreement", page.Markup), TimeSpan.FromSeconds(10));
        return page;
    }

    /// <summary>
    /// Fills the new agreement's three inputs in the editing row by position: version first, then
    /// type, then the active flag.
    /// </summary>
    private static void AddAgreement(IRenderedComponent<Agreements> page, string version, string type, bool active)
    {
        page.Click("button", "Add Agreement");
        page.Change("tr.table-active input", version);
        page.Change("tr.table-active input", type, 1);
        page.Change("tr.table-active input", active, 2);
        page.Click("tr.table-active button", "Update");
    }

    /// <summary>Expands the agreement row, adds a text row and writes its text in the editor window (through the HTML source view).</summary>
    private static void AddText(IRenderedComponent<Agreements> page, string rowText, string text, string language)
    {
        // Waits until no row is still in edit mode, so that a previous Update has finished before
        // this row is expanded.
        page.WaitForAssertion(() => Assert.DoesNotContain("table-active", page.Markup));
        page.Command(rowText, "+");
        page.Click("button", "Add Agreement Text");
        // The language select lists English first, so "en" is option "0" and any other language is
        // option "1".
        page.Change("tr.table-active select", language == "en" ? "0" : "1");
        page.Click("tr.table-active button", "Edit text");
        // The "</>" button switches the editor to its HTML source view, where the textarea accepts
        // raw markup.
        page.Click(".modal button", "</>");
        page.Change(".modal textarea", text);
        page.Click(".modal button", "Save");
        page.Click("tr.table-active button", "Update");
    }

    [Fact]
    public void Sysadmin_creates_an_agreement_with_one_text_per_language()
    {
        using var ctx = new ClientContext(backend, 1);
        var page = AgreementsPage(ctx);

        AddAgreement(page, "1", "terms", true);
        page.WaitForAssertion(() => Assert.Contains(backend.Store.Agreements, a => a.Type == "terms" && a.Active));
        AddText(page, "terms", "<p>Terms</p>", "en");
        page.WaitForAssertion(() => Assert.Contains(backend.Store.AgreementTexts, t => t.Text == "<p>Terms</p>" && t.Language == "en"));
        AddText(page, "terms", "<p>Again</p>", "en");
        page.Toast("Text with this language already exist!");

        // Exactly one English text remains for "terms", so the refused text was never stored.
        Assert.Single(backend.Store.AgreementTexts, t => t.Language == "en" && t.AgreementId == backend.Store.Agreements.Single(a => a.Type == "terms").Id);
    }

    [Fact]
    public void Empty_texts_are_refused_in_the_editor_and_on_update()
    {
        using var ctx = new ClientContext(backend, 1);
        var page = AgreementsPage(ctx);
        AddAgreement(page, "1", "empty", false);

        page.WaitForAssertion(() => Assert.Contains("empty", page.Find("tbody").TextContent));
        page.Command("empty", "+");
        page.Click("button", "Add Agreement Text");
        page.Click("tr.table-active button", "Edit text");
        page.Click(".modal button", "Save");
        page.Toast("No text");
        page.Click(".modal button", "Close");
        page.Click("tr.table-active button", "Update");
        page.Toast("Text can not be null");

        // Neither refusal wrote a text row for the "empty" agreement.
        Assert.Empty(backend.Store.AgreementTexts.Where(t => t.AgreementId == backend.Store.Agreements.Single(a => a.Type == "empty").Id));
    }

    [Fact]
    public async Task Activate_swaps_the_active_agreement_and_delete_refuses_an_active_or_used_one()
    {
        var api = new AgreementApi(backend.ClientFor(1));
        // Version 1 of "swap" starts out active, version 2 inactive, and "spare" is a third
        // agreement with no text.
        await api.CreateAgreement(new AgreementInputModel { Type = "swap", Version = 1, Active = true }, 1, 1);
        await api.CreateAgreement(new AgreementInputModel { Type = "swap", Version = 2 }, 1, 1);
        await api.CreateAgreement(new AgreementInputModel { Type = "spare", Version = 1 }, 1, 1);
        var used = backend.Store.Agreements.Single(a => a.Type == "swap" && a.Version == 1).Id;
        // The text makes version 1 "used", so deleting it later is refused because of dependent
        // data.
        await api.CreateAgreementText(used, new AgreementTextInputModel { Agreement_Text = "<p>x</p>", Language = "en" });
        using var ctx = new ClientContext(backend, 1);
        var page = AgreementsPage(ctx);

        // A row is named by its visible text, the version followed by the type, so "2swap" is
        // version 2 of "swap".
        page.Command("2swap", "+");
        page.Click("button", "Activate");
        page.WaitForAssertion(() => Assert.True(backend.Store.Agreements.Single(a => a.Type == "swap" && a.Version == 2).Active));
        // Activating version 2 turned version 1 off, so only one "swap" version is active at a
        // time.
        Assert.False(backend.Store.Agreements.Single(a => a.Type == "swap" && a.Version == 1).Active);
        page.Command("2swap", "Delete");
        // Deleting the active version is blocked in the confirm window itself, before any request
        // is sent.
        page.WaitForAssertion(() => Assert.Contains("Active agreements cannot be deleted", page.Find(".k-window").TextContent));
        page.Click(".k-window button", "Cancel");
        // Version 1 is no longer active but still has its text, so deleting it fails on the
        // server.
        page.Command("1swap", "Delete");
        page.Click(".k-window button", "Confirm");
        page.Toast("Cannot delete agreement because of dependent data.");
        page.Command("1spare", "Delete");
        page.Click(".k-window button", "Confirm");
        page.Toast("The agreement has been deleted.");

        Assert.DoesNotContain(backend.Store.Agreements, a => a.Type == "spare");
        // Both "swap" versions survive; only "spare" was deleted.
        Assert.Equal(2, backend.Store.Agreements.Count(a => a.Type == "swap"));
    }
}
