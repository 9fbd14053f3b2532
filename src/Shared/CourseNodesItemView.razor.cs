/*
 * Renders one course node's selected content item and lets the user step through the node's other
 * items. OnParametersSet looks the node up in IdContentDict whenever the node, course or user id
 * changes. It then picks a starting index among the published items, either the first one in list
 * order or a random one. BuildRenderTree passes the item at contentIndex to the quiz,
 * text-question or text child component. raiseIndex moves that index forward in a cycle and skips
 * obsolete items as long as at least one non-obsolete item exists.
 */
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Serilog;
using BelraNo.Client.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;

namespace BelraNo.Client.Shared
{
    public class CourseNodesItemView : ComponentBase
    {
        [Inject] private IJSRuntime jsRuntime { get; set; }
        [Inject] IStringLocalizer<CourseNodesItemView> Localizer { get; set; } = default!;

        [Parameter]
        public string userId { get; set; }

        [Parameter]
        public string courseId { get; set; }

        [Parameter]
        public string nodeId { get; set; }

        [Parameter]
        public Dictionary<int, CourseNodeDto> IdContentDict { get; set; }

        [Parameter]
        public Action<int> updateProgressBar { get; set; } = null!;

        /// <summary>
        /// Index into currentNode.ContentDtos of the item being shown. OnParametersSet resets it to
        /// 0 and chooses it again whenever the node, course or user changes; only raiseIndex
        /// changes it otherwise.
        /// </summary>
        public int contentIndex;

        /// <summary>
        /// Stays an empty DTO until OnParametersSet loads the real node from IdContentDict.
        /// </summary>
        public CourseNodeDto currentNode = new CourseNodeDto();

        /// <summary>
        /// Copies of the last parameter values seen. OnParametersSet compares against them so that
        /// the content choice is redone only when one of the values changes, not on every parent
        /// re-render.
        /// </summary>
        public string c_userId = "";
        public string c_courseId = "";
        public string c_nodeId = "";
        /// <summary>
        /// Used only for the random pick among published items in OnParametersSet.
        /// </summary>
        private Random rand = new Random();

        static readonly ILogger _logger = Serilog.Log.ForContext<CourseNodesItemView>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-circle my-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "content-content-text contentContentText");

            // A node with no items shows a warning instead of a content component, so contentIndex
            // is used as a list index only in the else branch.
            if (currentNode.ContentDtos == null || currentNode.ContentDtos.Count() == 0)
            {
                builder.AddMarkupContent(4, "<div class=\"alert alert-warning col-sm-12 col-md-4 mx-2\" role=\"alert\">No Content in this node</div>");
            }
            else
            {
                // contentIndex comes either from IndexOf on an element of this same list or from
                // raiseIndex, which wraps it back into range.
                ContentDto shownContent = currentNode.ContentDtos[contentIndex];

                if (shownContent.ContentType == ContentType.Quiz)
                {
                    builder.OpenComponent<CourseNodesItemViewQuiz>(5);
                    builder.AddComponentParameter(6, "ContentQuiz", shownContent.Quiz);
                    // The quiz gets its ids parsed from the cached copies, which OnParametersSet
                    // set to the same values as the parameters.
                    builder.AddComponentParameter(7, "userId", int.Parse(c_userId));
                    builder.AddComponentParameter(8, "courseId", int.Parse(c_courseId));
                    builder.AddComponentParameter(9, "contentId", shownContent.ContentId);
                    builder.CloseComponent();
                }
                else if (shownContent.ContentType == ContentType.TextQuestion)
                {
                    builder.OpenComponent<CourseNodesItemViewQuestion>(10);
                    builder.AddComponentParameter(11, "Question", shownContent.TextQuestion);
                    builder.AddComponentParameter(12, "userId", int.Parse(userId));
                    builder.AddComponentParameter(13, "courseId", int.Parse(courseId));
                    builder.AddComponentParameter(14, "contentId", shownContent.ContentId);
                    builder.CloseComponent();
                }
                else if (shownContent.SecondColumn == null || shownContent.SecondColumn == "")
                {
                    builder.OpenComponent<CourseNodesItemViewText>(15);
                    builder.AddComponentParameter(16, "content", shownContent.ContentString);
                    builder.CloseComponent();
                }
                else
                {
                    // Two columns side by side
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "row row-cols-1 row-cols-lg-2 g-4");
                    builder.OpenComponent<CourseNodesItemViewText>(19);
                    builder.AddComponentParameter(20, "content", shownContent.ContentString);
                    builder.CloseComponent();
                    builder.OpenComponent<CourseNodesItemViewText>(22);
                    builder.AddComponentParameter(23, "content", shownContent.SecondColumn);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();

            // The 'Additional Content' button appears only when the node holds two or more items;
            // with a single item raiseIndex would always land back on index 0.
            if (currentNode.ContentDtos.Count() > 1)
            {
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "btn btn-sm btn-dark");
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, raiseIndex));
                builder.AddContent(28, Localizer["Additional Content"].Value);
                builder.CloseElement();
            }
        }

        // This method runs whenever we click on the 'Additional Content' button
        // Page updation. 
        private void raiseIndex()
        {
            // Wraps around after the last item. For example, with 3 items the index goes from 2 to
            // 3 and is then reset to 0.
            contentIndex++;
            // 'if' block invoked on last additional content.
            if (contentIndex > currentNode.ContentDtos.Count() - 1)
            {
                contentIndex = 0;             
            }           
            // Skips an obsolete item by calling itself again. The Any check stops the skipping
            // when every item is obsolete. Example: with items [A obsolete, B, C obsolete] and
            // index 1, the index moves to 2 (C, obsolete), then wraps to 0 (A, obsolete), and then
            // moves to 1, so B is shown.
            if (currentNode.ContentDtos[contentIndex].Obsolete && currentNode.ContentDtos.Any(x => !x.Obsolete))
            {
                raiseIndex();
                return;
            }
        }

        protected override void OnParametersSet()
        {
            // This runs on every parameter set, but the node is reloaded and the starting item
            // chosen again only when nodeId, courseId or userId differs from the cached copies.
            if (c_nodeId != nodeId || c_courseId != courseId || c_userId != userId)
            {
                c_nodeId = nodeId;
                c_courseId = courseId;
                c_userId = userId;
                contentIndex = 0;
                // nodeId must parse as an integer and must be a key in IdContentDict.
                currentNode = IdContentDict[int.Parse(nodeId)];

                if (currentNode.ContentDtos.Count() != 0)
                {
                    //Random Content Selection based on the Published Status Values of Content.
                    var publishedContents = currentNode.ContentDtos.Where(x => x.PublishStatus == PublishStatusValues.Published);

                    // If no item is published, contentIndex stays at 0.
                    if (publishedContents.Count() > 0)
                    {
                        if (currentNode.GrowingVariantOrder)
                        {
                            // When GrowingVariantOrder is set, the first published item in list
                            // order is shown.
                            contentIndex = currentNode.ContentDtos.IndexOf(publishedContents.FirstOrDefault());

                        }
                        else
                        {
                            // Otherwise one published item is picked at random. For example, with
                            // published items at list positions 1 and 3, randomNumber 1 selects
                            // the second published item, and IndexOf maps it back to position 3.
                            int randomNumber = rand.Next(publishedContents.Count());                            
                            ContentDto randomContent = publishedContents.ElementAt(randomNumber);
                            contentIndex = currentNode.ContentDtos.IndexOf(randomContent);
                        }
                    }

                }
            }
        }
    }
}
