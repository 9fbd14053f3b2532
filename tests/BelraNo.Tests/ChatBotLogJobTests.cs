/*
 * Checks the course chat bot from preparation to stored exchange, and the Serilog log page. Course
 * builds a published course whose single node carries different text in two content variants, so a
 * test can tell which variant an answer came from. The bot answers only after a course and variant
 * have been prepared, either by the Synchronize button of UserCourseEditor or by
 * ISemanticKernelApi.PrepareData; GetAnswer then returns the paragraph that fits the question, and
 * the ChatBot component stores each question with its answer. The last test sends client log
 * events to the backend's ingest endpoint and filters them on the page.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using BelraNo.Client.Pages.InnerPage;
using BelraNo.Client.Shared;
using Bunit;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.Extensions.DependencyInjection;
using SerilogPage = BelraNo.Client.Pages.InnerPage.Serilog;

namespace BelraNo.Tests;

public class ChatBotLogJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>A published course with one text node in the Normal variant and one in the Simple variant; returns (course, node).</summary>
    private async Task<(int, int)> Course(string name)
    {
        var admin = backend.ClientFor(1);
        var course = await (await admin.PostAsJsonAsync("courses", new CourseInputModel { Name = name, CourseName = name, PublishStatus = 1 })).Content.ReadFromJsonAsync<CourseDto>();
        var node = await (await admin.PostAsJsonAsync($"courses/{course.CourseId}/nodes", new CourseNodeInputModel { Title = "Sky" })).Content.ReadFromJsonAsync<CourseNodeDto>();
        // The Medium text has two paragraphs, so an answer must pick one of them; the comet
        // sentence exists only in the Easy variant.
        foreach (var (variant, text) in new[] { (ContentVariantValues.Medium, "<p>Planets orbit the sun.</p><p>Stars shine by fusion.</p>"), (ContentVariantValues.Easy, "<p>Comets have tails.</p>") })
            (await admin.PostAsJsonAsync($"courses/{course.CourseId}/nodes/{node.CourseNodeId}/contents?culture=en-US",
                new ContentInputModel { ContentVariant = variant, PublishStatus = PublishStatusValues.Published, ContentString = text })).EnsureSuccessStatusCode();
        return (course.CourseId, node.CourseNodeId);
    }

    [Fact]
    public async Task Synchronize_then_the_chat_bot_answers_from_the_course_text_and_stores_the_exchange()
    {
        var (course, node) = await Course("Astronomy");
        // Access is open and the user is made in organization 1, the course's organization, so the
        // course manager lists the course.
        var supervisor = await backend.NewUser("sup@localhost", UserRole.Supervisor, true); // of the course's organization
        using (var ctx = new ClientContext(backend, supervisor.UserID))
        {
            var manager = ctx.Render<UserCourseEditor>();
            manager.WaitForAssertion(() => Assert.Contains("Astronomy", manager.Markup), TimeSpan.FromSeconds(10));
            await manager.Settle();
            // Picking Normal in the course's select decides which variant Synchronize prepares;
            // the store key checked below ends in 3 for it.
            await manager.InvokeAsync(() => manager.Find($"#course-{course} select").Change(manager.Find($"#course-{course} select").QuerySelectorAll("option").First(o => o.TextContent == "Normal").GetAttribute("value")));
            await manager.InvokeAsync(() => manager.FindAll($"#course-{course} button").First(b => b.TextContent.Contains("Synchronize")).Click());
            manager.WaitForAssertion(() => Assert.True(backend.Store.ChatBotData.ContainsKey($"{course}/3")));
        }
        using var student = new ClientContext(backend, 1);
        // The bot is shown to user 1, not the supervisor, with fixed group and content ids that
        // must come back unchanged in the stored row.
        var bot = student.Render<ChatBot>(p => p.Add(c => c.UserId, 1).Add(c => c.GroupId, 7).Add(c => c.CourseId, course).Add(c => c.NodeId, node)
            .Add(c => c.ContentId, 5).Add(c => c.CurrentVariant, 3));
        await bot.Settle();
        // The first button opens the chat; only then do the input and the Ask a bot button exist.
        bot.Find("button").Click();
        bot.Find("input").Change("Which planets orbit around the sun?");
        bot.FindAll("button").First(b => b.TextContent == "Ask a bot").Click();
        // Asked about planets orbiting the sun, the bot picks the matching paragraph of the
        // prepared text.
        bot.WaitForAssertion(() => Assert.Contains("Planets orbit the sun.", bot.Markup));
        Assert.Equal(new[] { "Me", "Bot" }, bot.FindAll("b").Select(b => b.TextContent));
        var stored = backend.Store.ChatBotQuestions.Single(q => q.CourseId == course);
        Assert.Equal((1, 7, node, 5, "Which planets orbit around the sun?", "Planets orbit the sun."),
            (stored.UserId, stored.GroupId, stored.CourseNodeId, stored.CourseContentItemId, stored.StudentQuestion, stored.ChatBotAnswer));
        bot.FindAll("button").First(b => b.TextContent == "Hide chat bot").Click();
        // After hiding, the single remaining button is the one that opens the chat again.
        Assert.Equal("Ask a question", bot.Find("button").TextContent);
    }

    [Fact]
    public async Task A_question_edited_while_the_answer_is_pending_is_stored_as_asked()
    {
        var (course, node) = await Course("Orbits");
        using var ctx = new ClientContext(backend, 1);
        await ctx.Services.GetRequiredService<ISemanticKernelApi>().PrepareData(course, 3);
        var bot = ctx.Render<ChatBot>(p => p.Add(c => c.UserId, 1).Add(c => c.CourseId, course).Add(c => c.NodeId, node).Add(c => c.CurrentVariant, 3));
        bot.Find("button").Click();
        bot.Find("input").Change("Which planets orbit around the sun?");
        // Click and Change run in one dispatcher call, so the input changes before the answer
        // arrives.
        await bot.InvokeAsync(() =>
        {
            bot.FindAll("button").First(b => b.TextContent == "Ask a bot").Click();
            bot.Find("input").Change("Why do stars shine?"); // before the answer has come
        });
        bot.WaitForAssertion(() => Assert.Single(backend.Store.ChatBotQuestions, q => q.CourseId == course));
        var stored = backend.Store.ChatBotQuestions.Single(q => q.CourseId == course);
        // The stored row keeps the question as it was when asked, with the answer to it, not the
        // edited text.
        Assert.Equal(("Which planets orbit around the sun?", "Planets orbit the sun."), (stored.StudentQuestion, stored.ChatBotAnswer));
    }

    [Fact]
    public async Task The_answer_comes_from_the_prepared_variant_only()
    {
        var (course, _) = await Course("Sky");
        using var ctx = new ClientContext(backend, 1);
        var api = ctx.Services.GetRequiredService<ISemanticKernelApi>();
        // Before any preparation, GetAnswer returns a not-prepared message instead of an answer.
        Assert.Contains("not been prepared", await api.GetAnswer(course, 3, "Do stars shine?"));
        await api.PrepareData(course, 3);
        Assert.Equal("Stars shine by fusion.", await api.GetAnswer(course, 3, "Why do stars shine?"));
        // Variant 3 holds only the Medium text, so the comet question finds nothing there.
        Assert.Equal("I could not find anything about that in this course.", await api.GetAnswer(course, 3, "Do comets have tails?"));
        Assert.Contains("not been prepared", await api.GetAnswer(course, 1, "Do comets have tails?"));
        // Preparing with a null variant makes variant 1 answer from the Easy text; before that
        // call it was still unprepared.
        await api.PrepareData(course, null);
        Assert.Equal("Comets have tails.", await api.GetAnswer(course, 1, "Do comets have tails?"));
    }

    [Fact]
    public async Task Serilog_page_lists_ingested_client_events_and_the_backends_own_by_amount_and_severity()
    {
        var batch = new { events = new[] {
            new { Timestamp = DateTimeOffset.UtcNow.AddSeconds(-2), Level = "Information", MessageTemplate = "Client says hello", RenderedMessage = "Client says hello" },
            new { Timestamp = DateTimeOffset.UtcNow.AddSeconds(-1), Level = "Error", MessageTemplate = "Client failed", RenderedMessage = "Client failed" } } };
        (await backend.CreateClient().PostAsJsonAsync("/api/ingest", batch)).EnsureSuccessStatusCode();
        using var ctx = new ClientContext(backend, 1);
        var page = ctx.Render<SerilogPage>();
        page.WaitForAssertion(() => Assert.Contains("Client says hello", page.Markup), TimeSpan.FromSeconds(10));
        await page.Settle();
        // Besides the ingested events, the page must list log rows the backend wrote itself.
        Assert.Contains(page.FindAll("tbody tr"), r => r.TextContent.Contains("Server") || r.TextContent.Contains("Microsoft"));
        page.Find("input.k-numerictextbox").Change("2.5");
        // The amount box does not keep 2.5; the page is expected to show 20 in it.
        Assert.Equal("20", page.Find("input.k-numerictextbox").GetAttribute("value"));
        page.Find("input.k-numerictextbox").Change("1");
        page.Find("#minimumSeverityLevel").Change(page.Find("#minimumSeverityLevel").QuerySelectorAll("option").First(o => o.TextContent == "3").GetAttribute("value"));
        page.FindAll("button").First(b => b.TextContent.Contains("Query")).Click();
        // The query must return exactly one row, the client's Error event, so the severity filter
        // has to drop the Information rows.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.Contains("Client failed", page.Find("tbody tr").TextContent);
    }
}
