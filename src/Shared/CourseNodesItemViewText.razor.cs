/*
 * Renders a piece of HTML content as raw markup after rewriting its iframe and image tags for
 * layout. OnParametersSet first wraps each iframe element in a centred 16:9 ratio box. It then
 * wraps each img element in a centred figure with Bootstrap image classes and a caption taken from
 * the alt attribute. Both passes consume the content string from the front, append the processed
 * parts to a new string, and finally replace content with the result. BuildRenderTree outputs that
 * result without escaping it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Serilog;
using System;

namespace BelraNo.Client.Shared
{
    public class CourseNodesItemViewText : ComponentBase
    {
        [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
        [Parameter]
        public string content { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // MarkupString makes the renderer insert content as HTML rather than as text.
            builder.AddContent(0, new MarkupString(content));
        }

        protected override void OnParametersSet()
        {
            //
            // Break down iframe elements
            //
            if (this.content.Contains("<iframe"))
            {
                string parsedContent = "";
                int iframeStart = 0;
                int iframeEnd = 0;
                int contentLen = 0;
                int closeIframeLen = 0;

                // Each pass cuts the content after the first closing iframe tag, pairing it with
                // the first opening tag. The loop ends once no opening tag remains in the
                // remainder.
                while (this.content.Contains("<iframe"))
                {
                    iframeStart = this.content.IndexOf("<iframe");
                    iframeEnd = this.content.IndexOf("</iframe>");
                    contentLen = this.content.Length;
                    closeIframeLen = "</iframe>".Length;

                    // Add everything before the next iframe
                    parsedContent += this.content.Substring(0, iframeStart);

                    // Add the new tags for the iframe
                    parsedContent += "<div class='d-flex justify-content-center'>";
                    parsedContent += "<div class='ratio ratio-16x9 w-75'>";
                    // Copies the whole iframe element, from the opening tag through the closing
                    // tag. For example, with '<iframe' at 10 and '</iframe>' at 40, it takes 40 +
                    // 9 − 10 = 39 characters starting at 10.
                    parsedContent += this.content.Substring(iframeStart, iframeEnd + closeIframeLen - iframeStart);
                    parsedContent += "</div>";
                    parsedContent += "</div>";
                    // Keeps only the text after the closing tag for the next iteration.
                    this.content = this.content.Substring(iframeEnd + closeIframeLen, contentLen - (iframeEnd + closeIframeLen));
                }
                // Appends whatever remains after the last iframe.
                parsedContent += this.content.Substring(0, this.content.Length);

                this.content = parsedContent;
            }

            //
            // Break down image elements
            //
            if (this.content.Contains("<img"))
            {
                string parsedContent = "";
                int imgStart = 0;
                int imgEnd = 0;
                int contentLen = 0;
                int openImgLen = 0;
                string figcaption = "";

                while (this.content.Contains("<img"))
                {
                    // Add everything up to the img element that has not already been added
                    // Otherwise we handle the case where there is more than one image in a paragraph
                    imgStart = this.content.IndexOf("<img");
                    // The first '>' at or after the tag start is taken as the end of the img tag.
                    imgEnd = getCloseTag(this.content, imgStart, ">");
                    contentLen = this.content.Length;
                    openImgLen = "<img".Length;
                    parsedContent += this.content.Substring(0, imgStart);

                    // Add the new tags for the img
                    parsedContent += "<div class='d-flex justify-content-center'>";
                    parsedContent += "<figure class='figure w-75 text-center my-3'>";
                    // Copies '<img' and inserts a class attribute directly after it, before the
                    // tag's own attributes.
                    parsedContent += this.content.Substring(imgStart, openImgLen);
                    parsedContent += " class='figure-img img-fluid rounded'";

                    // Try to get the alt text
                    figcaption = getAlt(this.content, imgStart + openImgLen, imgEnd);
                    // Copies the rest of the tag, from the attributes through the '>'. For
                    // example, with '<img' at 5 and '>' at 30, it takes 30 + 1 − 9 = 22 characters
                    // starting at index 9.
                    parsedContent += this.content.Substring(imgStart + openImgLen, imgEnd + 1 - (imgStart + openImgLen));
                    parsedContent += "<figcaption class='figure-caption'>" + figcaption + "</figcaption>";
                    parsedContent += "</figure>";
                    parsedContent += "</div>";
                    // Continues with the text after the '>', so the next image is found in the
                    // remainder.
                    this.content = this.content.Substring(imgEnd + 1, contentLen - (imgEnd + 1));
                }
                parsedContent += this.content;

                this.content = parsedContent;
            }

            // Returns the index of the first character equal to closeString at or after
            // startOfImgIndex, or -1 if there is none. Because it compares single characters, only
            // a one-character closeString can ever match.
            int getCloseTag(string content, int startOfImgIndex, string closeString)
            {
                for (int q = startOfImgIndex; q < content.Length; q++)
                {
                    if (content[q].ToString() == closeString)
                    {
                        return q;
                    }
                }
                return -1;
            }

            string getAlt(string content, int startIndex, int endIndex)
            {
                // Get index of alt element, but return an empty string if not there
                // Alt must come before the end of the img element
                // Index to the beginning of the alt string
                int altIndex = content.IndexOf("alt=", startIndex);
                // An alt found at or after the tag's '>' belongs to later content, so it is
                // ignored.
                if (altIndex == -1 || altIndex >= endIndex)
                {
                    return "";
                }
                // Skips 'alt=' and the one character after it (the opening quote), so the caption
                // starts at the first character of the value.
                altIndex = altIndex + "alt=".Length + 1;

                // Index to the end of the alt string; -1 means the alt element is
                // ill-formed
                int altEnd = getCloseTag(content, altIndex, '"'.ToString());

                // Return an empty string if ill-formed
                if (altEnd == -1)
                {
                    return "";
                }

                // Example: for alt="Cat" with 'alt=' at 20, the value starts at 25 and the closing
                // double quote is at 28, so this returns the 3 characters 'Cat'.
                return content.Substring(altIndex, altEnd - altIndex);
            }
        }
    }
}
