/*
 * Drives the grading pages through bUnit against a shared Backend fixture, and checks both what
 * the pages render and what the store holds afterwards. Each test builds its own class data with a
 * distinct tag, so the tests can share the fixture without their names clashing. The Review helper
 * opens one answer on GraderReview and waits until it is ready, and Grade then fills in that page
 * and submits it. Navigation is read from the BunitNavigationManager service of the same
 * ClientContext the page was rendered in, so each page and its navigation checks must share one
 * context.
 */
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.ViewModels.Interfaces;
using Bunit;
using Bunit.TestDoubles;
using System.Net.Http.Json;
using Marvin.Models.InputModels;
using Microsoft.Extensions.DependencyInjection;

namespace BelraNo.Tests;

public class GradingJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// Renders GraderReview for one answer, passing every route value as a string, the same way the
    /// router would pass them. It returns the page only once the feedback input exists, so Grade
    /// can find its fields straight away.
    /// </summary>
    private static IRenderedComponent<GraderReview> Review(ClientContext ctx, ClassData d, int answer, string isReview)
    {
        var page = ctx.Render<GraderReview>(p => p.Add(x => x.questionAnswersId, answer.ToString()).Add(x => x.courseId, d.Course.ToString())
            .Add(x => x.groupId, d.Group.ToString()).Add(x => x.isReview, isReview));
        // The answer loads asynchronously, so Find throws until #feedback appears;
        // WaitForAssertion retries it for up to ten seconds instead of failing on the first
        // render.
        page.WaitForAssertion(() => page.Find("#feedback"), TimeSpan.FromSeconds(10));
        // The helper is synchronous, so Settle is blocked on here rather than awaited.
        page.Settle().GetAwaiter().GetResult();
        return page;
    }

    /// <summary>
    /// Feedback is typed through Input and the grade through Change, matching the events each field
    /// listens to. The submit button is picked only by its mt-3 class, so a second button with that
    /// class would change which one is clicked.
    /// </summary>
    private static void Grade(IRenderedComponent<GraderReview> page, string feedback, string grade)
    {
        page.Find("#feedback").Input(feedback);
        page.Find("#grade").Change(grade);
        page.Find("button.mt-3").Click();
    }

    [Fact]
    public async Task Teacher_grades_an_open_answer_and_the_student_sees_it()
    {
        var d = await ClassData.Build(backend, "g1");
        using var ctx = new ClientContext(backend, d.Teacher);
        var list = ctx.Render<Grader>(p => p.Add(x => x.isChange, "false"));
        // Four answers are expected here, which is the number ClassData puts in the grader list
        // for this class.
        list.WaitForAssertion(() => Assert.Contains("<strong>4 answers</strong>", list.Markup), TimeSpan.FromSeconds(10));
        // The first review link must point at the first answer and carry "true", which is the
        // review mode used for the rest of this test.
        Assert.Equal($"/graderreview/{d.Answers[0]}/{d.Course}/{d.Group}/true", list.Find("a[href^='/graderreview']").GetAttribute("href"));

        var review = Review(ctx, d, d.Answers[0], "true");
        Assert.Contains("Answer 0", review.Markup);
        Assert.Contains($"Class {d.Tag}", review.Markup);
        Grade(review, "Good", "80");
        // After a successful save in review mode the page navigates back to the grader list with
        // "true" and shows the success message; both are waited for because saving is
        // asynchronous.
        review.WaitForAssertion(() => Assert.EndsWith("/grader/true", ctx.Services.GetRequiredService<BunitNavigationManager>().Uri));
        review.WaitForAssertion(() => Assert.Contains("Grade and feedback successfully updated.", review.Markup));
        // The store is read directly to prove that the grade and the feedback were both persisted,
        // not just shown on the page.
        var stored = backend.Store.QuestionAnswers.Single(a => a.Id == d.Answers[0]);
        Assert.Equal((80, "Good"), (stored.Grade, stored.Feedback));

        // A second context logged in as the student loads the same answer, so what it shows comes
        // from the server and not from the teacher's page state.
        using var student = new ClientContext(backend, d.Stu);
        var seen = Review(student, d, d.Answers[0], "true");
        Assert.Equal("Good", seen.Find("#feedback").GetAttribute("value"));
        Assert.Equal("80", seen.Find("#grade").GetAttribute("value"));
    }

    [Fact]
    public async Task Grader_steps_through_pending_answers_and_a_refused_grade_is_not_stored()
    {
        var d = await ClassData.Build(backend, "g2");
        using var ctx = new ClientContext(backend, d.Teacher);
        var nav = ctx.Services.GetRequiredService<BunitNavigationManager>();
        var list = ctx.Render<Grader>(p => p.Add(x => x.isChange, "false"));
        list.WaitForAssertion(() => Assert.Contains("to review.", list.Markup), TimeSpan.FromSeconds(10));
        await list.Settle();
        // Joins the text of the large buttons into one string, so the whole set and its order can
        // be compared in a single assertion.
        string Buttons() => string.Join(",", list.FindAll("button.btn-lg").Select(b => b.TextContent));
        Assert.Equal("Next,Go one by one", Buttons());
        // The view model is taken from the same context's services, so its Index is the state
        // behind the rendered list.
        var vm = ctx.Services.GetRequiredService<IGraderViewModel>();
        for (int i = 1; i <= 3; i++)
        {
            list.FindAll("button").First(b => b.TextContent == "Next").Click();
            // Each click on Next raises Index by one: 1, 2, then 3.
            list.WaitForAssertion(() => Assert.Equal(i, vm.Index));
        }
        // With four answers, Index 3 is the last one, so Next has been replaced by Previous.
        list.WaitForAssertion(() => Assert.Equal("Previous,Go one by one", Buttons()));
        list.FindAll("button").First(b => b.TextContent == "Go one by one").Click();
        // Step mode opens the first answer with "false" instead of the "true" used for review.
        list.WaitForAssertion(() => Assert.EndsWith($"/graderreview/{d.Answers[0]}/{d.Course}/{d.Group}/false", nav.Uri));

        // A grade over 100 is refused by the server; step mode still moves on, reloading the page for the next answer.
        var review = Review(ctx, d, d.Answers[0], "false");
        Grade(review, "Too high", "150");
        review.WaitForAssertion(() => Assert.EndsWith($"/graderreview/{d.Answers[1]}/{d.Course}/{d.Group}/false", nav.Uri));
        review.WaitForAssertion(() => Assert.Contains("Model is invalid.", review.Markup));
        // The refused grade left the answer's Grade null in the store.
        Assert.Null(backend.Store.QuestionAnswers.Single(a => a.Id == d.Answers[0]).Grade);
        // bUnit keeps the navigation history newest first, so First is the move to the next
        // answer, and it must have forced a full reload.
        Assert.True(nav.History.First().Options.ForceLoad);

        // Each pair gives an answer index and the address expected after grading it. The last
        // answer leads back to the grader list instead of to a further answer.
        foreach (var (answer, next) in new[] { (1, $"/graderreview/{d.Answers[2]}/{d.Course}/{d.Group}/false"), (2, $"/graderreview/{d.Answers[3]}/{d.Course}/{d.Group}/false"), (3, "/grader/true") })
        {
            review = Review(ctx, d, d.Answers[answer], "false");
            Grade(review, "Fine", "60");
            review.WaitForAssertion(() => Assert.EndsWith(next, nav.Uri));
        }
        // The list is rendered again in change mode, and its count is read once all four answers
        // have been submitted, one of them refused.
        list = ctx.Render<Grader>(p => p.Add(x => x.isChange, "true"));
        list.WaitForAssertion(() => Assert.Contains("<strong>1 answers</strong>", list.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Results_page_shows_the_groups_quiz_results_and_graded_answers()
    {
        var d = await ClassData.Build(backend, "r1");
        // The grade and feedback are set through the API before the page is rendered, so the page
        // must show data that already exists when it loads.
        await backend.ClientFor(d.Teacher).PutAsJsonAsync("question-answers/feedback", new FeedbackInputModel { QuestionAnswersId = d.Answers[2], Grade = 40, Feedback = "Think again" });
        using var ctx = new ClientContext(backend, d.Teacher);
        var page = ctx.Render<GroupCourseResults>(p => p.Add(x => x.groupId, d.Group.ToString()).Add(x => x.courseId, d.Course.ToString()));
        page.WaitForAssertion(() => Assert.Contains($"Class {d.Tag}", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains($"Plants {d.Tag}", page.Markup);
        // Each table row becomes its cell texts joined by "|", so a whole row can be matched as
        // one string, for example the graded answer row ending in "40|Think again".
        var rows = page.FindAll("tbody tr").Select(r => string.Join("|", r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()))).ToList();
        Assert.Contains($"Stu {d.Tag}|1|0|1|1|100 %|100 %", rows);
        Assert.Contains($"Sue {d.Tag}|0|1|1|1|0 %|0 %", rows);
        Assert.Contains($"Sue {d.Tag}|Why water?|Answer 2|40|Think again", rows);
        // The feedback text is a link back to the graded answer in review mode.
        Assert.Equal($"/graderreview/{d.Answers[2]}/{d.Course}/{d.Group}/true", page.FindAll("a").First(a => a.TextContent == "Think again").GetAttribute("href"));
    }

    [Fact]
    public async Task Results_page_follows_a_move_to_another_groups_results()
    {
        var (first, second) = (await ClassData.Build(backend, "r2"), await ClassData.Build(backend, "r3"));
        // User id 1 is the same id the group tests use for their administrator client.
        using var ctx = new ClientContext(backend, 1);
        var page = ctx.Render<GroupCourseResults>(p => p.Add(x => x.groupId, first.Group.ToString()).Add(x => x.courseId, first.Course.ToString()));
        page.WaitForAssertion(() => Assert.Contains("Stu r2", page.Markup), TimeSpan.FromSeconds(10));
        // Rendering the same component again with new parameters keeps the instance, so the page
        // has to reload on the parameter change and not only on first render.
        page.Render(p => p.Add(x => x.groupId, second.Group.ToString()).Add(x => x.courseId, second.Course.ToString())); // as the router does
        page.WaitForAssertion(() => Assert.Contains("Stu r3", page.Markup), TimeSpan.FromSeconds(10));
        // Neither group's rows may remain, so the first group's data must be replaced, not added
        // to.
        Assert.DoesNotContain("Stu r2", page.Markup);
    }

    [Fact]
    public async Task Gradebook_shows_each_students_quizzes_and_engagement_for_a_chosen_group_and_course()
    {
        var d = await ClassData.Build(backend, "b1");
        using var ctx = new ClientContext(backend, d.Teacher);
        var page = ctx.Render<Gradebook>();
        // The group list loads asynchronously, so the first select is waited on until this class's
        // name is among its options.
        page.WaitForAssertion(() => Assert.Contains($"Class {d.Tag}", page.Find("select").TextContent), TimeSpan.FromSeconds(10));
        await page.Settle();
        // Option "0" is the first group in the list. The course select only fills after this
        // choice, which is why it is waited on next.
        page.FindAll("select")[0].Change("0");
        page.WaitForAssertion(() => Assert.Contains($"Plants {d.Tag}", page.FindAll("select")[1].TextContent));
        await page.Settle();
        page.FindAll("select")[1].Change("0");
        // The two rows are this class's two students.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        // Cells are joined by "|" and rows by ";", giving for example "1|Stu b1|1|5;2|Sue b1|0|2"
        // for this data.
        string Rows() => string.Join(";", page.FindAll("tbody tr").Select(r => string.Join("|", r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()))));
        Assert.Equal($"1|Stu {d.Tag}|1|5;2|Sue {d.Tag}|0|2", Rows());
        page.Find("svg").Click(); // Hide engagement assesment
        // After the click each row has lost its last cell, 5 and 2 in the example above, while the
        // other cells stay the same.
        page.WaitForAssertion(() => Assert.Equal($"1|Stu {d.Tag}|1;2|Sue {d.Tag}|0", Rows()));
        // GraderPopup is rendered on its own in the same context, to check only that its heading
        // text is present.
        Assert.Contains("Your grades", ctx.Render<GraderPopup>().Markup);
    }
}
