/*
 * Wraps every page that uses this layout in a Telerik root component, placing the routed page Body
 * inside two nested divs, the outer one classed coursecontent, followed by a
 * DisplayEnvironmentToast.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Shared.Layouts;

public class MainLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikRootComponent>(0);
        // Telerik components need TelerikRootComponent as an ancestor, so page content has to stay
        // inside this fragment.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "coursecontent");
            content.OpenElement(4, "div");
            content.AddContent(5, Body);
            content.CloseElement();
            content.CloseElement();
            content.OpenComponent<DisplayEnvironmentToast>(7);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
