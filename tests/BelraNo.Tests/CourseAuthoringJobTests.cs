/*
 * Drives the course authoring pages end to end against one shared Backend fixture. Each test
 * creates users and courses through the HTTP API, either as user 1 or as the author. It then
 * renders a page with bUnit in a ClientContext signed in as that user and acts on it through the
 * On, Click, Fill and Menu helpers. Finally it checks both the rendered markup and backend.Store.
 * Because every test in the class shares the fixture, each test uses its own user and course
 * names, and lookups by name such as Single(c => c.CourseName == ...) depend on that. Every UI
 * action goes through On, which settles the page before it fires anything.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using APIServices.Models;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using Bunit;
using Bunit.Rendering;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace BelraNo.Tests;

/// <summary>
/// xUnit builds one Backend for this class through IClassFixture and hands it to the primary
/// constructor. Users, courses, nodes and blobs therefore pile up across all the tests below and
/// are never reset between them.
/// </summary>
public class CourseAuthoringJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// Upper bound for the WaitForAssertion calls here. bUnit retries the assertion after each
    /// render until it passes or this much time has gone, then fails with the last assertion error.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Posts body as JSON with the HttpClient that backend.ClientFor returns for userId. Any status
    /// other than success throws before the reply is read, so a refused setup step stops the test
    /// at once.
    /// </summary>
    private async Task<T> Post<T>(int userId, string url, object body)
    {
        var response = await backend.ClientFor(userId).PostAsJsonAsync(url, body);
        response.EnsureSuccessStatusCode();
        // Post<object> marks a call whose reply the test does not need. The body is never read and
        // default (null) comes back, so such a call only checks the status.
        return typeof(T) == typeof(object) ? default : await response.Content.ReadFromJsonAsync<T>();
    }

    /// <summary>A user of organization 1, made by the Sysadmin as /users/manage does.</summary>
    private async Task<int> User(string name, UserRole role = UserRole.Author)
    {
        // User 1 registers the account. The email is built from name, so two tests passing the
        // same name would collide in the shared backend.
        var u = await Post<UserInfoDto>(1, "users", new RegisterParameters { Email = $"{name}@localhost", DisplayName = name, UserRole = role });
        // Adds the new user to organization 1 with a default input model and ignores the reply. A
        // test that needs a user outside any organization calls the users endpoint directly
        // instead.
        await Post<object>(1, $"organizations/1/users/{u.UserID}", new OrganizationUserInputModel());
        return u.UserID;
    }

    /// <summary>A course of the user with its root node, as the course creator makes it; returns (course, root).</summary>
    private async Task<(int, int)> Course(int userId, string name)
    {
        // Posting as userId makes that user the creator. Name and CourseName get the same text,
        // and ShortDescription is derived from it.
        var course = await Post<CourseDto>(userId, "courses", new CourseInputModel { Name = name, CourseName = name, ShortDescription = "About " + name });
        // A node posted without Parent becomes the course root. Its fixed title is how later tests
        // and menus find it.
        var root = await Post<CourseNodeDto>(userId, $"courses/{course.CourseId}/nodes", new CourseNodeInputModel { Title = "Beginning of course" });
        return (course.CourseId, root.CourseNodeId);
    }

    /// <summary>
    /// Adds an empty IConfiguration singleton, so components that inject IConfiguration can be
    /// built with no settings. Callers dispose the context with using when the test ends.
    /// </summary>
    private ClientContext Context(int userId)
    {
        var ctx = new ClientContext(backend, userId);
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        return ctx;
    }

    /// <summary>Finds and fires on the renderer's thread, so no render can replace the element's handler in between.</summary>
    private static void On<T>(IRenderedComponent<T> page, Action<IRenderedComponent<T>> act) where T : IComponent
    {
        // Blocks until Settle completes before looking anything up. The synchronous wait lets On
        // be called from plain lambdas and from the non-async helpers such as Fill and Click.
        page.Settle().GetAwaiter().GetResult();
        // Runs both the lookup and the event inside InvokeAsync on the renderer's dispatcher, so
        // finding the element and firing its handler happen as one step.
        page.InvokeAsync(() => act(page)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Takes the first element matching selector whose trimmed text equals text exactly; with no
    /// match, First throws and the test fails. A selector such as "#course-5 button" narrows the
    /// search to one course's row.
    /// </summary>
    private static void Click<T>(IRenderedComponent<T> page, string text, string selector = "button") where T : IComponent =>
        On(page, p => p.FindAll(selector).First(b => b.TextContent.Trim() == text).Click());

    /// <summary>Fills the course creator's fields, with the first language.</summary>
    private static void Fill(IRenderedComponent<CourseCreator> page, string courseName, string name, string shortDescription, string longDescription, string authors)
    {
        // Each field is set in its own On call, so the page settles between changes. The short
        // description is fired with Input while the other fields use Change.
        On(page, p => p.Find("#nameTextbox").Change(courseName));
        On(page, p => p.Find("#shortNameTextbox").Change(name));
        On(page, p => p.Find("#shortDescription").Input(shortDescription));
        On(page, p => p.Find("#longDescription").Change(longDescription));
        On(page, p => p.Find("#authors").Change(authors));
        // Value "0" picks the first entry of the Telerik dropdown. The first test later reads that
        // choice back from the store as Language "en-US".
        On(page, p => p.Find("select.k-dropdownlist").Change("0"));
    }

    private static IRenderedComponent<CourseManage> Manage(ClientContext ctx, int course, int node)
    {
        // Course and node ids are passed as strings, matching the component's string parameters.
        var page = ctx.Render<CourseManage>(p => p.Add(x => x.courseId, course.ToString()).Add(x => x.nodeId, node.ToString()));
        // Returns only once #containerRightTree exists. Find throws until the tree has rendered,
        // and WaitForAssertion retries that for up to Wait.
        page.WaitForAssertion(() => page.Find("#containerRightTree"), Wait);
        return page;
    }

    /// <summary>Opens a node's context menu by its caret and picks the item at the path (e.g. "New Node", "Child").</summary>
    private static void Menu(IRenderedComponent<CourseManage> page, string node, params string[] path)
    {
        // Takes the last .btn-group whose text equals node, so when two nodes share a title the
        // one rendered lowest is used. It clicks that group's second button, the caret that opens
        // the menu.
        On(page, p => p.FindAll("#containerRightTree .btn-group").Last(g => g.TextContent.Trim() == node).QuerySelectorAll("button")[1].Click());
        // The item is not clicked in the markup. Instead the code walks the TelerikContextMenu's
        // Data and invokes its OnClick with the item found.
        var menu = page.FindComponent<TelerikContextMenu<ContextMenuItem>>().Instance;
        var (items, item) = (menu.Data, (ContextMenuItem)null);
        // Each step picks the item with matching Text at the current level and descends into its
        // Items. For the path ("New Node", "Child"), item ends as the Child entry under New Node.
        // An unknown text makes First throw, and an empty path leaves item null.
        foreach (var text in path) (item, items) = (items.First(i => i.Text == text), items.First(i => i.Text == text).Items);
        // Invoked on the renderer, so the page's menu handler runs just as it would for a real
        // click.
        page.InvokeAsync(() => menu.OnClick.InvokeAsync(item)).GetAwaiter().GetResult();
    }

    [Fact]
    public async Task Author_creates_a_course_with_checked_fields_and_edits_it()
    {
        var me = await User("ann");
        using var ctx = Context(me);
        var page = ctx.Render<CourseCreator>();
        page.WaitForAssertion(() => Assert.True(page.RenderCount >= 3), Wait); // after OnInitializedAsync and OnParametersSetAsync both loaded it
        // Submitting the untouched form must show every required-field message at once. The loop
        // checks the other four only after the first has appeared.
        On(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("CouseName field is required", page.Markup), Wait);
        foreach (var message in new[] { "Short description is required", "Name field is required", "Long description is required", "Authors are required" })
            Assert.Contains(message, page.Markup);
        // Second round checks length limits. Two characters are below the course-name minimum of
        // 3, "Too short" has 9 characters against the long-description minimum of 10, and 51 x's
        // exceed the 50 allowed for Name.
        On(page, p => p.Find("#nameTextbox").Change("Oc"));
        On(page, p => p.Find("#longDescription").Change("Too short"));
        On(page, p => p.Find("#shortNameTextbox").Change(new string('x', 51)));
        On(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Name cannot be longer than 50 characters", page.Markup), Wait);
        foreach (var message in new[] { "CouseName cannot be shorter than 3 characters", "Long description cannot be shorter than 10 characters", "Name cannot be longer than 50 characters" })
            Assert.Contains(message, page.Markup);

        // Valid values now replace all the bad ones before the real submit.
        Fill(page, "Ocean Life", "Marine Biology", "Fish and whales", "Life in the ocean: fish, whales and coral reefs.", "Ann");
        // The time input value 02:30 is stored as ExpectedDuration "02:30:00", checked below.
        On(page, p => p.Find("input[type=time]").Change("02:30"));
        Click(page, "Setup Image"); // a cover uploaded before the course is saved goes to the tile folder's root, not to c-0
        // Calls the UploadImage component's Upload callback directly with a data URL, in place of
        // a file chosen by a user.
        await page.InvokeAsync(() => page.FindComponent<BelraNo.Client.Shared.Site.UploadImage>().Instance.Upload.InvokeAsync("data:image/png;base64,iVBORw0KGgo="));
        On(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Course successfully created", page.Markup), Wait);
        // Single throws if the name had been used twice, which the per-test course names prevent.
        var course = backend.Store.Courses.Single(c => c.CourseName == "Ocean Life");
        // The pattern allows no further slash after coursetileblobs, so a cover stored under any
        // course subfolder would fail here.
        Assert.Matches("^https://coursestorage.example/courseblobs/coursetileblobs/[^/]+.png$", course.CourseImageUrl);
        // The URL's path without its leading slash must be a key in the blob store, which ties the
        // saved URL to a blob that actually exists.
        Assert.Contains(new Uri(course.CourseImageUrl).AbsolutePath.TrimStart('/'), backend.Store.Blobs.Keys);
        // One tuple compares four values: the short name, the duration from the time input, the
        // language from dropdown value 0, and the signed-in creator.
        Assert.Equal(("Marine Biology", "02:30:00", "en-US", me), (course.Name, course.ExpectedDuration, course.Language, course.CreatorId));
        // Creating a course through the page also creates exactly one node with the same root
        // title the Course helper uses.
        Assert.Equal("Beginning of course", backend.Store.Nodes.Single(n => n.CourseId == course.CourseId).Title);
        // The creator is enrolled in the new course as well.
        Assert.Contains(backend.Store.Enrollments, e => e.UserId == me && e.CourseId == course.CourseId);

        // Passing courseId puts CourseCreator into edit mode, shown by the "Edit course" heading,
        // with its fields filled from the stored course.
        var edit = ctx.Render<CourseCreator>(p => p.Add(x => x.courseId, course.CourseId.ToString()));
        edit.WaitForAssertion(() => Assert.Contains("Edit course", edit.Markup), Wait);
        Assert.Equal("Fish and whales", edit.Find("#shortDescription").GetAttribute("value"));
        On(edit, p => p.Find("#shortDescription").Input("Fish, whales and reefs"));
        // The edit form's language dropdown is set again before submitting, as on creation.
        On(edit, p => p.Find("select.k-dropdownlist").Change("0"));
        On(edit, p => p.Find("form").Submit());
        edit.WaitForAssertion(() => Assert.Contains("Course successfully updated", edit.Markup), Wait);
        // This reads the course object captured before the edit, so the assertion passes only if
        // the store changes that same instance.
        Assert.Equal("Fish, whales and reefs", course.ShortDescription);
    }

    [Fact]
    public async Task Author_removes_an_image_uploaded_to_the_course_just_created()
    {
        using var ctx = Context(await User("rem"));
        var page = ctx.Render<CourseCreator>();
        page.WaitForAssertion(() => Assert.True(page.RenderCount >= 3), Wait);
        // The course is saved before any image is chosen, unlike the first test. The image
        // therefore belongs to an existing course, and the check at the end looks in that course's
        // c-{id} folder.
        Fill(page, "Rivers", "Rivers", "Water", "Rivers flow down to the sea.", "Rem");
        On(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Course successfully created", page.Markup), Wait);
        Click(page, "Setup Image");
        // Builds the data URL from eight fixed bytes encoded as base64.
        var png = "data:image/png;base64," + Convert.ToBase64String(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        await page.InvokeAsync(() => page.FindComponent<BelraNo.Client.Shared.Site.UploadImage>().Instance.Upload.InvokeAsync(png));
        // Remove must delete the stored blob, not just clear the field. The last assertion scans
        // every blob key for this course's folder.
        Click(page, "Remove");
        page.WaitForAssertion(() => Assert.Contains("Image deleted successfully", page.Markup), Wait);
        var course = backend.Store.Courses.Single(c => c.CourseName == "Rivers").CourseId;
        // Matching "/c-{id}/" with both slashes keeps course 1 from also matching the folder of
        // course 12.
        Assert.DoesNotContain(backend.Store.Blobs.Keys, k => k.Contains($"/c-{course}/"));
    }

    [Fact]
    public async Task Course_manager_lists_by_role_guards_edit_rights_synchronizes_and_deletes()
    {
        // Two authors of organization 1 and a supervisor. Only the first author owns the Reefs
        // course.
        var (ann, ben, boss) = (await User("ann2"), await User("ben2"), await User("sue2", UserRole.Supervisor));
        var (course, _) = await Course(ann, "Reefs");
        // The list is first opened as the second author, who did not create Reefs.
        using var other = Context(ben);
        var list = other.Render<UserCourseEditor>();
        list.WaitForAssertion(() => Assert.Contains("Reefs", list.Markup), Wait);
        Click(list, "Edit", $"#course-{course} button");
        // Editing another author's course is refused with a notice that names the Supervisor as
        // the one to ask.
        list.WaitForAssertion(() => Assert.Contains("You do not have access to edit the course, please request access from Supervisor", list.Markup), Wait);
        Click(list, "Delete", $"#course-{course} button");
        // Delete on someone else's course adds a second notification after the Edit refusal, which
        // is why the count is 2.
        list.WaitForAssertion(() => Assert.Equal(2, list.FindAll(".k-notification").Count), Wait);

        // Registered by user 1 but never added to an organization, unlike the User helper, so the
        // Lagoon course belongs to no organization.
        var loner = await Post<UserInfoDto>(1, "users", new RegisterParameters { Email = "lone2@localhost", DisplayName = "lone2", UserRole = UserRole.Author });
        await Course(loner.UserID, "Lagoon"); // of no organization
        // User 1 lists every course, including Lagoon. The supervisor sees Reefs from its
        // organization but not Lagoon.
        using var admin = Context(1);
        var all = admin.Render<UserCourseEditor>();
        all.WaitForAssertion(() => Assert.Contains("Lagoon", all.Markup), Wait);
        Assert.Contains("Reefs", all.Markup);
        using var supervisor = Context(boss);
        var own = supervisor.Render<UserCourseEditor>();
        own.WaitForAssertion(() => Assert.Contains("Reefs", own.Markup), Wait);
        Assert.DoesNotContain("Lagoon", own.Markup);

        using var ctx = Context(ann);
        var mine = ctx.Render<UserCourseEditor>();
        mine.WaitForAssertion(() => Assert.Contains("Reefs", mine.Markup), Wait);
        // Synchronize has nothing to wait for in the markup, so the test waits for the store's
        // ChatBotData to gain the key made of the course id, a slash and 3.
        Click(mine, "Synchronize", $"#course-{course} button");
        mine.WaitForAssertion(() => Assert.True(backend.Store.ChatBotData.ContainsKey($"{course}/3")), Wait);
        // The owner's Delete first shows a confirmation. The course leaves the store only after
        // Confirm, and the list then drops its row too.
        Click(mine, "Delete", $"#course-{course} button");
        mine.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete this course", mine.Markup), Wait);
        Click(mine, "Confirm");
        mine.WaitForAssertion(() => Assert.DoesNotContain(backend.Store.Courses, c => c.CourseId == course), Wait);
        mine.WaitForAssertion(() => Assert.DoesNotContain("Reefs", mine.Markup), Wait);
    }

    [Fact]
    public async Task Exported_course_zip_imports_into_a_new_course()
    {
        var ann = await User("ann3");
        var (course, root) = await Course(ann, "Whales");
        // Gives the root published content, adds one image and an empty child, so the export
        // carries content, an image file and a node with nothing in it.
        await Post<object>(ann, $"courses/{course}/nodes/{root}/contents", new ContentInputModel { ContentString = "<p>Whales sing.</p>", PublishStatus = PublishStatusValues.Published });
        await Post<object>(ann, $"courses/{course}/images", new ImageInputModel { Name = "whale.png", Image = new byte[] { 1, 2, 3 } });
        await Post<object>(ann, $"courses/{course}/nodes", new CourseNodeInputModel { Title = "Empty", Parent = root });
        using var ctx = Context(ann);
        var list = ctx.Render<UserCourseEditor>();
        list.WaitForAssertion(() => Assert.Contains("Whales", list.Markup), Wait);
        Click(list, "Export", $"#course-{course} button");
        // Export hands the file to the browser through JS interop. The test takes the zip bytes
        // from the third argument of the recorded BlazorDownloadFile call.
        list.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "BlazorDownloadFile"), Wait);
        var zip = (byte[])ctx.JSInterop.Invocations.First(i => i.Identifier == "BlazorDownloadFile").Arguments[2];
        using (var archive = new ZipArchive(new MemoryStream(zip)))
            Assert.Equal(new[] { $"c_{course}_{DateTime.Now:yyMMdd}.json", "images/whale.png" }, archive.Entries.Select(e => e.FullName));

        // The same bytes are then imported by creating a new course with the zip attached.
        var page = ctx.Render<CourseCreator>();
        page.WaitForAssertion(() => Assert.True(page.RenderCount >= 3), Wait); // after OnInitializedAsync and OnParametersSetAsync both loaded it
        On(page, p => p.Find("#nameTextbox").Change("Whales again"));
        On(page, p => p.Find("#shortNameTextbox").Change("Whales II"));
        On(page, p => p.Find("#shortDescription").Input("A copy"));
        On(page, p => p.Find("#longDescription").Change("An imported copy of the whale course."));
        On(page, p => p.Find("#authors").Change("Ann"));
        On(page, p => p.Find("select.k-dropdownlist").Change("0"));
        // UploadFiles hands the zip to the page's InputFile as if a user had picked it. The form
        // fields are filled too, because submit validates them as for any new course.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(zip, "whales.zip"));
        On(page, p => p.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Congrats! You have imported new course", page.Markup), Wait);
        var copy = backend.Store.Courses.Single(c => c.CourseName == "Whales again").CourseId;
        // The copy gets its own root (Parent null) carrying the exported content. Its single child
        // keeps the title Empty, and the image is stored again under the copy's own c-{id} folder.
        var node = backend.Store.Nodes.Single(n => n.CourseId == copy && n.Parent == null);
        Assert.Equal("<p>Whales sing.</p>", backend.Store.Contents.Single(c => c.NodeId == node.CourseNodeId).ContentString);
        Assert.Equal("Empty", backend.Store.Nodes.Single(n => n.CourseNodeId == node.Children.Single()).Title);
        Assert.True(backend.Store.Blobs.ContainsKey($"courseblobs/c-{copy}/whale.png"));
    }

    [Fact]
    public async Task Outline_editor_adds_deletes_and_moves_nodes_with_its_checks()
    {
        var ann = await User("ann4");
        var (course, root) = await Course(ann, "Fish");
        using var ctx = Context(ann);
        var page = Manage(ctx, course, root);
        // Reads a node's Children from the store on each call, so every wait sees the latest
        // order.
        int[] Children(int id) => backend.Store.Nodes.Single(n => n.CourseNodeId == id).Children.ToArray();
        // Adding a Child under the root twice gives it two children, and the second one has the
        // default title "Title!".
        Menu(page, "Beginning of course", "New Node", "Child");
        page.WaitForAssertion(() => Assert.Single(Children(root)), Wait);
        Menu(page, "Beginning of course", "New Node", "Child");
        page.WaitForAssertion(() => Assert.Equal(2, Children(root).Length), Wait);
        var (a, b) = (Children(root)[0], Children(root)[1]);
        Assert.Equal("Title!", backend.Store.Nodes.Single(n => n.CourseNodeId == b).Title);
        // Adding a sibling before the root is refused, and so is deleting a node that still has
        // children.
        Menu(page, "Beginning of course", "New Node", "Before");
        page.WaitForAssertion(() => Assert.Contains("Cannot create node on root", page.Markup), Wait);
        Menu(page, "Beginning of course", "Delete");
        page.WaitForAssertion(() => Assert.Contains("Cannot delete node with children", page.Markup), Wait);

        // Item and Drop skip real dragging. They look up TreeItem entries by node id in the
        // TelerikTreeView's Data and invoke its OnDrop handler with the chosen position.
        TreeItem Item(int id) => page.FindComponent<TelerikTreeView>().Instance.Data.Cast<TreeItem>().Single(i => i.Id == id);
        Task Drop(int item, int onto) => page.InvokeAsync(() => page.FindComponent<TelerikTreeView>().Instance.OnDrop.InvokeAsync(
            new TreeViewDropEventArgs { Item = Item(item), DestinationItem = Item(onto), DropPosition = TreeViewDropPosition.Over }));
        // Save Changes starts disabled. Moves stay pending in the page until it is clicked, which
        // is why the store is checked only after the click.
        Assert.True(page.FindAll("button").First(x => x.TextContent == "Save Changes").HasAttribute("disabled"));
        // Dropping b over a makes b the child of a, leaving a as the root's only child.
        await Drop(b, a);
        Click(page, "Save Changes");
        page.WaitForAssertion(() => Assert.Equal(new[] { b }, Children(a)), Wait);
        Assert.Equal(new[] { a }, Children(root));
        // Dropping a onto its own child b would create a cycle, so the move is refused with a
        // message.
        await Drop(a, b);
        page.WaitForAssertion(() => Assert.Contains("Cannot move node to within itself", page.Markup), Wait);

        // Open All expands a so its child b is rendered. Both new nodes carry the title Title!, so
        // Menu's last-match rule picks the nested b.
        Click(page, "Open All");
        Menu(page, "Title!", "Delete"); // the last one, b
        page.WaitForAssertion(() => Assert.Contains("You are about to delete Title!, are you sure?", page.Markup), Wait);
        Click(page, "Confirm");
        page.WaitForAssertion(() => Assert.Contains("Node successfully deleted", page.Markup), Wait);
        Assert.Empty(Children(a));
        // With b deleted, the only Title! group left is a. Fill With AI without a prompt writes
        // content for a, and only the start of that content is checked.
        Menu(page, "Title!", "Fill With AI");
        page.WaitForAssertion(() => Assert.StartsWith("*Title*", backend.Store.Contents.Single(c => c.NodeId == a).ContentString), Wait);
    }

    [Fact]
    public async Task Outline_editor_keeps_the_order_when_a_node_is_dropped_next_to_its_neighbour()
    {
        var ann = await User("ann9");
        var (course, root) = await Course(ann, "Birds");
        // Three siblings A, B and C under the root, created in that order.
        var (a, b, c) = (await Post<CourseNodeDto>(ann, $"courses/{course}/nodes", new CourseNodeInputModel { Title = "A", Parent = root }),
            await Post<CourseNodeDto>(ann, $"courses/{course}/nodes", new CourseNodeInputModel { Title = "B", Parent = root }),
            await Post<CourseNodeDto>(ann, $"courses/{course}/nodes", new CourseNodeInputModel { Title = "C", Parent = root }));
        using var ctx = Context(ann);
        var page = Manage(ctx, course, root);
        TreeItem Item(CourseNodeDto n) => page.FindComponent<TelerikTreeView>().Instance.Data.Cast<TreeItem>().Single(i => i.Id == n.CourseNodeId);
        Task Drop(CourseNodeDto item, CourseNodeDto onto, TreeViewDropPosition at) => page.InvokeAsync(() => page.FindComponent<TelerikTreeView>().Instance.OnDrop.InvokeAsync(
            new TreeViewDropEventArgs { Item = Item(item), DestinationItem = Item(onto), DropPosition = at }));
        await Drop(a, c, TreeViewDropPosition.After); // B C A
        await Drop(c, a, TreeViewDropPosition.Before); // C stays just before A
        // The expected order B, C, A shows that the second drop placed C directly before A without
        // disturbing B. Taking.Until polls the store, because saving triggers no render to wait
        // on.
        Click(page, "Save Changes");
        await Taking.Until(() => backend.Store.Nodes.Single(n => n.CourseNodeId == root).Children.SequenceEqual(new[] { b.CourseNodeId, c.CourseNodeId, a.CourseNodeId }));
    }

    [Fact]
    public async Task Generate_with_ai_rebuilds_the_outline_and_the_demo_page_shows_the_same()
    {
        var ann = await User("ann5");
        var (course, root) = await Course(ann, "Animals");
        using var ctx = Context(ann);
        var page = Manage(ctx, course, root);
        const string prompt = "Ocean animals. Fish live in water, breathe with gills.";
        On(page, p => p.Find("textarea[placeholder='Enter course description...']").Input(prompt));
        Click(page, "Generate With AI");
        // Generation replaces the whole outline. The store holds exactly these four titles for the
        // course, in this order, and the old root is gone.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Ocean animals", "Fish live in water, breathe with", "Fish live in water", "Breathe with gills" },
            backend.Store.Nodes.Where(n => n.CourseId == course).Select(n => n.Title)), Wait);
        Assert.DoesNotContain(backend.Store.Nodes, n => n.CourseNodeId == root);
        var newRoot = backend.Store.Nodes.Single(n => n.CourseId == course && n.Parent == null).CourseNodeId;
        // The page navigates to the new root, but bUnit's NavigationManager only records the URI.
        // The test therefore re-renders with the new nodeId itself.
        Assert.EndsWith($"/manage/node/{newRoot}", ctx.Services.GetRequiredService<NavigationManager>().Uri);
        page.Render(p => p.Add(x => x.nodeId, newRoot.ToString())); // as the router does on that navigation
        page.WaitForAssertion(() => Assert.Equal("Ocean animals", page.Find("input[name=node]").GetAttribute("value")), Wait);

        // Test, the demo page, is sent the same prompt and must show text taken from it.
        var demo = ctx.Render<Test>();
        On(demo, p => p.Find("textarea").Input(prompt));
        Click(demo, "Send");
        demo.WaitForAssertion(() => Assert.Contains("breathe with gills", demo.Markup), Wait);
    }

    [Fact]
    public async Task Fill_with_ai_without_a_prompt_writes_on_the_node_title_and_a_wrong_image_height_is_refused()
    {
        var ann = await User("ann7");
        var (course, root) = await Course(ann, "Kelp");
        // Uploads an image through BlobStorageApi before the page renders, so the page's image
        // list can offer kelp.png.
        await new APIServices.Implementations.BlobStorageApi(backend.ClientFor(ann)).UploadImages(course, new ImageInputModel { Image = [1], Name = "kelp.png" });
        using var ctx = Context(ann);
        var page = Manage(ctx, course, root);
        Click(page, "Text");
        page.WaitForAssertion(() => Assert.Contains("Content Created Successfully", page.Markup), Wait);
        // Fill with AI runs with no prompt entered, then Save Draft stores the text; the saved
        // content must contain the node title.
        Click(page, "Fill with AI");
        Click(page, "Save Draft");
        page.WaitForAssertion(() => Assert.Contains("Beginning of course", backend.Store.Contents.Single(c => c.NodeId == root).ContentString), Wait);
        On(page, p => p.Find("button[title='Uploaded images']").Click());
        Click(page, "kelp.png", "span");
        // A non-numeric height for the chosen image is refused with a toast.
        On(page, p => p.Find("#img-height").Change("tall"));
        page.Toast("The image height must be a number");
    }

    /// <summary>Refuses the AI content calls (500) and counts them.</summary>
    private class AiDown : DelegatingHandler
    {
        /// <summary>
        /// Incremented with Interlocked because the page's requests may run on other threads. The
        /// test reads it after the fill gives up.
        /// </summary>
        public int Count;

        /// <summary>
        /// Every other request passes on to the inner handler. Only requests whose path ends in
        /// /ai/content fail, each with a 500 and no body.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            if (!request.RequestUri!.AbsolutePath.EndsWith("/ai/content")) return await base.SendAsync(request, token);
            Interlocked.Increment(ref Count);
            // Yielding first makes the failure arrive asynchronously.
            await Task.Yield();
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }
    }

    [Fact]
    public async Task Fill_with_ai_on_a_quiz_gives_up_with_a_notice_when_the_generation_fails()
    {
        var ann = await User("ann8");
        var (course, root) = await Course(ann, "Reef");
        using var ctx = Context(ann);
        var aiDown = new AiDown();
        // Registers a scoped HttpClient that backend.ClientFor builds with AiDown. It is added
        // before Manage renders the page, so the page's services use this client.
        ctx.Services.AddScoped(_ => backend.ClientFor(ann, aiDown));
        var quiz = Manage(ctx, course, root);
        Click(quiz, "Quiz");
        quiz.WaitForAssertion(() => Assert.Contains("Add Answer", quiz.Markup), Wait);
        await quiz.Settle();
        // The click is awaited with WaitAsync(Wait), so all of the handler's attempts must finish
        // within that time.
        await quiz.InvokeAsync(() => quiz.FindAll("button").First(b => b.TextContent.Trim() == "Fill with AI").ClickAsync(new())).WaitAsync(Wait);
        quiz.Toast("The quiz could not be generated");
        // Exactly three requests reached the AI endpoint before the page gave up and showed the
        // notice.
        Assert.Equal(3, aiDown.Count);
    }

    [Fact]
    public async Task Author_writes_publishes_and_unpublishes_content_and_quiz_drafts_are_checked()
    {
        var ann = await User("ann6");
        var (course, root) = await Course(ann, "Coral");
        using var ctx = Context(ann);
        var page = Manage(ctx, course, root);
        Click(page, "Text");
        page.WaitForAssertion(() => Assert.Contains("Content Created Successfully", page.Markup), Wait);
        var content = backend.Store.Contents.Single(c => c.NodeId == root);
        // EditorInput sets the editor's HTML as if typed, and the store later holds that text
        // wrapped in a div.
        await page.InvokeAsync(() => page.FindComponent<TelerikEditor>().Instance.EditorInput("Coral reefs are home to fish."));
        Click(page, "Save Draft");
        page.WaitForAssertion(() => Assert.Equal("<div>Coral reefs are home to fish.</div>", content.ContentString), Wait);
        Click(page, "Publish Draft");
        // Publish and Confirm are looked up inside .k-window, so the dialog's button is clicked
        // rather than a page button with the same text.
        Click(page, "Publish", ".k-window button");
        page.WaitForAssertion(() => Assert.Contains("Draft successfully published", page.Markup), Wait);
        Assert.Equal((PublishStatusValues.Published, "<div>Coral reefs are home to fish.</div>"), (content.PublishStatus, content.ContentString));
        Click(page, "Unpublish Content");
        Click(page, "Confirm", ".k-window button");
        page.WaitForAssertion(() => Assert.Contains("Draft successfully unpublished", page.Markup), Wait);
        Assert.Equal(PublishStatusValues.Draft, content.PublishStatus);

        // A child node gets its own page for the quiz draft checks.
        var quizNode = (await Post<CourseNodeDto>(ann, $"courses/{course}/nodes", new CourseNodeInputModel { Title = "Quiz", Parent = root })).CourseNodeId;
        var quiz = Manage(ctx, course, quizNode);
        Click(quiz, "Quiz");
        quiz.WaitForAssertion(() => Assert.Contains("Add Answer", quiz.Markup), Wait);
        Click(quiz, "Save Draft");
        // Quiz validation runs in stages. First no options at all; then, after Add Answer, an
        // option with no text and no correct answer, with both messages shown together.
        quiz.WaitForAssertion(() => Assert.Contains("Quiz should have at least 1 option", quiz.Markup), Wait);
        Click(quiz, "Add Answer");
        Click(quiz, "Save Draft");
        quiz.WaitForAssertion(() => Assert.Contains("Specify option Text", quiz.Markup), Wait);
        Assert.Contains("Quiz should have at least 1 correct answer", quiz.Markup);
        // Filling option 1 and marking it correct clears both errors, and the stored quiz then has
        // that single option.
        On(quiz, p => p.Find("#option-1").Change("Clownfish"));
        On(quiz, p => p.Find("input[name=correct]").Change(true));
        Click(quiz, "Save Draft");
        quiz.WaitForAssertion(() => Assert.Contains("Draft successfully saved", quiz.Markup), Wait);
        var option = backend.Store.Contents.Single(c => c.NodeId == quizNode).Quiz.Options.Single();
        Assert.Equal(("Clownfish", true), (option.OptionText, option.IsCorrect));
        Click(quiz, "Publish Draft");
        Click(quiz, "Publish", ".k-window button");
        // After publishing, the option text is shown in the .the-options area.
        quiz.WaitForAssertion(() => Assert.Contains("Clownfish", quiz.Find(".the-options").TextContent), Wait);
    }
}
