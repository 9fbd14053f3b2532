/*
 * Renders a page where the user types a course description and sends it to the view model's
 * GenerateCourse. The result is shown as a tree on the right. The tree's SelectedItems and
 * ExpandedItems are bound two ways to this component. Send replaces the course and preselects and
 * expands some nodes. Each selected node is rendered as a card with its title and text beside the
 * text area.
 */
using APIServices.Implementations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.Shared.Site;
using BelraNo.Client.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace BelraNo.Client.Pages.InnerPage;

[Authorize]
[Layout(typeof(PageLayout))]
[Route("/test")]
public class Test : ComponentBase
{
    /// <summary>
    /// Bound two ways to the text area and read by Send as the prompt to generate from.
    /// </summary>
    string prompt;

    [Inject]
    private ITestViewModel model { get; set; }

    /// <summary>
    /// Stays null until the tree reports an expansion or Send sets it.
    /// </summary>
    public IEnumerable<object> ExpandedItems { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Test")));
        builder.CloseComponent();

        builder.OpenComponent<NavBarMain>(4);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "table-responsive col-sm");
        builder.AddMarkupContent(10, "<h1>Test</h1>");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "container-fluid");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "col-8  ");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "w-100 ");
        builder.OpenComponent<TelerikTextArea>(19);
        builder.AddAttribute(20, "Placeholder", "Describe course");
        builder.AddAttribute(21, "Value", prompt);
        builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => prompt = value));
        // ValueExpression gives the Telerik input the field identity it needs for binding and
        // validation alongside Value and ValueChanged.
        builder.AddAttribute(23, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => prompt));
        builder.CloseComponent();
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "btn btn-secondary btn-sm mt-3");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
        builder.AddContent(29, " Send ");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "w-100 ");
        // Cards are rendered only when something is selected, so with no selection the column is
        // just an empty wrapper div.
        if (SelectedItems.Any())
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "card-container");
            foreach (object item in SelectedItems)
            {
                // Tree items come back as object, so each selected item is cast back to Nodes to
                // read Title and Text.
                var node = item as Nodes;
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "k-card-body");
                builder.OpenElement(37, "div");
                builder.AddMarkupContent(38, "<strong>Title:</strong> ");
                builder.AddContent(39, node.Title);
                builder.CloseElement();
                builder.OpenElement(41, "div");
                builder.AddMarkupContent(42, "<strong>Text:</strong> ");
                builder.AddContent(43, node.Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "col-4 ");
        builder.OpenComponent<TelerikTreeView>(47);
        // Before the first Send this is the empty list from the field initializer, so the tree
        // renders with no items.
        builder.AddAttribute(48, "Data", course.Nodes);
        builder.AddAttribute(49, "SelectionMode", TreeViewSelectionMode.Single);
        builder.AddAttribute(50, "ExpandedItems", ExpandedItems);
        builder.AddAttribute(51, "ExpandedItemsChanged", EventCallback.Factory.Create<IEnumerable<object>>(this, value => ExpandedItems = value));
        builder.AddAttribute(52, "SelectedItems", SelectedItems);
        builder.AddAttribute(53, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<object>>(this, value => SelectedItems = value));
        // The binding builds the hierarchy from the flat node list by reading each node's
        // ParentIdValue property as its parent id.
        builder.AddAttribute(54, "TreeViewBindings", (RenderFragment)(bindingsBuilder =>
        {
            bindingsBuilder.OpenComponent<TreeViewBinding>(55);
            bindingsBuilder.AddAttribute(56, "ParentIdField", "ParentIdValue");
            bindingsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
    }

    private async Task Send()
    {
        // Replaces the whole course object, so the tree rebinds to the new node list after the
        // event callback triggers a re-render.
        course = await model.GenerateCourse(prompt);
        // Preselects the third node only. With 5 nodes this yields the node at index 2; with 2 or
        // fewer it yields nothing and no card is shown. Skip and Take are deferred, so the result
        // is re-read from course.Nodes each time it is enumerated.
        SelectedItems = course.Nodes.Skip(2).Take(1);
        // Expands the first three nodes, or all of them if fewer exist.
        ExpandedItems = course.Nodes.Take(3);
    }

    CourseFormat course = new CourseFormat() { Nodes = new List<Nodes>() };

    public IEnumerable<object> SelectedItems { get; set; } = new List<object>();
}
