/*
 * Renders the client's account pages with bUnit against the in-memory backend of the Backend
 * fixture and checks what each page shows, where it navigates and what it stores. Each test makes
 * its own student through NewStudent or uses user 1, and opens one or more ClientContext instances
 * for that user; a new context is opened whenever a page must be rendered from scratch again for
 * the same user. Data a page depends on, such as agreements or enrolments, is set up beforehand
 * through the Admin client. Results are checked in the markup, in backend.Store or through the
 * API, after the page's asynchronous loads are awaited with WaitForAssertion, bounded by Wait, or
 * with Settle.
 */
using System.Net.Http.Json;
using APIServices.Models;
using BelraNo.Client;
using BelraNo.Client.Pages;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Site;
using Bunit;
using Bunit.TestDoubles;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BelraNo.Tests;

/// <summary>Issue 8: sign-in and keeping out, agreements, my courses, profile, language, bars, notifications, contact.</summary>
public class AccountJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// Upper bound for WaitForAssertion while a page waits on its calls to the in-memory backend;
    /// polling stops early once the assertion passes.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// User 1 is the account these tests use for admin work: it creates users, agreements and
    /// courses, and the side bar shows it twelve links.
    /// </summary>
    private HttpClient Admin => backend.ClientFor(1);

    /// <summary>
    /// The email is built from the name, and the backend refuses a second user with the same email
    /// (compared case-insensitively), so every test must pass a name of its own.
    /// </summary>
    private async Task<int> NewStudent(string name) => (await backend.NewUser(name + "@localhost", UserRole.Student)).UserID;

    /// <summary>
    /// Single throws when no button or more than one button has this trimmed text, so the helper
    /// also checks that the label is unique on the page.
    /// </summary>
    private static AngleSharp.Dom.IElement Button(IRenderedComponent<IComponent> cut, string text) =>
        cut.FindAll("button").Single(b => b.TextContent.Trim() == text);

    /// <summary>MainLayout's footer reads these.</summary>
    private static ClientContext WithHost(ClientContext ctx)
    {
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["DeployingToDev"] = "true", ["DevApiUrl"] = "https://localhost:5443/api/" }).Build());
        // With this host, the contact test expects the footer to read "Development environment";
        // pages that render the footer need both registrations or their services cannot be
        // resolved.
        ctx.Services.AddSingleton<IWebAssemblyHostEnvironment>(new HostEnvironment());
        return ctx;
    }

    private class HostEnvironment : IWebAssemblyHostEnvironment
    {
        public string Environment => "Development";
        public string BaseAddress => "http://localhost/";
    }

    [Fact]
    public async Task Router_keeps_out_students_unknown_urls_and_visitors()
    {
        // A student asks for an admin page first, so the router must show its not-authorized text
        // rather than the page.
        using var ctx = WithHost(new ClientContext(backend, await NewStudent("router")));
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo("/users/manage");
        var app = ctx.Render<App>();
        app.WaitForAssertion(() => Assert.Contains("You are not authorized to view this page.", app.Markup), Wait);
        nav.NavigateTo("/no/such/page");
        app.WaitForAssertion(() => Assert.Contains("Sorry, there is nothing at this address.", app.Markup), Wait);
        nav.NavigateTo("/CourseUsers");
        // This route is expected to send the student on to the user page rather than show it.
        app.WaitForAssertion(() => Assert.EndsWith("/user", nav.Uri), Wait);
        await app.Settle();
        // An unhandled rendering exception would complete this task, so it must still be pending
        // after all three navigations.
        Assert.False(ctx.Renderer.UnhandledException.IsCompleted);

        // Same user id, but the fake authorization below marks the visitor as signed out, and the
        // authenticator view is replaced so no real sign-in flow runs.
        using var visitor = WithHost(new ClientContext(backend, 1));
        visitor.AddAuthorization().SetNotAuthorized();
        visitor.ComponentFactories.AddStub<RemoteAuthenticatorView>();
        var visitorNav = visitor.Services.GetRequiredService<NavigationManager>();
        visitorNav.NavigateTo("/user/edit");
        visitor.Render<App>();
        // Checked right after Render, with no wait, so the redirect to the login route must
        // already happen during the first render.
        Assert.EndsWith("/authentication/login", visitorNav.Uri);
    }

    [Fact]
    public async Task Home_page_offers_a_signed_in_user_only_the_start_button()
    {
        using var ctx = new ClientContext(backend, await NewStudent("home"));
        var home = ctx.Render<BelraNo.Client.Index>();
        Assert.Equal("Start...", home.Find("button").TextContent);
        // Find returns the first div; its trimmed text being exactly the button's text means
        // nothing else is shown around the button.
        Assert.Equal("Start...", home.Find("div").TextContent.Trim());
        home.Find("button").Click();
        Assert.EndsWith("/user", ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Gdpr_is_forced_then_accepted_and_withdrawn()
    {
        var id = await NewStudent("gdpr");
        // Organization 1 has no agreement yet at this point, so the page must send the user to the
        // error page; ErrorPage is rendered separately to check its message.
        using (var missing = new ClientContext(backend, id))
        {
            missing.Render<GDPRAgreement>().WaitForAssertion(() => Assert.EndsWith("/errorpage", missing.Services.GetRequiredService<NavigationManager>().Uri), Wait);
            Assert.Contains("An agreement or its text is missing.", missing.Render<ErrorPage>().Markup);
        }
        // Both types are created active in organization 1, each with one English text; only gdpr
        // is later expected to be accepted.
        foreach (var type in new[] { "gdpr", "webcam" })
        {
            var agreement = await (await Admin.PostAsJsonAsync("organizations/1/agreements?creatorUserId=1", new AgreementInputModel { Type = type, Version = 1, Active = true })).Content.ReadFromJsonAsync<AgreementDto>();
            await Admin.PostAsJsonAsync($"agreements/{agreement.AgreementId}/texts", new AgreementTextInputModel { Agreement_Text = $"<p>{type} terms</p>", Language = "en" });
        }

        using var ctx = new ClientContext(backend, id);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // With agreements now present and none accepted, the user page must redirect to the
        // agreement page.
        ctx.Render<User>().WaitForAssertion(() => Assert.EndsWith("/gdpr", nav.Uri), Wait);
        var page = ctx.Render<GDPRAgreement>();
        // The webcam text is looked for two levels above the consent checkbox, so both agreements'
        // texts are expected in the same section.
        page.WaitForAssertion(() => Assert.Contains("webcam terms", page.Find("#readGDPR").ParentElement.ParentElement.TextContent), Wait);
        // Accept stays disabled until the checkbox is ticked; ChangeAsync sets it and lets the
        // page re-render.
        Assert.True(Button(page, "Accept").HasAttribute("disabled"));
        await page.Find("#readGDPR").ChangeAsync(new() { Value = true });
        Assert.False(Button(page, "Accept").HasAttribute("disabled"));
        await Button(page, "Accept").ClickAsync(new());
        Assert.EndsWith("/user", nav.Uri);
        Assert.True(await Admin.GetFromJsonAsync<bool>($"users/{id}/agreements/gdpr/accepted"));
        // Accepting on this page records the gdpr agreement only, even though the webcam text was
        // shown beside it.
        Assert.False(await Admin.GetFromJsonAsync<bool>($"users/{id}/agreements/webcam/accepted"));

        using var again = new ClientContext(backend, id);
        // A new context for the same user, so the page renders with the now-accepted agreement and
        // offers withdrawal instead of acceptance.
        var withdraw = again.Render<GDPRAgreement>();
        withdraw.WaitForAssertion(() => withdraw.Find("#unconsentGDPR"), Wait);
        Assert.True(Button(withdraw, "Withdraw my consent").HasAttribute("disabled"));
        await withdraw.Find("#unconsentGDPR").ChangeAsync(new() { Value = true });
        await Button(withdraw, "Withdraw my consent").ClickAsync(new());
        // After withdrawing, the page sends the user back to the agreement page and the API
        // reports gdpr as not accepted.
        Assert.EndsWith("/gdpr", again.Services.GetRequiredService<NavigationManager>().Uri);
        Assert.False(await Admin.GetFromJsonAsync<bool>($"users/{id}/agreements/gdpr/accepted"));
    }

    [Fact]
    public async Task User_page_shows_the_four_enrollment_states()
    {
        var id = await NewStudent("cards");
        var now = DateTime.UtcNow;
        // Windows relative to now: Later starts in two days, Over ended yesterday, Always began
        // yesterday with no end, Running spans five days either side.
        foreach (var (name, start, end) in new (string, DateTime, DateTime?)[] { ("Later", now.AddDays(2), now.AddDays(9)), ("Over", now.AddDays(-9), now.AddDays(-1)), ("Always", now.AddDays(-1), null), ("Running", now.AddDays(-5), now.AddDays(5)) })
        {
            var course = await (await Admin.PostAsJsonAsync("courses", new CourseInputModel { Name = name, CourseName = name, LongDescription = name + " long", ExpectedDuration = TimeSpan.FromHours(2) })).Content.ReadFromJsonAsync<CourseDto>();
            await Admin.PostAsync($"users/{id}/courses/{course.CourseId}", null);
            // The O format gives round-trip ISO 8601 times; a missing end leaves out the end
            // parameter entirely rather than sending an empty value.
            await Admin.PutAsync($"users/{id}/courses/{course.CourseId}/window?start={start:O}" + (end == null ? "" : $"&end={end:O}"), null);
        }

        using var ctx = new ClientContext(backend, id);
        var page = ctx.Render<User>();
        // One h4 heading per enrolment card; waiting for four means all enrolments have loaded.
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("h4").Count), Wait);
        // Each card is the nearest ancestor with the shadow class, so its text holds the title,
        // dates and buttons of that course only.
        var cards = page.FindAll("h4").Select(h => h.Closest(".shadow").TextContent).ToList();
        Assert.Contains("Course begins:", cards.Single(c => c.Contains("Later")));
        Assert.Contains("Request extension", cards.Single(c => c.Contains("Over")));
        Assert.Contains("Continue learning", cards.Single(c => c.Contains("Always")));
        Assert.Contains("Course lifespan", cards.Single(c => c.Contains("Running")));
        // Two of the four cards are expected to link into a course page.
        Assert.Equal(2, page.FindAll("a[href^='/courses/']").Count);

        await Button(page, "Request extension").ClickAsync(new());
        // The click goes through JS interop: the first argument is the support recipient and the
        // third the mail body, which names the course.
        var mail = ctx.JSInterop.Invocations["SendLocalEmail"].Single().Arguments;
        Assert.Equal("support@learning-portal.example", mail[0]);
        Assert.Contains("Course: Over", (string)mail[2]);
        // Polled, since the last-login time must be recorded within a minute of the test's start
        // but may be written after the first render.
        page.WaitForAssertion(() => Assert.True(backend.Store.Users.Single(u => u.Id == id).LastLogin > now.AddMinutes(-1)), Wait);
    }

    [Fact]
    public async Task Profile_edit_saves_name_avatar_and_uploaded_picture_for_the_bars()
    {
        var id = await NewStudent("profile");
        using var ctx = new ClientContext(backend, id);
        var page = ctx.Render<EditUser>();
        // The email is shown as text in this field, not as an input, so it is read with
        // TextContent.
        page.WaitForAssertion(() => Assert.Equal("profile@localhost", page.Find("#fieldEmail").TextContent), Wait);
        page.WaitForElement("img[src$='avatar_man_hat.png']", Wait);
        // Lets the page's pending loads finish before the form is changed.
        await page.Settle();
        await page.Find("#inputFirstName").ChangeAsync(new() { Value = "Pro File" });
        await page.Find("img[src$='avatar_man_hat.png']").ClickAsync(new());
        await Button(page, "Save").ClickAsync(new());
        var stored = backend.Store.Users.Single(u => u.Id == id);
        // The chosen avatar is stored as this relative image path together with the typed name.
        Assert.Equal(("Pro File", "images/Avatars/avatar_man_hat.png"), (stored.DisplayName, stored.ProfileImage));
        Assert.EndsWith("/user", ctx.Services.GetRequiredService<NavigationManager>().Uri);

        // Rendered in the same context after saving, so it must pick up the new name and avatar
        // from the backend.
        var side = ctx.Render<SideBar>();
        side.WaitForAssertion(() => Assert.Contains("Pro File", side.Markup), Wait);
        Assert.Equal("images/Avatars/avatar_man_hat.png", side.Find("img").GetAttribute("src"));

        // A data URL with an eight-byte body, enough to go through the upload path.
        var png = "data:image/png;base64," + Convert.ToBase64String(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        await page.Settle();
        await Button(page, "Change image").ClickAsync(new());
        // Calls the UploadImage component's Upload callback directly instead of picking a file;
        // InvokeAsync runs it on the renderer's dispatcher.
        await page.InvokeAsync(() => page.FindComponent<UploadImage>().Instance.Upload.InvokeAsync(png));
        page.WaitForAssertion(() => Assert.Contains("Uploaded image successfully", page.Markup), Wait);
        var url = page.Find("img[alt='profile-picture']").GetAttribute("src");
        Assert.StartsWith($"https://userstorage.example/userblobs/u-{id}/", url);
        // The part of the URL after the storage host, beginning with userblobs/u-{id}/, must be a
        // key in the backend's blob store, so the upload really reached the backend.
        Assert.Contains(url["https://userstorage.example/".Length..], backend.Store.Blobs.Keys);
        await Button(page, "Save").ClickAsync(new());
        var top = ctx.Render<NavBarMain>();
        // Saving after the upload stores the blob URL as the profile image, and the top bar shows
        // that URL as its picture.
        top.WaitForAssertion(() => Assert.Equal(url, top.Find("img[alt='profile picture']").GetAttribute("src")), Wait);
    }

    [Fact]
    public async Task Language_choice_is_stored_and_reloads()
    {
        using var ctx = new ClientContext(backend, 1);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var button = ctx.Render<LanguageButton>();
        Assert.Equal("EN", button.Find("#languageDropdown").TextContent);
        Assert.Contains("English", button.Find(".dropdown-item.disabled").TextContent);
        await button.FindAll(".dropdown-item").Single(a => a.TextContent.Contains("Íslenska")).ClickAsync(new());
        // The culture is written to localStorage JSON-encoded, hence the quotes around is.
        Assert.Equal(new object[] { "blazorCulture", "\"is\"" }, ctx.JSInterop.Invocations["localStorage.setItem"].Single().Arguments);
        // The navigation must force a full reload so the app starts again in the new culture.
        Assert.True(((BunitNavigationManager)nav).History.First().Options.ForceLoad);
    }

    [Fact]
    public async Task Side_bar_links_by_role_hide_show_and_top_bar_menu()
    {
        using var student = new ClientContext(backend, await NewStudent("bars"));
        var side = student.Render<SideBar>();
        // A student's side bar has a single link.
        side.WaitForAssertion(() => Assert.Equal(new[] { "Course Manager" }, side.FindAll(".nav-link").Select(a => a.TextContent)), Wait);
        await side.Find("[title=Hide]").ClickAsync(new());
        // Hide removes every link and Show brings them back.
        Assert.Empty(side.FindAll(".nav-link"));
        await side.Find("[title=Show]").ClickAsync(new());
        Assert.Single(side.FindAll(".nav-link"));

        using var admin = new ClientContext(backend, 1);
        var adminSide = admin.Render<SideBar>();
        // User 1's role sees twelve links, the Serilog page among them.
        adminSide.WaitForAssertion(() => Assert.Equal(12, adminSide.FindAll(".nav-link").Count), Wait);
        Assert.Contains("Serilog", adminSide.Markup);

        var top = admin.Render<NavBarMain>();
        // The edit-profile link is relative and Sign Out must navigate to the logout route.
        top.WaitForAssertion(() => Assert.Equal("user/edit", top.Find("a.btn-light").GetAttribute("href")), Wait);
        await Button(top, "Sign Out").ClickAsync(new());
        Assert.EndsWith("/authentication/logout", admin.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void Notification_page_opens()
    {
        using var ctx = new ClientContext(backend, 1);
        Assert.Contains("Review feedback", ctx.Render<Notification>().Markup);
    }

    [Fact]
    public async Task Contact_form_builds_the_mail_and_footer_links()
    {
        using var ctx = WithHost(new ClientContext(backend, 1));
        var page = ctx.Render<ContactUs>();
        await page.Find("#name").ChangeAsync(new() { Value = "Ann Lee" });
        await page.Find("#subject").ChangeAsync(new() { Value = "Q&A" });
        await page.Find("textarea").ChangeAsync(new() { Value = "Hi there" });
        // The mailto link escapes a space as %20 and & as %26 in both subject and body; the
        // subject is Feedback, the name and the subject joined by hyphens.
        Assert.Equal("mailto:feedback@contact.example?subject=Feedback-Ann%20Lee-Q%26A&body=Hi%20there", page.Find("a.btn-dark").GetAttribute("href"));

        var footer = ctx.Render<DisplayEnvironmentToast>();
        // Both footer links are looked up by their text and must be unique; the environment line
        // comes from the host registered by WithHost.
        Assert.Equal("/gdpr", footer.FindAll("a").Single(a => a.TextContent == "Terms for Services").GetAttribute("href"));
        Assert.Equal("/contactus", footer.FindAll("a").Single(a => a.TextContent == "Contact us").GetAttribute("href"));
        Assert.Contains("Development environment", footer.Markup);
    }
}
