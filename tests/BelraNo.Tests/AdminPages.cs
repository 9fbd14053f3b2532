using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;

namespace BelraNo.Tests;

/// <summary>Waiting clicks and toasts for the admin pages' tests (users, organizations, agreements, groups).</summary>
public static class AdminPages
{
    /// <summary>Clicks the first element matching the selector whose text contains the given text, once it has rendered.</summary>
    public static void Click<T>(this IRenderedComponent<T> page, string selector, string text) where T : IComponent
    {
        IElement found = null;
        page.WaitForAssertion(() => found = page.FindAll(selector).First(e => e.TextContent.Contains(text)));
        found.Click();
    }

    /// <summary>Clicks a button of the first table row that contains rowText.</summary>
    public static void Command<T>(this IRenderedComponent<T> page, string rowText, string button) where T : IComponent
    {
        IElement found = null;
        page.WaitForAssertion(() => found = page.FindAll("tbody tr").First(r => r.TextContent.Contains(rowText)).QuerySelectorAll("button").First(b => b.TextContent.Contains(button)));
        found.Click();
    }

    public static void Toast<T>(this IRenderedComponent<T> page, string text) where T : IComponent =>
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".k-notification"), n => n.TextContent.Trim() == text), TimeSpan.FromSeconds(10));
}
