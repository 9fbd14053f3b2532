/*
 * Exercises how a learner takes course content in bUnit: single, multiple and open quiz answers,
 * the before and after surveys, the engagement check-in and the webcam monitor in the navigation
 * bar. Each test builds its own course and student with Taking.Make and renders pages as that
 * student. It then checks three things: the rendered markup, the rows in the shared backend store,
 * and the JS interop calls and navigation URI recorded by the test context. Fresh ClientContext
 * instances stand for later visits, so the pages must rebuild their state from the store rather
 * than from memory.
 */
using APIServices.Implementations;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Implementations;
using Bunit;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BelraNo.Tests;

public class QuizSurveyJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// Reads the current URI from the context's NavigationManager, which records where a page
    /// navigated to.
    /// </summary>
    private static string Uri(BunitContext ctx) => ctx.Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// Looks up the view model through its interface, found by name on the concrete type, and casts
    /// the result back so that CourseService and EngagementPopup can be read.
    /// </summary>
    private static CourseNodesViewModel Vm(BunitContext ctx) =>
        (CourseNodesViewModel)ctx.Services.GetRequiredService(typeof(CourseNodesViewModel).GetInterface("ICourseNodesViewModel"));

    /// <summary>
    /// True when the store holds a quiz answer from the student for the content of the given node;
    /// Single throws if that node has no content or more than one.
    /// </summary>
    private bool Answer(Taking d, int node) => backend.Store.QuizAnswers.Any(a => a.UserId == d.Student && a.ContentId == backend.Store.Contents.Single(c => c.NodeId == node).ContentId);

    [Fact]
    public async Task Learner_answers_single_and_multiple_choice_quizzes_and_sees_the_result_again_later()
    {
        var d = await Taking.Make(backend, "quiz");
        using var ctx = new ClientContext(backend, d.Student);
        var page = d.Reader(ctx, d.Q1);
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("input[type=radio]").Count), TimeSpan.FromSeconds(10));
        // Lets pending async work finish before the Answer button is checked, so its disabled
        // state is the settled one.
        await page.Settle();
        Assert.True(page.FindAll("button").Single(b => b.TextContent == "Answer").HasAttribute("disabled"));
        // Kept inside WaitForAssertion so that the input is retried until the radio is ready to
        // take it.
        page.WaitForAssertion(() => page.FindAll("input[type=radio]")[0].Input(), TimeSpan.FromSeconds(10)); // Mars
        page.WaitForAssertion(() => Assert.False(page.FindAll("button").Single(b => b.TextContent == "Answer").HasAttribute("disabled")));
        Taking.Click(page, "Answer");
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".alert-danger h4"), h => h.TextContent == "Incorrect"));
        Assert.Contains("Why: Largest planet?", page.Markup);
        // After answering, every option is locked, so the answer cannot be changed.
        Assert.All(page.FindAll("input[type=radio]"), r => Assert.True(r.HasAttribute("disabled")));
        Assert.Contains("Jupiter", page.Find(".alert-success").TextContent);
        // The stored answer records the chosen option number (1) and that it was wrong.
        Assert.Contains(backend.Store.QuizAnswers, a => a.UserId == d.Student && a.OptionSelected == 1 && !a.CorrectAnswer);
        Assert.Contains(d.Q1, Vm(ctx).CourseService.Visited);

        await Taking.Go(page, "Next", "Gas giants?");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("input[type=checkbox]").Count));
        await page.Settle();
        page.FindAll("input[type=checkbox]")[0].Change(true);
        page.FindAll("input[type=checkbox]")[2].Change(true);
        Taking.Click(page, "Answer");
        page.WaitForAssertion(() => Assert.Contains("Great Job", page.Markup));
        // The single-choice answer was incorrect, so both correct rows come from the two ticked
        // options of the multiple-choice quiz.
        Assert.Equal(2, backend.Store.QuizAnswers.Count(a => a.UserId == d.Student && a.CorrectAnswer));

        // A new context has no in-memory state, so the reader must reload the earlier answer from
        // the store.
        using var later = new ClientContext(backend, d.Student);
        page = d.Reader(later, d.Q1);
        page.WaitForAssertion(() => Assert.Contains("Incorrect", page.Markup), TimeSpan.FromSeconds(10));
        // The earlier choice is shown checked again on the reloaded page.
        Assert.True(page.FindAll("input[type=radio]")[0].HasAttribute("checked"));
    }

    [Fact]
    public async Task Two_single_choice_quizzes_shown_together_keep_their_own_radio_groups()
    {
        var d = await Taking.Make(backend, "radios");
        // Adds a second single-choice quiz to node Q1, so that two quizzes with radio buttons
        // render on one page.
        await new CourseNodeApi(backend.ClientFor(1)).AddCourseNodeContent(d.Course, d.Q1, "en-US", new ContentInputModel
        {
            ContentType = ContentType.Quiz, ContentVariant = ContentVariantValues.Easy, PublishStatus = PublishStatusValues.Published,
            Quiz = new QuizDto { Question = "Closest planet?", Options = new() { new() { OptionNum = 1, OptionText = "Mercury", IsCorrect = true }, new() { OptionNum = 2, OptionText = "Venus" } } }
        });
        using var ctx = new ClientContext(backend, 1);
        var overview = ctx.Render<BelraNo.Client.Pages.InnerPage.StudentPages.CourseOverView>(p => p.Add(x => x.courseId, d.Course.ToString()));
        // Retried until the table has loaded, then opens the first row mentioning "Single".
        overview.WaitForAssertion(() => overview.FindAll("tbody tr").First(r => r.TextContent.Contains("Single")).QuerySelector("button").Click(), TimeSpan.FromSeconds(10));
        overview.WaitForAssertion(() => Assert.Equal(2, overview.FindAll("table table tbody tr").Count));
        overview.FindAll("table table tbody tr")[0].QuerySelector("button").Click();
        overview.FindAll("table table tbody tr").Last().QuerySelector("button").Click();
        overview.WaitForAssertion(() => Assert.Equal(4, overview.FindAll("input[type=radio]").Count), TimeSpan.FromSeconds(10));
        // Four radios but only two distinct names: each quiz's options share one group, separate
        // from the other quiz's, so a choice in one quiz does not clear the other.
        Assert.Equal(2, overview.FindAll("input[type=radio]").Select(r => r.GetAttribute("name")).Distinct().Count());
    }

    [Fact]
    public async Task Open_answer_is_shown_accepted_and_stored_for_grading_and_a_quiz_without_data_is_corrupt()
    {
        var d = await Taking.Make(backend, "open");
        using var ctx = new ClientContext(backend, d.Student);
        var page = d.Reader(ctx, d.Oq);
        page.WaitForElement("textarea.openarea", TimeSpan.FromSeconds(10));
        await page.Settle();
        page.Find("textarea.openarea").Input("Nuclear fusion");
        Taking.Click(page, "Answer");
        page.WaitForAssertion(() => Assert.Contains("Accepted answer:", page.Markup));
        Assert.Contains("Explanation:", page.Markup);
        // Grade stays null, so the open answer is stored and waits for grading.
        page.WaitForAssertion(() => Assert.Contains(backend.Store.QuestionAnswers, a => a.UserId == d.Student && a.Answer == "Nuclear fusion" && a.Grade == null)); // shown before it is posted
        Assert.Contains(d.Oq, Vm(ctx).CourseService.Visited);

        // Rendering the quiz view with no quiz data shows the corrupt message instead of throwing.
        var corrupt = ctx.Render<CourseNodesItemViewQuiz>(p => p.Add(x => x.ContentQuiz, null));
        Assert.Contains("Quiz is corrupt.", corrupt.Markup);
    }

    [Fact]
    public async Task Survey_before_stores_hashed_answers_and_leads_into_the_course_after_leads_home()
    {
        // surveyTaken: false leaves the student without a taken survey, so the "before" survey is
        // shown.
        var d = await Taking.Make(backend, "survey", surveyTaken: false);
        using var ctx = new ClientContext(backend, d.Student);
        var page = ctx.Render<Survey>(p => p.Add(x => x.surveyId, "1").Add(x => x.courseId, d.Course.ToString()).Add(x => x.when, "before").Add(x => x.groupId, d.Group.ToString()));
        page.WaitForAssertion(() => Assert.Contains("2. What do you already know about the subject?", page.Markup), TimeSpan.FromSeconds(10));
        page.Find("#question-1").Change("The stars");
        Taking.Click(page, "Submit");
        await Taking.Until(() => Uri(ctx).EndsWith($"/course/{d.Course}/node/{d.M1}/{d.Group}")); // the first chapter
        // Answers are keyed by a 64-character user hash instead of the user's identity.
        var answers = backend.Store.SurveyAnswers.Where(a => a.SurveyId == 1 && a.UserHash?.Length == 64).ToList();
        Assert.Contains(answers, a => a.AnswerText == "The stars" && a.QuestionId == 1);
        // The hash does not contain the student's email text, so the email itself is never stored
        // with the answers.
        Assert.DoesNotContain(answers, a => a.UserHash.Contains("survey@"));
        Assert.Contains(backend.Store.SurveysTaken, t => t.SurveyId == 1 && t.UserId == d.Student);

        // Records a visit to Q2 so that Q2 becomes the student's last visited node.
        await new UserCourseApi(backend.ClientFor(d.Student)).SetVisitDuration(new UserNodeVisitInputModel { UserId = d.Student, CourseId = d.Course, NodeId = d.Q2 });
        using var again = new ClientContext(backend, d.Student);
        page = again.Render<Survey>(p => p.Add(x => x.surveyId, "1").Add(x => x.courseId, d.Course.ToString()).Add(x => x.when, "before").Add(x => x.groupId, d.Group.ToString()));
        // Skipping the survey, once already taken, leads to the last visited node instead of the
        // first chapter.
        page.WaitForAssertion(() => Taking.Click(page, "Skip"), TimeSpan.FromSeconds(10));
        await Taking.Until(() => Uri(again).EndsWith($"/course/{d.Course}/node/{d.Q2}/{d.Group}")); // the last visited node

        // The answer count is taken before the "after" survey so that the test can show skipping
        // adds no answers.
        var count = backend.Store.SurveyAnswers.Count;
        using var after = new ClientContext(backend, d.Student);
        page = after.Render<Survey>(p => p.Add(x => x.surveyId, "2").Add(x => x.courseId, d.Course.ToString()).Add(x => x.when, "after"));
        page.WaitForAssertion(() => Taking.Click(page, "Skip"), TimeSpan.FromSeconds(10));
        // The "after" survey has no group and ends on the user's home page.
        await Taking.Until(() => Uri(after).EndsWith("/user"));
        Assert.Equal(count, backend.Store.SurveyAnswers.Count);
        // Even a skipped survey is marked as taken.
        Assert.Contains(backend.Store.SurveysTaken, t => t.SurveyId == 2 && t.UserId == d.Student);
    }

    [Fact]
    public async Task Engagement_check_in_opens_on_the_tenth_node_change_and_warns_until_every_question_is_rated()
    {
        var d = await Taking.Make(backend, "engage");
        using var ctx = new ClientContext(backend, d.Student);
        var page = d.Reader(ctx, d.M1);
        // The first render plus nine alternating node changes make ten changes; before each of the
        // nine, the check-in is still absent.
        for (int i = 1; i <= 9; i++)
        {
            Assert.DoesNotContain("Engagement level", page.Markup);
            page.Render(p => p.Add(x => x.nodeId, (i % 2 == 1 ? d.Q1 : d.M1).ToString()));
        }
        page.WaitForAssertion(() => Assert.Contains("How challenged do you feel right now?", page.Markup));
        Taking.Click(page, "Confirm");
        // Confirming with no ratings keeps the window open and shows a warning.
        page.WaitForAssertion(() => Assert.Contains("Please answer all questions before submitting", page.Markup));
        // The id names the question and the rating, here question 1 rated 4.
        page.Find("input[id='engagementradio 1 4']").Change(true);
        Taking.Click(page, "Confirm");
        // With question 2 still unrated, nothing is posted yet.
        Assert.DoesNotContain(backend.Store.EngagementResults, r => r.UserId == d.Student);
        page.Find("input[id='engagementradio 2 2']").Change(true);
        Taking.Click(page, "Confirm");
        page.WaitForAssertion(() => Assert.DoesNotContain("Please answer all questions", page.Markup));
        // Ordered by question, the ratings are 4 and then 2, matching the two radios chosen.
        page.WaitForAssertion(() => Assert.Equal(new[] { 4, 2 }, backend.Store.EngagementResults.Where(r => r.UserId == d.Student).OrderBy(r => r.QuestionId).Select(r => r.Rating))); // posted after the window closes
        Assert.False(Vm(ctx).EngagementPopup);
    }

    [Fact]
    public async Task Webcam_monitor_runs_for_the_default_role_and_stops_while_the_user_is_inactive()
    {
        // UserRole.None is the default role, for which the navigation bar runs the webcam monitor.
        var id = (await new UserApi(backend.ClientFor(1)).AddUser(new RegisterParameters { Email = "cam@localhost", DisplayName = "Cam", UserRole = UserRole.None })).UserID;
        using var ctx = new ClientContext(backend, id);
        var bar = ctx.Render<NavBarMain>();
        bar.WaitForAssertion(() => Assert.NotNull(bar.Find("#webcam-video")), TimeSpan.FromSeconds(10));
        await Taking.Until(() => ctx.JSInterop.Invocations["initializeInactivityTimer"].Count == 1);
        // The inactivity timer gets 60000 as its second argument.
        Assert.Equal(60000, ctx.JSInterop.Invocations["initializeInactivityTimer"].Single().Arguments[1]);
        Assert.Single(ctx.JSInterop.Invocations["startWebcam"]);
        await Task.Delay(1500); // the stopwatch counts (its own render from the timer thread needs the browser's single thread)
        var watch = bar.FindComponent<Stopwatch>();
        // Renders the stopwatch from the test thread so that its markup shows the elapsed time;
        // the 1 to 3 second range allows for timing jitter.
        watch.Render();
        Assert.Matches("00:00:0[1-3]", watch.Markup);

        var cam = bar.FindComponent<Webcam>();
        // Invoked through the renderer's dispatcher, as a JS callback would be, so the state
        // change and re-render run on the renderer's thread.
        await cam.InvokeAsync(cam.Instance.OnUserInactive);
        // While the user is inactive, the stopwatch is removed, the webcam is stopped, and a
        // listener is set to restart it on activity.
        Assert.Empty(bar.FindComponents<Stopwatch>());
        Assert.Single(ctx.JSInterop.Invocations["stopWebcam"]);
        Assert.Single(ctx.JSInterop.Invocations["activateWebcamOnUserActivity"]);
        await cam.InvokeAsync(cam.Instance.OnUserActive);
        // Becoming active again brings the stopwatch back counting from zero.
        Assert.Contains("00:00:00", bar.Markup);

        using var admin = new ClientContext(backend, 1);
        var other = admin.Render<NavBarMain>();
        other.WaitForAssertion(() => Assert.Contains("Sign Out", other.Markup), TimeSpan.FromSeconds(10));
        // The sysadmin (user 1) gets no webcam element at all.
        Assert.Empty(other.FindAll("#webcam-video"));
    }

    [Fact]
    public void New_quiz_mock_up_opens()
    {
        using var ctx = new ClientContext(backend, 1);
        // The quiz mock-up renders its fixed feedback text without loading any data.
        Assert.Contains("You chose one wrong option", ctx.Render<NewQuiz>().Markup);
    }
}
