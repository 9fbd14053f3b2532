/*
 * Draws one course node as a clickable box and then draws that node's children as nested instances
 * of the same component, so the whole tree is built by recursion. Every child is handed the same
 * contentDict, treeRoot, selection, visited list and click action. OnInitialized makes the
 * outermost instance the root. OnParametersSet rebuilds the list of children only when the user,
 * the selected node or the node id changes. BuildRenderTree then works out the CSS classes and the
 * background style and emits one child component per child. A click stores the clicked instance in
 * the static selected field and then calls the host's nodeClick action.
 */
using APIServices.Interfaces;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.Shared
{
    public class CourseNavTreeLargeModel : ComponentBase
    {
        [Parameter]
        public CourseNodeDto thisContent { get; set; }
        [Parameter]
        public int depth { get; set; }
        /// <summary>
        /// The value -1 means no depth limit. Otherwise children are drawn only while depth &lt;
        /// maxDepth. For example, with maxDepth 2 and the root at depth 0, the root draws level 1
        /// and level 1 draws level 2, but level 2 draws nothing.
        /// </summary>
        [Parameter]
        public int maxDepth { get; set; } = -1;
        /// <summary>
        /// The value "-1" means nothing is selected, and every branch is then expanded. Any other
        /// value is passed to int.Parse during rendering, so it must be numeric.
        /// </summary>
        [Parameter]
        public string selectedNode { get; set; } = "-1";
        [Parameter]
        public string courseId { get; set; } = "0";
        [Parameter]
        public string currentNode { get; set; } = "-1";
        /// <summary>
        /// This is null only on the outermost instance, which sets it to itself in OnInitialized.
        /// Every descendant receives that same reference, and it is used to tell the root apart
        /// from other nodes.
        /// </summary>
        [Parameter]
        public CourseNavTreeLargeModel treeRoot { get; set; }
        [Parameter]
        public Action nodeClick { get; set; }
        /// <summary>
        /// Maps a node id to its node. It is used to find children by their Parent value and to
        /// look up a node's parent when computing the "sole" class.
        /// </summary>
        [Parameter]
        public Dictionary<int, CourseNodeDto> contentDict { get; set; }
        [Parameter]
        public int userId { get; set; }
        /// <summary>
        /// Holds the ids of nodes the user has visited. OnParametersSet calls Contains on it
        /// whenever thisContent is set, so it must not be null then.
        /// </summary>
        [Parameter]
        public List<int> visited { get; set; }

        [Inject]
        private HttpClient Http { get; set; }
        [Inject]
        private ICourseApi ICourseApi { get; set; }
        [Inject]
        private IUserCourseApi IUserCourseApi { get; set; }

        /// <summary>
        /// Because this field is static, it is shared by every instance of this component rather
        /// than kept per tree. Each root's OnInitialized overwrites it, and so does each click.
        /// </summary>
        public static CourseNavTreeLargeModel selected;

        /// <summary>
        /// These three strings hold the user, selected node and node id from the last rebuild.
        /// OnParametersSet compares against them to skip rebuilding when nothing relevant has
        /// changed.
        /// </summary>
        public string c_userId = "";
        public string c_selectedNode = "";
        public string c_nodeId = "";
        /// <summary>
        /// Holds the id of the last child emitted in the render loop, so the same id appearing
        /// twice in a row is rendered only once. The loop resets it to -1 when it finishes.
        /// </summary>
        public int prevId = -1;

        public string confirmText = "";
        public string confirmTitle = "";

        public bool showConfirm = false;
        public List<CourseNodeDto> children = new List<CourseNodeDto>();

        public string solo = "";
        public string nodeLook = "";
        public string rightHidden = "";

        /// <summary>
        /// Set in OnParametersSet from visited. It chooses between the lighter visited shade and
        /// the stronger unvisited colour.
        /// </summary>
        public bool isVisited = false;


        /// <summary>
        /// The early return means that a change to contentDict or visited alone, while the three
        /// cached values stay the same, keeps the previous children list and the previous isVisited
        /// value.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (thisContent != null)
            {
                if (!(c_userId != userId.ToString() || c_selectedNode != selectedNode
                    || c_nodeId != thisContent.CourseNodeId.ToString()))
                {
                    return;
                }
                c_userId = userId.ToString();
                c_selectedNode = selectedNode;
                c_nodeId = thisContent.CourseNodeId.ToString();

                if (thisContent != null)
                {
                    if (visited.Contains(thisContent.CourseNodeId))
                    {
                        isVisited = true;
                    }
                    else
                    {
                        isVisited = false;
                    }
                }

                // Finds children by scanning every entry in contentDict and keeping those whose
                // Parent equals this node's id. This costs one full scan of the dictionary per
                // node.
                children = new List<CourseNodeDto>();

                if (contentDict != null)
                {
                    foreach (var entry in contentDict)
                    {
                        int? parentId = entry.Value.Parent;
                        if (parentId != null)
                        {
                            parentId = entry.Value.Parent;
                            if (parentId == thisContent.CourseNodeId)
                            {
                                children.Add(entry.Value);
                            }
                        }
                    }
                }
                // Removes duplicates according to CourseNodeDto equality. This happens after the
                // scan, so the order in which children were found is kept.
                children = children.Distinct().ToList();
            }
        }
        /// <summary>
        /// Only the instance created without a treeRoot becomes the root and the initial selected
        /// instance. Children always receive treeRoot as a parameter, so they skip this branch.
        /// </summary>
        protected override void OnInitialized()
        {
            if (treeRoot is null)
            {
                treeRoot = this;
                selected = this;
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {

            if (thisContent != null)
            {
                // Marks the root or an only child as "sole". The || stops at the root, so the
                // lookup runs only for non-root nodes; it throws when the parent id, or 0 for
                // a null Parent, is not a key.
                solo = thisContent == treeRoot.thisContent ||
                        contentDict[thisContent.Parent.GetValueOrDefault()].Children.Count() == 1 ? "sole" : "";


                // The style is built as "background-color:<colour>;". For example, an unvisited
                // node whose first content is a Category gives "background-color:rgb(164, 190,
                // 240);".
                nodeLook = "background-color:";
                // Both values go through int.Parse, so a non-numeric string throws here. The
                // current node and the selected node get the same yellow, dotted-border look, and
                // this check takes priority over the content type.
                if (thisContent.CourseNodeId == int.Parse(currentNode) ||
                            thisContent.CourseNodeId == int.Parse(selectedNode))
                {
                    nodeLook += "rgba(255,255,0,0.2); border-style: dotted";
                }
                else if (thisContent.ContentDtos.Count == 0)
                {
                    nodeLook += "rgb(255, 255, 255)";
                }
                else if (thisContent.ContentDtos.FirstOrDefault().ContentType == ContentType.Category)
                {
                    if (isVisited)
                    {
                        nodeLook += "rgba(208, 225, 255, 0.6)";
                    }
                    else
                    {
                        nodeLook += "rgb(164, 190, 240)";
                    }

                }
                else if (thisContent.ContentDtos.FirstOrDefault().ContentType == ContentType.Ekstern ||
                         thisContent.ContentDtos.FirstOrDefault().ContentType == ContentType.HTMLFile)
                {
                    if (isVisited)
                    {
                        nodeLook += "rgba(195, 219, 179, 0.6)";
                    }
                    else
                    {
                        nodeLook += "rgba(56, 115, 39, 0.6)";
                    }

                }
                else if (thisContent.ContentDtos.FirstOrDefault().ContentType == ContentType.Goals)
                {
                    if (isVisited)
                    {
                        nodeLook += "rgb(219, 212, 238)";
                    }
                    else
                    {
                        nodeLook += "rgba(147, 148, 225, 0.9)";
                    }
                }
                else
                {
                    nodeLook += "white";
                }
                nodeLook += ";";

                // This uses the node's own Children collection, not the children list computed
                // from contentDict. It hides the "next" area for leaf nodes.
                if (thisContent.Children == null || thisContent.Children.Count() == 0)
                {
                    rightHidden = "right_hidden";
                }
                else
                {
                    rightHidden = "";
                }

                if (thisContent != null)
                {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "vertex " + solo);
                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "content");
                    __builder.AddAttribute(4, "style", nodeLook);
                    __builder.AddAttribute(5, "ondragover", "event.preventDefault();");
                    // The lambda captures this instance, so onNodeClick records exactly the node
                    // that was clicked. The two data-bs attributes below also open the modal on
                    // the same click.
                    __builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                    {
                        onNodeClick(this);
                    }
                    ));
                    __builder.AddAttribute(7, "data-bs-toggle", "modal");
                    __builder.AddAttribute(8, "data-bs-target", "#treeviewFullModal");
                    __builder.OpenElement(9, "div");
                    __builder.OpenElement(10, "span");
                    __builder.AddContent(11, thisContent.Title);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(12, "\r\n        ");
                    __builder.OpenElement(13, "div");
                    __builder.AddAttribute(14, "class", "next " + rightHidden);
                    if (thisContent.Children != null)
                    {
                        // Children are expanded when nothing is selected, at the root, or at the
                        // selected node itself. For example, with selectedNode "7", the root draws
                        // its children, the node with id 7 draws its children, and every other
                        // node draws none.
                        if (selectedNode == "-1" || (selectedNode != "-1" && this == treeRoot
                        || (this != treeRoot && (int.Parse(selectedNode) == thisContent.CourseNodeId))))
                        {
                            // The count check uses thisContent.Children, but the loop iterates the
                            // children list computed in OnParametersSet.
                            if (thisContent.Children.Count() != 0)
                            {
                                __builder.OpenElement(15, "div");
                                __builder.AddAttribute(16, "class", "branch");
                                // Each child gets depth + 1, so branches stop once maxDepth
                                // levels have been drawn.
                                if (maxDepth == -1 || (maxDepth != -1 && depth < maxDepth))
                                {
                                    foreach (var child in children)
                                    {
                                        // A child is rendered only if its CourseNodeId is also a
                                        // key in contentDict, because the next call indexes
                                        // contentDict by that id.
                                        if (contentDict.ContainsKey(child.CourseNodeId))
                                        {
                                            if (prevId != child.CourseNodeId)
                                            {
                                                prevId = child.CourseNodeId;
                                                __builder.OpenComponent<CourseNavTreeLargeModel>(17);
                                                __builder.AddComponentParameter(18, "thisContent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Marvin.Models.Dtos.CourseNodeDto>(contentDict[child.CourseNodeId]));
                                                __builder.AddComponentParameter(19, "treeRoot", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BelraNo.Client.Shared.CourseNavTreeLargeModel>(treeRoot));
                                                __builder.AddComponentParameter(20, "nodeClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Action>(nodeClick));
                                                __builder.AddComponentParameter(21, "maxDepth", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(maxDepth));
                                                __builder.AddComponentParameter(22, "depth", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(depth + 1));
                                                __builder.AddComponentParameter(23, "contentDict", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<int, Marvin.Models.Dtos.CourseNodeDto>>(contentDict));
                                                __builder.AddComponentParameter(24, "selectedNode", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(selectedNode));
                                                __builder.AddComponentParameter(25, "currentNode", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(currentNode));
                                                __builder.AddComponentParameter(26, "courseId", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(courseId));
                                                __builder.AddComponentParameter(27, "userId", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(userId));
                                                __builder.AddComponentParameter(28, "visited", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<System.Int32>>(visited));
                                                // Each child instance is added to contentChildren
                                                // through the ModelRef setter.
                                                __builder.AddComponentReferenceCapture(29, (value) => { ModelRef = (BelraNo.Client.Shared.CourseNavTreeLargeModel)value; });
                                                __builder.CloseComponent();
                                            }
                                        }
                                    }
                                    // Resetting here means the next render does not skip a first
                                    // child that has the same id as the last child emitted in this
                                    // render.
                                    prevId = -1;
                                }
                                __builder.CloseElement();
                            }
                        }
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// Records the clicked instance in the static selected field, re-renders this instance, and
        /// then invokes nodeClick. nodeClick must be set, or the call throws.
        /// </summary>
        public void onNodeClick(CourseNavTreeLargeModel clickedItem)
        {
            selected = clickedItem;
            StateHasChanged();
            nodeClick();
        }

        /// <summary>
        /// This is a write-only property, so each assignment appends the instance to
        /// contentChildren rather than replacing anything.
        /// </summary>
        private CourseNavTreeLargeModel ModelRef { set { contentChildren.Add(value); } }
        protected List<CourseNavTreeLargeModel> contentChildren = new List<CourseNavTreeLargeModel>();
    }
}
