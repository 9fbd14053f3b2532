/*
 * Renders the progress and insights pages as a teacher or the sysadmin and checks the grid text
 * they show for classes built by ClassData.Build. Rows flattens a grid into one string so a whole
 * table is compared at once. Progress opens a group in the tree view before its rows are read. The
 * Insights test chains select picks, tab switches and Generate clicks, waiting for the page before
 * each action. Each test uses its own tag because all tests in the class share one Backend.
 */
using System.Net.Http.Json;
using BelraNo.Client.Pages.InnerPage;
using Bunit;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;

namespace BelraNo.Tests;

public class StatisticsJobTests(Backend backend) : IClassFixture<Backend>
{
    /// <summary>
    /// Cell text is trimmed, cells are joined by "|" and rows by ";", so rows a,b and c,d give
    /// "a|b;c|d". With no prefix every table body on the page counts, while ".my-grid" limits the
    /// rows to that grid.
    /// </summary>
    private static string Rows<T>(IRenderedComponent<T> page, string grid = "") where T : IComponent =>
        string.Join(";", page.FindAll(grid + " tbody tr").Select(r => string.Join("|", r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()))));

    private static IRenderedComponent<ProgressPage> Progress(ClientContext ctx, string group, string learner)
    {
        var page = ctx.Render<ProgressPage>();
        // The group name is awaited for up to ten seconds before anything is clicked, since the
        // tree view fills after the page first renders.
        page.WaitForAssertion(() => Assert.Contains(group, page.Find(".k-treeview").TextContent), TimeSpan.FromSeconds(10));
        page.Settle().GetAwaiter().GetResult();
        // Expanding the group's node is what brings its learners' rows into the markup, and the
        // wait below confirms they arrived.
        page.FindAll(".k-treeview li").First(li => li.TextContent.Contains(group)).QuerySelector(".k-treeview-toggle").Click();
        page.WaitForAssertion(() => Assert.Contains(learner, page.Markup));
        return page;
    }

    [Fact]
    public async Task Progress_page_shows_each_learners_statistics_per_group_and_course()
    {
        var d = await ClassData.Build(backend, "p1");
        using var ctx = new ClientContext(backend, d.Teacher);
        var page = Progress(ctx, $"Class {d.Tag}", $"Stu {d.Tag}");
        Assert.Contains($"Plants {d.Tag}", page.Markup);
        Assert.Equal($"Stu {d.Tag}|100|1|3|5|Great;Sue {d.Tag}|100|0|3|3|OK", Rows(page));
    }

    [Fact]
    public async Task Progress_covers_the_users_organization_and_every_organization_for_a_sysadmin()
    {
        var org = await (await backend.ClientFor(1).PostAsJsonAsync("organizations", new OrganizationInputModel { Name = "Other" })).Content.ReadFromJsonAsync<OrganizationDto>();
        var other = await ClassData.Build(backend, "p2", org.OrganizationId);
        var mine = await ClassData.Build(backend, "p3");
        using var teacher = new ClientContext(backend, mine.Teacher);
        // The teacher sees only the class in their own organization, while the sysadmin also sees
        // the class from the "Other" organization.
        var page = Progress(teacher, "Class p3", "Stu p3");
        Assert.DoesNotContain("Class p2", page.Markup);
        using var sysadmin = new ClientContext(backend, 1);
        page = Progress(sysadmin, "Class p2", "Stu p2");
        Assert.Contains("Class p3", page.Markup);
    }

    [Fact]
    public async Task Insights_report_per_node_quiz_module_and_course()
    {
        var d = await ClassData.Build(backend, "i1");
        using var ctx = new ClientContext(backend, d.Teacher);
        var page = ctx.Render<Insights>();
        void Pick(int select, string option)
        {
            // An option can appear only after an earlier pick has loaded data, so the option is
            // awaited before its value attribute is read and sent as the change.
            page.WaitForAssertion(() => Assert.Contains(page.FindAll("select")[select].QuerySelectorAll("option"), o => o.TextContent == option), TimeSpan.FromSeconds(10));
            page.Settle().GetAwaiter().GetResult();
            page.FindAll("select")[select].Change(page.FindAll("select")[select].QuerySelectorAll("option").First(o => o.TextContent == option).GetAttribute("value"));
        }
        void Generate(string expected)
        {
            page.Settle().GetAwaiter().GetResult();
            page.FindAll("button").First(b => b.TextContent == "Generate").Click();
            page.WaitForAssertion(() => Assert.Equal(expected, Rows(page, ".my-grid")));
        }
        Pick(0, $"Class {d.Tag}");
        Pick(1, $"Plants {d.Tag}");
        Pick(2, "Photosynthesis");
        Generate($"1|Stu {d.Tag}|00:01:30||Comment of {d.Stu}|1 question;2|Sue {d.Tag}|00:00:30||Comment of {d.Sue}|1 question");
        // The clickable element sits two levels above the underlined count, and clicking it opens
        // a window that lists the node's questions.
        page.FindAll("u").First(u => u.TextContent == "1 question").ParentElement.ParentElement.Click();
        page.WaitForAssertion(() => Assert.Contains("Leaves are green.", page.Find(".k-window").TextContent));

        // A node without chat bot questions shows "0 question", not clickable; an empty feedback cell opens an empty window.
        page.Find(".k-window .btn-close").Click();
        Pick(2, "Light quiz");
        Generate($"1|Stu {d.Tag}|00:01:30|||0 question;2|Sue {d.Tag}|00:00:30|||0 question");
        Assert.Empty(page.FindAll(".my-grid td:last-child div"));
        // Cell index 4 is the first row's feedback cell, which held "Comment of ..." for the
        // previous node and is empty here.
        page.FindAll(".my-grid td")[4].QuerySelector("div").Click();
        page.WaitForAssertion(() => Assert.Equal("", page.Find(".k-window-content").TextContent.Trim()));
        page.Find(".k-window .btn-close").Click();

        page.Find("#Insights-Quiz").Click();
        Pick(2, "What do leaves need?");
        Generate($"1|Stu {d.Tag}|00:01:30|1;2|Sue {d.Tag}|00:00:30|0");
        page.Find("#Insights-Module").Click();
        Pick(2, "Leaves");
        Generate($"1|Stu {d.Tag}|00:01:30|1|5;2|Sue {d.Tag}|00:00:30|0|2");
        page.Find("#Insights-Course").Click();
        // No third pick is made here, so the course report relies on the class and course chosen
        // earlier.
        Generate($"1|Stu {d.Tag}|00:01:30|1|5|100 %;2|Sue {d.Tag}|00:00:30|0|2|100 %"); // Engagement Points
    }
}
