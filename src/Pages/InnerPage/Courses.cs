/*
 * Renders the signed-in courses page inside PageLayout: the main nav bar, a localized heading and
 * an empty row div.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize]
[Route("/courses")]
[Layout(typeof(PageLayout))]
public class Courses : ComponentBase
{
    /// <summary>
    /// The localizer is supplied by dependency injection before rendering.
    /// </summary>
    [Inject]
    private IStringLocalizer<Courses> Localizer { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NavBarMain>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n");
        builder.OpenElement(2, "h1");
        // Looks the text up by key; if no resource for the current culture matches, the standard
        // localizer returns the key itself as the heading.
        builder.AddContent(3, Localizer["Choose Courses"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(4, "\r\n\r\n<div class=\"row\"></div>");
    }
}
