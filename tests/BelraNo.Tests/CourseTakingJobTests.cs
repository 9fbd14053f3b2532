/*
 * Exercises the student side of a course: the dashboard, the reader, the structure pages and the
 * end-of-course flow. For each test, Taking.Make builds a fresh published course, student and
 * group through the API clients. A tag keeps names and emails distinct in the shared Backend, and
 * the record keeps every node id, so tests can open and check specific nodes. Reader, Go, Until
 * and Click are the shared helpers. Reader renders CourseNodes and waits for loading to end, Go
 * stands in for the router after a navigation, and Until polls for effects that no render reports.
 */
using APIServices.Implementations;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.Pages.InnerPage.StudentPages;
using BelraNo.Client.ViewModels.Implementations;
using BelraNo.Client.ViewModels.Interfaces;
using Bunit;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace BelraNo.Tests;

/// <summary>
/// A published course made through the API as the Sysadmin: root > Module 1 (text) > [single quiz, multi quiz],
/// Module 2 (text) > [open question, wrap-up]; a Student enrolled through a group, the before-survey taken unless told.
/// </summary>
public record Taking(int Course, int Root, int M1, int Q1, int Q2, int M2, int Oq, int Wrap, int Student, int Group)
{
    /// <summary>
    /// Each call creates a new course, student and group from tag, so the tag must be unique per
    /// call; the student's email is built from it. viewTime becomes EstimatedViewTime on every
    /// content, and the visit-rules test raises it to 600.
    /// </summary>
    public static async Task<Taking> Make(Backend backend, string tag, bool surveyTaken = true, int viewTime = 0)
    {
        // All setup runs as user 1, whatever role later reads the course.
        var admin = backend.ClientFor(1);
        var nodes = new CourseNodeApi(admin);
        var c = (await new CourseApi(admin).AddCourse(new CourseInputModel { CourseName = "Sky " + tag, PublishStatus = 1, Language = "en-US" })).CourseId;
        // Creates a node under parent and gives it one published, medium-variant content in en-US.
        // Every node therefore has exactly one content unless a test adds more.
        async Task<int> Node(string title, int? parent, ContentInputModel content)
        {
            var n = await nodes.AddCourseNode(c, new CourseNodeInputModel { Title = title, Parent = parent });
            (content.PublishStatus, content.ContentVariant, content.EstimatedViewTime) = (PublishStatusValues.Published, ContentVariantValues.Medium, viewTime);
            await nodes.AddCourseNodeContent(c, n.CourseNodeId, "en-US", content);
            return n.CourseNodeId;
        }
        // A trailing * on an option marks it correct and is stripped from the text. Options are
        // numbered from 1, so "Jupiter*" in second place becomes option 2, "Jupiter", correct.
        ContentInputModel Text(string s) => new() { ContentString = s };
        ContentInputModel Quiz(string q, bool multi, params string[] options) => new()
        {
            ContentType = ContentType.Quiz,
            Quiz = new QuizDto { Question = q, QuestionDiscussion = "Why: " + q, MultipleAnswersAllowed = multi, Options = options.Select((o, i) => new QuizOptionDto { OptionNum = i + 1, OptionText = o.TrimEnd('*'), IsCorrect = o.EndsWith('*') }).ToList() }
        };
        // Creation order fixes the tree: Module 1 holds the two quizzes and Module 2 holds the
        // open question and the wrap-up, seven nodes in all.
        var root = await Node("Start", null, Text("Welcome"));
        var m1 = await Node("Module 1", root, Text("Planets orbit the sun."));
        var q1 = await Node("Single", m1, Quiz("Largest planet?", false, "Mars", "Jupiter*"));
        var q2 = await Node("Multi", m1, Quiz("Gas giants?", true, "Jupiter*", "Earth", "Saturn*"));
        var m2 = await Node("Module 2", root, Text("Stars shine."));
        var oq = await Node("Open", m2, new() { ContentType = ContentType.Question, TextQuestion = new TextQuestionDto { Text = "Think.", Question = "Why do stars shine?", Explanation = "Fusion." } });
        var wrap = await Node("Wrap-up", m2, Text("The end."));
        // AccessOpen is set on the student, who is enrolled through a new group in organization 1.
        var user = (await new UserApi(admin).AddUser(new RegisterParameters { Email = tag + "@localhost", DisplayName = "Stu " + tag, UserRole = UserRole.Student, AccessOpen = true })).UserID;
        var group = (await new GroupApi(admin).AddGroup(new GroupInputModel { Name = "Class " + tag, OrganizationId = 1, GroupTypeId = 1, CreatorId = 1 })).GroupId;
        await new UserCourseApi(admin).RegisterForCourse(user, c, group);
        // The student takes survey 1 under their own client. Without this step the reader sends
        // them to the before-survey, as one test checks.
        if (surveyTaken) await new SurveyApi(backend.ClientFor(user)).PostSurveyTaken(new SurveyTakenInputModel { SurveyId = 1, UserId = user });
        return new(c, root, m1, q1, q2, m2, oq, wrap, user, group);
    }

