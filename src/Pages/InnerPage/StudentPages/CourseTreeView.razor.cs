/*
 * A routed Blazor page shows a course's node tree to a signed-in user and can open the selected
 * node in a modal window. On first load and on every parameter change it passes the route values,
 * the current node id from CourseNodesVM and the authentication state task to TreeViewVM.
 * Rendering reads only TreeViewVM's state: nav links, a loader while IsLoading is true or the tree
 * otherwise, and the modal while ShowModal is true. Tree clicks and modal closes go back into
 * TreeViewVM, which also receives references to the rendered tree and modal content components.
 */
using System;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Marvin.Models.Dtos;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

using Microsoft.Extensions.Configuration;
using BelraNo.Client.ViewModels.Interfaces;
using BelraNo.Client.Shared.Site;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared;
using BelraNo.Client.Shared.Layouts;
using BelraNo.Client.ViewModels.Implementations;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace BelraNo.Client.Pages.InnerPage.StudentPages
{
    /// <summary>
    /// A single segment after "node" binds to groupId, not nodeId. Two segments bind nodeId and
    /// then groupId. With no segment, both stay null, and the view model receives those nulls.
    /// </summary>
    [Authorize]
    [Layout(typeof(CourseLayout))]
    [Route("/course/{courseId}/tree-view/node/{groupId}")]
    [Route("/course/{courseId}/tree-view/node")]
    [Route("/course/{courseId}/tree-view/node/{nodeId}/{groupId}")]

 
    public class CourseTreeView : ComponentBase
    {
        /// <summary>
        /// The task is handed to the view model as it is, so the view model awaits the
        /// authentication state itself.
        /// </summary>
        [CascadingParameter]
        public Task< AuthenticationState> AuthenticationState { get; set; }
        [Parameter]
        public string courseId { get; set; }
        [Parameter]
        public string groupId { get; set; }
        [Parameter]
        public string nodeId { get; set; }
        [Inject] private ICourseNodesViewModel CourseNodesVM { get; set; }
        [Inject] private ICourseTreeViewViewModel TreeViewVM { get; set; }
        [Inject] private IStringLocalizer<CourseTreeView> Localizer { get; set; }
        protected async override Task OnInitializedAsync()
        {

            // Only AccessTokenNotAvailableException is handled. Redirect sends the browser to sign
            // in, and any other exception propagates out of initialization.
            try
            {
                await TreeViewVM.InitializeViewModel(courseId, groupId, nodeId, CourseNodesVM.CurrentNodeId.ToString(), AuthenticationState);

            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }
        protected async override Task OnParametersSetAsync()
        {
            // Blazor calls this after OnInitializedAsync and again whenever route values change
            // while the page stays mounted. Moving from one node URL to another therefore reaches
            // the view model here, without a new initialization.
            await TreeViewVM.ParametersSetViewModel(courseId, groupId, nodeId, CourseNodesVM.CurrentNodeId.ToString(), AuthenticationState);
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can diff frames between
        /// renders. Reusing or reordering them would break that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (TreeViewVM.NavLinks != null)
            {
                builder.OpenComponent<NavBarMain>(0);
                builder.AddComponentParameter(1, "NavLinks", TreeViewVM.NavLinks);
                builder.CloseComponent();
            }

            // The loader and the tree are exclusive: the tree and its parameters are only built
            // once loading has finished.
            if (TreeViewVM.IsLoading)
            {
                builder.OpenComponent<Loader>(2);
                builder.AddComponentParameter(3, "LoadingText", Localizer["Loading treeview"].Value);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "border-radius bg-light p-3 p-xl-4 p-xxl-5 mb-4 shadow");

                builder.OpenElement(6, "h1");
                builder.AddContent(7, Localizer["Tree Overview"].Value);
                builder.CloseElement();

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "treeview");

                builder.OpenComponent<CourseNavTreeLargeModel>(10);
                builder.AddComponentParameter(11, "thisContent", TreeViewVM.RootContent);
                // The lambda reads the static CourseNavTreeLargeModel.selected when a node is
                // clicked, not when this frame is built, so it navigates to whatever node the tree
                // last marked as selected.
                builder.AddComponentParameter(12, "nodeClick", new Action(() => TreeViewVM.navigateToNode(CourseNavTreeLargeModel.selected.thisContent.CourseNodeId)));
                builder.AddComponentParameter(13, "contentDict", TreeViewVM.CourseContents);
                // Once loading has finished, SelectedContentNode must be non-null, or this line
                // throws during render.
                builder.AddComponentParameter(14, "currentNode", TreeViewVM.SelectedContentNode.CourseNodeId.ToString());
                builder.AddComponentParameter(15, "courseId", courseId);
                builder.AddComponentParameter(16, "userId", TreeViewVM.userId);
                builder.AddComponentParameter(17, "visited", TreeViewVM.Visited);
                // The capture runs after the component is rendered. TreeViewVM.Root stays unset
                // until the first render that includes the tree.
                builder.AddComponentReferenceCapture(18, reference => TreeViewVM.Root = (CourseNavTreeLargeModel)reference);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }

            if (TreeViewVM.ShowModal)
            {
                builder.OpenComponent<TelerikWindow>(19);
                builder.AddComponentParameter(20, "Modal", true);
                builder.AddComponentParameter(21, "Width", "800px");
                builder.AddComponentParameter(22, "Height", "90%");
                builder.AddComponentParameter(23, "Visible", TreeViewVM.ShowModal);
                // Writing the new value back keeps ShowModal in step when the window hides itself.
                // The next render then drops the window from the tree entirely.
                builder.AddComponentParameter(24, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => TreeViewVM.ShowModal = value));
                // Each RenderFragment writes through its own builder, so its sequence numbers
                // start again at zero.
                builder.AddAttribute(25, "WindowTitle", (RenderFragment)(titleBuilder =>
                {
                    titleBuilder.AddContent(0, TreeViewVM.SelectedContentNode.Title);
                }));
                builder.AddAttribute(26, "WindowContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(0, "div");
                    contentBuilder.AddAttribute(1, "class", "content");

                    contentBuilder.OpenComponent<CourseNodesItemView>(2);
                    contentBuilder.AddComponentParameter(3, "userId", TreeViewVM.userId.ToString());
                    contentBuilder.AddComponentParameter(4, "courseId", courseId.ToString());
                    contentBuilder.AddComponentParameter(5, "nodeId", TreeViewVM.SelectedContentNode.CourseNodeId.ToString());
                    contentBuilder.AddComponentParameter(6, "IdContentDict", TreeViewVM.CourseContents);
                    // The modal body component is handed to the view model each time it renders,
                    // so the view model can work with the live instance.
                    contentBuilder.AddComponentReferenceCapture(7, reference => TreeViewVM.ContentBoxRef = (CourseNodesItemView)reference);
                    contentBuilder.CloseComponent();

                    contentBuilder.CloseElement();
                }));
                builder.AddAttribute(27, "WindowActions", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<WindowAction>(0);
                    actionsBuilder.AddComponentParameter(1, "Name", "Minimize");
                    actionsBuilder.CloseComponent();

                    actionsBuilder.OpenComponent<WindowAction>(2);
                    actionsBuilder.AddComponentParameter(3, "Name", "Maximize");
                    actionsBuilder.CloseComponent();

                    actionsBuilder.OpenComponent<WindowAction>(4);
                    actionsBuilder.AddComponentParameter(5, "Name", "Close");
                    // Only the Close action gets a handler. It calls closeModal on the view model,
                    // while Minimize and Maximize carry only a name.
                    actionsBuilder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(TreeViewVM.closeModal)));
                    actionsBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }
    }
}
