/*
 * Draws a compact course navigation panel. Its header holds a close button, collapse-all and
 * expand-all buttons, and a circular progress gauge, and a Telerik tree view of course nodes sits
 * below it. The tree's state lives in the injected INavTreeSmallViewModel. All parameters are
 * handed to the view model on initialization and again on every parameter update, and the tree
 * reads its items, expanded items and selected item from it. The gauge shows PercentageDone from
 * the course nodes view model. Each tree item is drawn by BuildTreeItem as a button, and only
 * nodes in Visited get a click handler that navigates through the view model.
 */
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using APIServices.Models;
using static System.String;
using Telerik.Blazor.Components;
using Microsoft.JSInterop;
using BelraNo.Client.ViewModels.Interfaces;
using System;

namespace BelraNo.Client.Shared
{
    public class CourseNavTreeSmall : ComponentBase
    {
        /// <summary>
        /// Passed only to the view model. The item buttons call NavTreeSmallVM.NavigateToNode, not
        /// this delegate directly.
        /// </summary>
        [Parameter]
        public Action<int> navigateToNode { get; set; }
        [Parameter]
        public Dictionary<int, CourseNodeDto> CourseContents { get; set; }
        [Parameter]
        public int CurrentNodeId { get; set; }
        [Parameter]
        public string Error { get; set; }
        /// <summary>
        /// Passed to the view model and also read directly in BuildTreeItem for every item, so it
        /// must not be null while the tree renders.
        /// </summary>
        [Parameter]
        public List<int> Visited { get; set; }
        [Parameter]
        public EventCallback OnToggleNavNodesMenuButton { get; set; }
        [Inject]
        private INavTreeSmallViewModel NavTreeSmallVM { get; set; }
        [Inject]
        private ICourseNodesViewModel CourseNodesVM { get; set; }

