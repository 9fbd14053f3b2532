using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace BelraNo.Tests;

/// <summary>
/// Waiting clicks, changes and toasts for the admin pages' tests (users, organizations, agreements, groups): each
/// finds its element once it has rendered and the page has stopped rendering, and acts on it on the renderer's thread, waiting for the handler to finish.
/// </summary>
public static class AdminPages
{
    private static void On<T>(IRenderedComponent<T> page, Func<IElement> find, Func<IElement, Task> act) where T : IComponent
    {
        page.WaitForAssertion(() => find());
        page.Settle().GetAwaiter().GetResult();
        page.InvokeAsync(() => act(find())).GetAwaiter().GetResult();
    }

    /// <summary>Clicks the first element matching the selector whose text contains the given text.</summary>
    public static void Click<T>(this IRenderedComponent<T> page, string selector, string text) where T : IComponent =>
        On(page, () => page.FindAll(selector).First(e => e.TextContent.Contains(text)), e => e.ClickAsync(new MouseEventArgs()));

    /// <summary>Clicks a button of the first table row that contains rowText.</summary>
    public static void Command<T>(this IRenderedComponent<T> page, string rowText, string button) where T : IComponent =>
        On(page, () => page.FindAll("tbody tr").First(r => r.TextContent.Contains(rowText)).QuerySelectorAll("button").First(b => b.TextContent.Contains(button)),
            e => e.ClickAsync(new MouseEventArgs()));

    /// <summary>Changes the index-th element matching the selector.</summary>
    public static void Change<T>(this IRenderedComponent<T> page, string selector, object value, int index = 0) where T : IComponent =>
        On(page, () => page.FindAll(selector)[index], e => e.ChangeAsync(new ChangeEventArgs { Value = value }));

    public static void Toast<T>(this IRenderedComponent<T> page, string text) where T : IComponent =>
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".k-notification"), n => n.TextContent.Trim() == text), TimeSpan.FromSeconds(10));
}