    public IRenderedComponent<CourseNodes> Reader(ClientContext ctx, int node)
    {
        // Course, node and group ids go in as strings, the way the route supplies them.
        var page = ctx.Render<CourseNodes>(p => p.Add(x => x.courseId, Course.ToString()).Add(x => x.nodeId, node.ToString()).Add(x => x.groupId, Group.ToString()));
        // Returns only after the loading text is gone, then settles. Blocking waits let tests call
        // this from non-async code.
        page.WaitForAssertion(() => Assert.DoesNotContain("Loading course", page.Markup), TimeSpan.FromSeconds(10));
        page.Settle().GetAwaiter().GetResult();
        return page;
    }

    /// <summary>Clicks a reader button, then renders the node it navigated to, as the router would, until it shows the text.</summary>
    public static async Task Go(IRenderedComponent<CourseNodes> page, string button, string shows)
    {
        var nav = page.Services.GetRequiredService<NavigationManager>();
        // The URI is kept from before the click, because the reader navigates from an async void
        // handler; the change is polled with Until rather than awaited.
        var before = nav.Uri;
        Click(page, button);
        await Until(() => nav.Uri != before);
        // Takes the node id from the new URI, the segment after /node/ up to the next slash. For a
        // URI ending /course/7/node/12/3 this gives "12", which is set as nodeId just as the
        // router would.
        page.Render(p => p.Add(x => x.nodeId, nav.Uri.Split("/node/")[1].Split('/')[0]));
        page.WaitForAssertion(() => Assert.Contains(shows, page.Markup), TimeSpan.FromSeconds(10));
        await page.Settle();
    }

    /// <summary>Waits for what happens without a render (navigation after an async void handler).</summary>
    public static async Task Until(Func<bool> done)
    {
        // Polls every 100 ms for at most 100 tries, about 10 seconds. It then checks once more, so
        // a timeout fails the test.
        for (int i = 0; i < 100 && !done(); i++) await Task.Delay(100);
        Assert.True(done());
    }

    /// <summary>
    /// Fires the click directly, without first settling the page or dispatching through
    /// InvokeAsync.
    /// </summary>
    public static void Click<T>(IRenderedComponent<T> page, string text, string selector = "button") where T : IComponent =>
        page.FindAll(selector).First(b => b.TextContent.Trim() == text).Click();
}