        [Inject]
        private IStringLocalizer<CourseNavTreeSmall> Localizer { get; set; }

        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Passing the parameters before the first render means ContentItems, ExpandedItems and
        /// SelectedItem are ready when BuildRenderTree reads them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await NavTreeSmallVM.InitializedViewModel(navigateToNode, CourseContents, CurrentNodeId, 
                Error, Visited, OnToggleNavNodesMenuButton);
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Blazor runs this after OnInitializedAsync on the first render, so the view model
        /// receives the same values twice at startup. After that, it runs again on each parameter
        /// change, for example a new CurrentNodeId.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await NavTreeSmallVM.ParametersSetViewModel(navigateToNode, CourseContents, CurrentNodeId,
                Error, Visited, OnToggleNavNodesMenuButton);
            await base.OnParametersSetAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "navtree-small bg-light rounded");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "p-0 h-100");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-row border-bottom px-3 py-2 justify-content-between align-items-center");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "p-3");
            builder.AddAttribute(8, "role", "group");
            builder.AddAttribute(9, "aria-label", "Webtree");

            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn-close tree-menu-trigger-btn me-2");
            // The close button fires the view model's toggle, which raises
            // OnToggleNavNodesMenuButton so the host can hide the panel.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(NavTreeSmallVM.ToggleNavNodesMenu)));
            builder.AddAttribute(14, "aria-label", "Close");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n                ");

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "btn btn-sm btn-light me-2 shadow-none");
            // Close All passes false and Open All passes true to extendedTreeItems. The
            // preventDefault attribute stops the browser's default click action.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { NavTreeSmallVM.extendedTreeItems(false); }));
            builder.AddEventPreventDefaultAttribute(19, "onclick", true);
            builder.AddContent(20, Localizer["Close All"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n                ");

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-sm btn-light me-2 shadow-none");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { NavTreeSmallVM.extendedTreeItems(true); }));
            builder.AddEventPreventDefaultAttribute(25, "onclick", true);
            builder.AddContent(26, Localizer["Open All"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n            ");

            builder.OpenElement(28, "div");
            // The gauge's inner content uses sequence numbers 35 to 55 in the helper methods
            // below, which is why the numbering here resumes at 56 after the gauge.
            builder.OpenComponent<TelerikCircularGauge>(29);
            builder.AddComponentParameter(30, "Transitions", (bool?)false);
            builder.AddComponentParameter(31, "Width", "72px");
            builder.AddComponentParameter(32, "Height", "72px");
            builder.AddComponentParameter(33, "Class", "progressCircle align-self-start");
            builder.AddAttribute(34, "ChildContent", new RenderFragment(BuildGaugeContent));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n        ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "tree-view-container");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "id", "containerRightTree");
            builder.AddAttribute(61, "class", "tree-view-content p-3 navbar-nav-scroll");
            builder.OpenComponent<TelerikTreeView>(62);
            builder.AddComponentParameter(63, "Data", NavTreeSmallVM.ContentItems);
            builder.AddComponentParameter(64, "ExpandedItems", NavTreeSmallVM.ExpandedItems);
            builder.AddComponentParameter(65, "SelectionMode", TreeViewSelectionMode.Single);
            // A new one-item list is built on every render from the view model's current
            // SelectedItem. The tree's selection therefore always follows the view model.
            builder.AddComponentParameter(66, "SelectedItems", new List<object> { NavTreeSmallVM.SelectedItem });
            builder.AddAttribute(67, "TreeViewBindings", new RenderFragment(bindings =>
            {
                bindings.OpenComponent<TreeViewBinding>(68);
                // The tree builds its hierarchy from each item's ParentIdValue property instead of
                // from nested child collections.
                bindings.AddComponentParameter(69, "ParentIdField", "ParentIdValue");
                bindings.AddAttribute(70, "ItemTemplate", new RenderFragment<object>(BuildTreeItem));
                bindings.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildGaugeContent(RenderTreeBuilder gauge)
        {
            gauge.OpenComponent<CircularGaugeCenterLabel>(35);
            gauge.AddAttribute(36, "Template", new RenderFragment<GaugeCenterLabelTemplateContext>(BuildCenterLabel));
            gauge.CloseComponent();
            gauge.AddMarkupContent(41, "\r\n                    ");

            gauge.OpenComponent<CircularGaugeScales>(42);
            gauge.AddAttribute(43, "ChildContent", new RenderFragment(scales =>
            {
                scales.OpenComponent<CircularGaugeScale>(44);
                // The scale runs from 0 to 100, starting at 90 degrees and drawn in reverse, which
                // matches a percentage value.
                scales.AddComponentParameter(45, "Reverse", (bool?)true);
                scales.AddComponentParameter(46, "Min", (double?)0);
                scales.AddComponentParameter(47, "Max", (double?)100);
                scales.AddComponentParameter(48, "StartAngle", (double?)90);
                scales.CloseComponent();
            }));
            gauge.CloseComponent();
            gauge.AddMarkupContent(49, "\r\n                    ");

            gauge.OpenComponent<CircularGaugePointers>(50);
            gauge.AddAttribute(51, "ChildContent", new RenderFragment(pointers =>
            {
                pointers.OpenComponent<CircularGaugePointer>(52);
                pointers.AddComponentParameter(53, "Color", "#7dd742");
                pointers.AddComponentParameter(54, "Size", (double?)8);
                // PercentageDone is read when this fragment renders, so the gauge only moves when
                // this component re-renders.
                pointers.AddComponentParameter(55, "Value", (double?)CourseNodesVM.PercentageDone);
                pointers.CloseComponent();
            }));
            gauge.CloseComponent();
        }

        private RenderFragment BuildCenterLabel(GaugeCenterLabelTemplateContext context) => label =>
        {
            label.OpenElement(37, "p");
            label.AddAttribute(38, "class", "progressLabel m-0 align-self-center");
            // Exactly one pointer is defined, so Pointers[0] is that pointer. For example, a value
            // of 40 is shown as "40%".
            label.AddContent(39, context.Pointers[0].Value);
            label.AddContent(40, "%");
            label.CloseElement();
        };

        private RenderFragment BuildTreeItem(object context) => itemBuilder =>
        {
            // The tree's Data items must be TreeItem instances. Any other type gives null here,
            // and item.Id then throws.
            var item = context as TreeItem;
            string buttonClass;
            // The class is chosen in priority order: selected, then visited, then everything else.
            // For example, a selected item shows btn-dark even if it is also visited, and an
            // unvisited, unselected item looks disabled.
            if (item.Id == NavTreeSmallVM.SelectedItem.Id)
            {
                buttonClass = "btn-dark";
            }
            else if (Visited.Contains(item.Id))
            {
                buttonClass = "btn-info";
            }
            else
            {
                buttonClass = "btn-outline-info text-black disabled";
            }

            // Only visited items get an onclick handler. A selected item that is not in Visited
            // renders dark but does nothing when clicked.
            if (Visited.Contains(item.Id))
            {
                itemBuilder.OpenElement(71, "button");
                itemBuilder.AddAttribute(72, "class", "btn align-content-lg-around shadow-none " + buttonClass);
                itemBuilder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => { NavTreeSmallVM.NavigateToNode(item.Id); }));
                itemBuilder.AddContent(74, item.Text);
                itemBuilder.CloseElement();
            }
            else
            {
                itemBuilder.OpenElement(75, "button");
                itemBuilder.AddAttribute(76, "class", "btn align-content-lg-around shadow-none " + buttonClass);
                itemBuilder.AddContent(77, item.Text);
                itemBuilder.CloseElement();
            }
        };
    }
}