/// <summary>
/// Each test makes its own course with Taking.Make and signs in through a ClientContext. The shared
/// Backend keeps every test's data, so store queries filter by the ids of that test's course and
/// student.
/// </summary>
public class CourseTakingJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// The current URI as recorded by bUnit's NavigationManager, used to check where a page
    /// navigated.
    /// </summary>
    private string Uri(BunitContext ctx) => ctx.Services.GetRequiredService<NavigationManager>().Uri;

    [Fact]
    public async Task Dashboard_shows_progress_and_score_and_starts_the_course()
    {
        var d = await Taking.Make(backend, "dash");
        var me = backend.ClientFor(d.Student);
        // Before the dashboard renders, the student visits M1 through the API, answers Q1 with
        // option 2 (the correct Jupiter) and visits Q1.
        await new UserCourseApi(me).SetVisitDuration(new UserNodeVisitInputModel { UserId = d.Student, CourseId = d.Course, NodeId = d.M1 });
        var quizId = backend.Store.Contents.Single(c => c.NodeId == d.Q1).Quiz.QuizId;
        await new QuizApi(me).ValidateResponse(new QuizOptionInputModel { UserId = d.Student, CourseId = d.Course, OptionsSelected = new() { 2 } }, quizId);
        await new UserCourseApi(me).SetVisitDuration(new UserNodeVisitInputModel { UserId = d.Student, CourseId = d.Course, NodeId = d.Q1 });
        using var ctx = new ClientContext(backend, d.Student);
        var page = ctx.Render<CourseStatistics>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.groupId, d.Group.ToString()));
        page.WaitForAssertion(() => Assert.Contains("Module 2", page.Markup), TimeSpan.FromSeconds(10));
        // Two visited nodes out of seven published: 2/7 is 28.57%, which the page shows as 29%.
        Assert.Contains("29%", page.Markup); // 2 of 7 published nodes
        Assert.Contains("Quizzes answered: 1", page.Markup);
        Assert.Contains("(Score: 100%)", page.Markup);
        Assert.Contains("There are no redeemed badges", page.Markup);
        Assert.Equal(2, page.FindAll(".award-icons .uncompleted").Count);

        // Start Course opens Module 1 and on the way records a visit on the root and a session for
        // the student.
        Taking.Click(page, "Start Course");
        await Taking.Until(() => Uri(ctx).EndsWith($"/course/{d.Course}/node/{d.M1}/{d.Group}"));
        Assert.Contains(backend.Store.NodeVisits, v => v.UserId == d.Student && v.NodeId == d.Root);
        Assert.Contains(backend.Store.Sessions, s => s.UserId == d.Student);
    }

    [Fact]
    public async Task Course_pages_show_the_servers_refusal_to_someone_not_enrolled_and_forget_it_on_an_own_course()
    {
        // d's student opens e's course, where they are not enrolled, and each page shows the
        // server's refusal in its error area.
        var (d, e) = (await Taking.Make(backend, "forget"), await Taking.Make(backend, "forget2"));
        using var ctx = new ClientContext(backend, d.Student);
        var stats = ctx.Render<CourseStatistics>(p => p.Add(x => x.courseId, e.Course.ToString()));
        stats.WaitForAssertion(() => Assert.Contains("You are not enrolled in this course", stats.Find(".alert-danger").TextContent), TimeSpan.FromSeconds(10));
        var sections = ctx.Render<CourseSections>(p => p.Add(x => x.courseId, e.Course.ToString()));
        sections.WaitForAssertion(() => Assert.Contains("You are not enrolled in this course", sections.Markup), TimeSpan.FromSeconds(10));
        var reader = ctx.Render<CourseNodes>(p => p.Add(x => x.courseId, e.Course.ToString()).Add(x => x.nodeId, e.M1.ToString()));
        reader.WaitForAssertion(() => Assert.Contains("You are not enrolled in this course", reader.Find(".alert-danger").TextContent), TimeSpan.FromSeconds(10));

        // The same context then opens d's own course. The pages must load normally, so the earlier
        // refusal must not be carried over.
        stats = ctx.Render<CourseStatistics>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.groupId, d.Group.ToString()));
        stats.WaitForAssertion(() => Assert.Contains("Module 2", stats.Markup), TimeSpan.FromSeconds(10));
        sections = ctx.Render<CourseSections>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.groupId, d.Group.ToString()));
        sections.WaitForAssertion(() => Assert.Contains("Stars shine.", sections.Markup), TimeSpan.FromSeconds(10));
        var reader2 = d.Reader(ctx, d.M1);
        reader2.WaitForAssertion(() => Assert.Contains("Planets orbit the sun.", reader2.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Reader_steps_through_nodes_records_visits_and_reads_aloud()
    {
        var d = await Taking.Make(backend, "read");
        using var ctx = new ClientContext(backend, d.Student);
        var page = d.Reader(ctx, d.M1);
        Assert.Contains("Planets orbit the sun.", page.Markup);
        // On the first module, Previous is still rendered but carries the invisible class.
        Assert.Contains("invisible", page.FindAll("button").First(b => b.TextContent.Contains("Previous")).ClassName);
        // The small navigation tree's view model loads without error and renders six buttons.
        Assert.Null(((NavTreeSmallViewModel)ctx.Services.GetRequiredService<INavTreeSmallViewModel>()).Error);
        Assert.Equal(6, page.FindAll(".navtree-small .k-treeview button").Count);

        // The read-aloud button passes the current ContentDto to speakNow. The test reads the
        // ContentString back from the recorded JS call.
        page.Find(".content-circle button").Click();
        Assert.Equal("Planets orbit the sun.", ctx.JSInterop.Invocations["speakNow"].Single().Arguments[0] is ContentDto c ? c.ContentString : null);

        await Taking.Go(page, "Next", "Largest planet?");
        // Leaving M1 records a visit whose LeaveTime is after its VisitTime and which started
        // within the last minute, so an older visit cannot satisfy the check.
        page.WaitForAssertion(() => Assert.Contains(backend.Store.NodeVisits, v => v.UserId == d.Student && v.NodeId == d.M1 && v.LeaveTime > v.VisitTime && v.VisitTime > DateTime.UtcNow.AddMinutes(-1)));
        await Taking.Go(page, "Previous", "Planets orbit the sun.");
    }

    [Fact]
    public async Task Reader_drops_short_stays_sends_an_untaken_survey_first_and_survives_an_unknown_node()
    {
        // The survey is left untaken, and each content estimates 600 seconds of reading.
        var d = await Taking.Make(backend, "rules", surveyTaken: false, viewTime: 600);
        using var ctx = new ClientContext(backend, d.Student);
        // Resolves the view model through its interface, found by name, then casts back. Calling
        // its two steps in order reproduces what the page does on init and on parameter set.
        var vm = (CourseNodesViewModel)ctx.Services.GetRequiredService(typeof(CourseNodesViewModel).GetInterface("ICourseNodesViewModel"));
        var auth = ctx.Services.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync();
        await vm.InitializeViewModel(d.Course.ToString(), d.Group.ToString(), d.M1.ToString(), auth); // as the page: then its parameters are set
        await vm.ParametersSetViewModel(d.Course.ToString(), d.Group.ToString(), d.M1.ToString(), auth);
        // With the survey untaken, loading the reader navigates to survey 1's before page for this
        // course and group.
        Assert.EndsWith($"/survey/1/{d.Course}/before/{d.Group}", Uri(ctx));

        await new SurveyApi(backend.ClientFor(d.Student)).PostSurveyTaken(new SurveyTakenInputModel { SurveyId = 1, UserId = d.Student });
        using var ctx2 = new ClientContext(backend, d.Student);
        var page = d.Reader(ctx2, d.M1);
        await Taking.Go(page, "Next", "Largest planet?"); // a stay far below 10% of 600 s
        // A stay shorter than 10% of 600 seconds, that is 60 seconds, stores no visit for M1.
        Assert.DoesNotContain(backend.Store.NodeVisits, v => v.UserId == d.Student && v.NodeId == d.M1);

        using var ctx3 = new ClientContext(backend, d.Student);
        // An unknown node id leaves the page standing with a generic error rather than throwing.
        page = d.Reader(ctx3, 999999);
        Assert.Contains("Something went wrong", page.Find(".alert-danger").TextContent);
    }

    [Fact]
    public async Task Comments_are_stored_and_listed_and_blank_ones_ignored()
    {
        var d = await Taking.Make(backend, "note");
        using var ctx = new ClientContext(backend, d.Student);
        var page = d.Reader(ctx, d.M1);
        // The first submit has an empty textarea; only the second, filled one creates a comment,
        // so exactly one is stored.
        page.Find("form").Submit();
        page.Find("textarea").Input("More pictures please");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("More pictures please", page.Find(".k-listview").TextContent));
        Assert.Single(backend.Store.Comments, x => x.UserId == d.Student && x.NodeId == d.M1);
    }

    [Fact]
    public async Task Structure_pages_show_sections_tree_windows_and_the_node_overview()
    {
        var d = await Taking.Make(backend, "tree");
        // An extra Easy variant on M1 gives the tree window two contents to switch between.
        await new CourseNodeApi(backend.ClientFor(1)).AddCourseNodeContent(d.Course, d.M1, "en-US",
            new ContentInputModel { ContentString = "Easy planets.", ContentVariant = ContentVariantValues.Easy, PublishStatus = PublishStatusValues.Published });
        using var ctx = new ClientContext(backend, d.Student);
        var sections = ctx.Render<CourseSections>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.groupId, d.Group.ToString()));
        sections.WaitForAssertion(() => Assert.Contains("Stars shine.", sections.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Last updated", sections.Markup);
        // The last View button belongs to Module 2, which the navigation check confirms.
        sections.FindAll("button").Where(b => b.TextContent.Contains("View")).Last().Click();
        await Taking.Until(() => Uri(ctx).EndsWith($"/course/{d.Course}/node/{d.M2}/{d.Group}"));

        var tree = ctx.Render<CourseTreeView>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.nodeId, d.M1.ToString()).Add(x => x.groupId, d.Group.ToString()));
        // "lanets" matches both "Planets orbit the sun." and "Easy planets.", since the variant
        // shown is random. shown records which one appeared, and Additional Content must then show
        // the other.
        tree.WaitForAssertion(() => Assert.Contains("lanets", tree.Find(".k-window").TextContent), TimeSpan.FromSeconds(10)); // a variant picked at random
        var shown = tree.Find(".k-window").TextContent.Contains("Easy planets.");
        Taking.Click(tree, "Additional Content");
        tree.WaitForAssertion(() => Assert.Contains(shown ? "Planets orbit the sun." : "Easy planets.", tree.Find(".k-window").TextContent));

        var overview = ctx.Render<CourseOverView>(p => p.Add(x => x.courseId, d.Course.ToString()));
        // A student opening the node overview is sent to /user. The admin sees one row per node,
        // and an unknown course id shows Course Not Found.
        overview.WaitForAssertion(() => Assert.EndsWith("/user", Uri(ctx)), TimeSpan.FromSeconds(10));
        using var admin = new ClientContext(backend, 1);
        overview = admin.Render<CourseOverView>(p => p.Add(x => x.courseId, d.Course.ToString()));
        overview.WaitForAssertion(() => Assert.Equal(7, overview.FindAll("tbody tr").Count), TimeSpan.FromSeconds(10));
        Assert.Contains("Wrap-up", overview.Markup);
        var missing = admin.Render<CourseOverView>(p => p.Add(x => x.courseId, "999999"));
        missing.WaitForAssertion(() => Assert.Contains("Course Not Found.", missing.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Large_tree_reports_the_item_left_and_shows_the_clicked_node()
    {
        var d = await Taking.Make(backend, "large");
        // Fetches the published nodes as the student and passes them to the tree as contentDict.
        var nodes = await new CourseNodeApi(backend.ClientFor(d.Student)).GetPublishedCourseNodes(d.Course);
        var left = new List<(int, int, int)>();
        using var ctx = new ClientContext(backend, d.Student);
        ctx.Services.AddSingleton<Microsoft.Extensions.Configuration.IConfiguration>(new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build());
        var tree = ctx.Render<BelraNo.Client.Shared.CourseNavTreeLarge>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.contentDict, nodes)
            .Add(x => x.changedContent, new Action<int, int, int, int, int>((next, node, content, _, _) => left.Add((next, node, content)))));
        tree.WaitForAssertion(() => Assert.Contains("Welcome", tree.Find(".modal-body").TextContent), TimeSpan.FromSeconds(10));
        await tree.Settle();
        tree.FindAll(".content").First(x => x.TextContent == "Module 1").Click();
        // Clicking Module 1 while the root is shown reports one switch: to M1, from the root, with
        // the root's only content.
        Assert.Equal((d.M1, d.Root, backend.Store.Contents.Single(c => c.NodeId == d.Root).ContentId), left.Single());
        tree.WaitForAssertion(() => Assert.Contains("Planets orbit the sun.", tree.Find(".modal-body").TextContent));
    }

    [Fact]
    public async Task Additional_content_on_a_node_whose_items_are_all_obsolete_keeps_showing_one()
    {
        var d = await Taking.Make(backend, "obsolete");
        await new CourseNodeApi(backend.ClientFor(1)).AddCourseNodeContent(d.Course, d.M1, "en-US",
            new ContentInputModel { ContentString = "Easy planets.", ContentVariant = ContentVariantValues.Easy, PublishStatus = PublishStatusValues.Published });
        // Marks every content of M1 obsolete directly in the store. The window must still show one
        // of them and still switch to the other.
        backend.Store.Contents.Where(c => c.NodeId == d.M1).ToList().ForEach(c => c.Obsolete = true);
        using var ctx = new ClientContext(backend, d.Student);
        var tree = ctx.Render<CourseTreeView>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.nodeId, d.M1.ToString()).Add(x => x.groupId, d.Group.ToString()));
        tree.WaitForAssertion(() => Assert.Contains("lanets", tree.Find(".k-window").TextContent), TimeSpan.FromSeconds(10));
        var shown = tree.Find(".k-window").TextContent.Contains("Easy planets.");
        Taking.Click(tree, "Additional Content");
        tree.WaitForAssertion(() => Assert.Contains(shown ? "Planets orbit the sun." : "Easy planets.", tree.Find(".k-window").TextContent));
    }

    [Fact]
    public async Task Sections_page_shows_a_section_that_has_no_content_yet()
    {
        var d = await Taking.Make(backend, "bare");
        using var ctx = new ClientContext(backend, d.Student);
        var sections = ctx.Render<CourseSections>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.groupId, d.Group.ToString()));
        sections.WaitForAssertion(() => Assert.Contains("Stars shine.", sections.Markup), TimeSpan.FromSeconds(10));
        ((CourseSectionsViewModel)ctx.Services.GetRequiredService(typeof(CourseSectionsViewModel).GetInterface("ICourseSectionsViewModel"))).sections[0].Node.ContentDtos.Clear(); // as a server sends a new, empty section
        // Re-renders with the cleared list. The first section loses its text, but both sections
        // keep their View button.
        sections.Render();
        Assert.DoesNotContain("Planets orbit the sun.", sections.Markup);
        Assert.Equal(2, sections.FindAll("button").Count(b => b.TextContent.Contains("View")));
    }

    [Fact]
    public async Task Structure_pages_follow_the_route_to_another_group_node_or_course()
    {
        var (d, e) = (await Taking.Make(backend, "route"), await Taking.Make(backend, "route2"));
        // A second group for the same student and course. Tests switch groupId on rendered pages
        // and expect links and navigation to follow it.
        var g2 = (await new GroupApi(backend.ClientFor(1)).AddGroup(new GroupInputModel { Name = "Class route b", OrganizationId = 1, GroupTypeId = 1, CreatorId = 1 })).GroupId;
        await new UserCourseApi(backend.ClientFor(1)).RegisterForCourse(d.Student, d.Course, g2);
        // Returns the only link href that contains /statistics/; Single fails if there is none or
        // more than one.
        string Stats<T>(IRenderedComponent<T> page) where T : IComponent => page.FindAll("a").Select(a => a.GetAttribute("href")).Single(h => h?.Contains("/statistics/") == true);
        using var ctx = new ClientContext(backend, d.Student);
        var sections = ctx.Render<CourseSections>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.groupId, d.Group.ToString()));
        sections.WaitForAssertion(() => Assert.Contains("Stars shine.", sections.Markup), TimeSpan.FromSeconds(10));
        sections.Render(p => p.Add(x => x.groupId, g2.ToString()));
        Assert.EndsWith($"/statistics/{g2}", Stats(sections));
        sections.FindAll("button").Where(b => b.TextContent.Contains("View")).Last().Click();
        await Taking.Until(() => Uri(ctx).EndsWith($"/course/{d.Course}/node/{d.M2}/{g2}"));

        var tree = ctx.Render<CourseTreeView>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.nodeId, d.M1.ToString()).Add(x => x.groupId, d.Group.ToString()));
        tree.WaitForAssertion(() => Assert.Contains("lanets", tree.Find(".k-window").TextContent), TimeSpan.FromSeconds(10));
        tree.Render(p => p.Add(x => x.nodeId, "999999").Add(x => x.groupId, g2.ToString())); // a node the course does not publish
        Assert.EndsWith($"/statistics/{g2}", Stats(tree));
        // For the unknown node no window is shown, but the group link still updates.
        Assert.Empty(tree.FindAll(".k-window"));

        using var admin = new ClientContext(backend, 1);
        var overview = admin.Render<CourseOverView>(p => p.Add(x => x.courseId, d.Course.ToString()).Add(x => x.groupId, d.Group.ToString()));
        overview.WaitForAssertion(() => Assert.Equal(7, overview.FindAll("tbody tr").Count), TimeSpan.FromSeconds(10));
        overview.Render(p => p.Add(x => x.groupId, g2.ToString()));
        Assert.EndsWith($"/statistics/{g2}", Stats(overview));
        // Changing only courseId re-renders for e's course, and Settle waits for that load before
        // the rows are counted.
        overview.Render(p => p.Add(x => x.courseId, e.Course.ToString()));
        await overview.Settle();
        Assert.Equal(7, overview.FindAll("tbody tr").Count); // not 14: the first course's nodes are gone
    }

    [Fact]
    public async Task Node_overview_opens_for_a_teacher_and_ends_a_failed_load_with_an_error()
    {
        var d = await Taking.Make(backend, "teach");
        // A teacher, unlike a student, can open the overview and is not redirected.
        var teacher = await backend.NewUser("ovteacher@localhost", UserRole.Teacher);
        using var ctx = new ClientContext(backend, teacher.UserID);
        var overview = ctx.Render<CourseOverView>(p => p.Add(x => x.courseId, d.Course.ToString()));
        overview.WaitForAssertion(() => Assert.Equal(7, overview.FindAll("tbody tr").Count), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("/user", Uri(ctx));
        // A non-numeric course id ends the load with the error message.
        var broken = ctx.Render<CourseOverView>(p => p.Add(x => x.courseId, "sky"));
        broken.WaitForAssertion(() => Assert.Contains("Something went wrong", broken.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Module_end_proposes_a_level_and_the_course_end_asks_for_a_rating_first()
    {
        var d = await Taking.Make(backend, "end");
        using var ctx = new ClientContext(backend, d.Student);
        var page = d.Reader(ctx, d.Q1);
        // WaitForAssertion retries until the second radio exists and its Input event fires.
        page.WaitForAssertion(() => page.FindAll("input[type=radio]")[1].Input(), TimeSpan.FromSeconds(10)); // Jupiter
        Taking.Click(page, "Answer");
        page.WaitForAssertion(() => Assert.Contains("Great Job", page.Markup));
        await Taking.Go(page, "Next", "Gas giants?");
        // Checks the first and third options, Jupiter and Saturn, the two correct answers of the
        // multi quiz.
        page.WaitForAssertion(() => page.FindAll("input[type=checkbox]")[0].Change(true));
        page.FindAll("input[type=checkbox]")[2].Change(true);
        Taking.Click(page, "Answer");
        page.WaitForAssertion(() => Assert.Contains("Great Job", page.Markup));
        Taking.Click(page, "Next"); // into Module 2: the learner-state model proposes a higher level
        page.WaitForAssertion(() => Assert.Contains("Try leveling up", page.Markup));
        // Level up is a div with a Blazor onclick handler, found through the blazor:onclick
        // attribute that bUnit renders. Choosing it sets the view model's difficulty to Advanced.
        page.FindAll("div[blazor\\:onclick]").First(x => x.TextContent.Trim() == "Level up").Click();
        await Taking.Until(() => Uri(ctx).EndsWith($"/node/{d.M2}/{d.Group}"));
        var vm = (CourseNodesViewModel)ctx.Services.GetRequiredService(typeof(CourseNodesViewModel).GetInterface("ICourseNodesViewModel"));
        Assert.Equal(DifficultyLevel.Advanced, vm.CurrentDifficultyLevel);

        page = d.Reader(ctx, d.Wrap);
        // Finishing is refused while nodes remain unvisited and the open question is unanswered.
        Taking.Click(page, "Finish");
        page.WaitForAssertion(() => Assert.Contains("You have not yet finished the entire course", page.Markup));
        // Visits the remaining nodes and answers the open question through the API; a fresh
        // context then reloads the reader at the wrap-up.
        foreach (var node in new[] { d.Root, d.M1, d.M2, d.Oq })
            await new UserCourseApi(backend.ClientFor(d.Student)).SetVisitDuration(new UserNodeVisitInputModel { UserId = d.Student, CourseId = d.Course, NodeId = node });
        await new QuestionAnswerApi(backend.ClientFor(d.Student)).SubmitQuestionAnswer(new QuestionAnswerInputModel { UserId = d.Student, CourseId = d.Course, ContentId = backend.Store.Contents.Single(c => c.NodeId == d.Oq).ContentId, Answer = "Fusion" });
        using var ctx2 = new ClientContext(backend, d.Student);
        page = d.Reader(ctx2, d.Wrap);
        Taking.Click(page, "Finish");
        // Confirm is retried until the dialog shows it. Confirming without a rating is refused.
        page.WaitForAssertion(() => Taking.Click(page, "Confirm"));
        Assert.Contains("Please give the course a rating before submitting", page.Markup);
        // Rating 4 then goes through, leads to the survey text, and is stored as a review for this
        // student and group.
        page.Find("#rating-4").Change(true);
        Taking.Click(page, "Confirm");
        page.WaitForAssertion(() => Assert.Contains("participated in a short survey", page.Markup));
        Assert.Contains(backend.Store.Reviews, r => r.UserId == d.Student && r.Rating == 4 && r.GroupId == d.Group);
    }

    [Fact]
    public void Course_info_collapses_a_chapter_without_the_chapters_below_it()
    {
        using var ctx = new ClientContext(backend, 1);
        var page = ctx.Render<CourseInfo>();
        // Block-1 must not contain Node-2, and Block-2's text must not include a chapter title
        // from below it.
        Assert.Null(page.Find("#Block-1").QuerySelector("#Node-2"));
        Assert.DoesNotContain("Making safe spaces", page.Find("#Block-2").TextContent);
    }

    [Fact]
    public void Course_chooser_opens()
    {
        using var ctx = new ClientContext(backend, 1);
        // Only checks that the chooser renders its heading.
        Assert.Contains("Choose Courses", ctx.Render<Courses>().Markup);
    }
}
