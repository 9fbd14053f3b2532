/*
 * Backs a rich text editor for a course node, keeping the editable HTML in FirstText and a list of
 * embedded video links in theVideos, and merging both into Content.ContentString.
 * SetViewModelParameters has to run first: it stores the node, course id, content and change
 * callback, splits the stored content string into text and iframe sources, and builds the editor
 * toolbar. Each edit goes through ValueChangedHandler. It moves images from other locations into
 * the course's blob storage and rewrites their links. It then wraps the text and one iframe per
 * non-empty video in a single div. GenerateWithAi fills the text from the course API and reports
 * the new content through the callback.
 */
using APIServices.Interfaces;
using APIServices.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using BelraNo.Client.Shared;
using BelraNo.Client.ViewModels.Interfaces;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Editor;


namespace BelraNo.Client.ViewModels.Implementations
{
    public class TextEditViewModel : ObservableObject, ITextEditViewModel
    {
        private readonly ICourseApi _courseAPI;
        private readonly IBlobStorageApi _blobStorageApi;

        /// <summary>
        /// Snapshot of the content string, taken in SetViewModelParameters before
        /// HandleContentString parses it.
        /// </summary>
        public string? initialEditContent;


        /// <summary>
        /// The empty default means ContentString is not null before SetViewModelParameters replaces
        /// Content with the caller's instance.
        /// </summary>
        public ContentDto Content { get; set; } = new ContentDto() { ContentString = "" };



        /// <summary>
        /// The text part of the content, without the outer div and without any iframe.
        /// </summary>
        public string FirstText { get; set; } = "";


        /// <summary>
        /// Template for each video embed. It is parsed with XElement.Parse and only its src
        /// attribute is replaced, so the markup has to stay well-formed XML.
        /// </summary>
        public string modelString = "<iframe class=\"the-video\" width=\"560\" height=\"315\" src=\"\" frameborder=\"0\" allowfullscreen=\"true\"></iframe>";
        /// <summary>
        /// ValueChangedHandler overwrites this with the assembled HTML, while HandleContentString
        /// appends to it.
        /// </summary>
        public string tempString = "";
        /// <summary>
        /// Entries with an empty link stay in the list but are left out of the HTML built by
        /// ValueChangedHandler.
        /// </summary>
        public List<VideoObject> theVideos { get; set; } = new List<VideoObject>();
        public TextEditViewModel(ICourseApi courseAPI, IBlobStorageApi blobStorageApi)
        {
            _blobStorageApi = blobStorageApi;
            _courseAPI = courseAPI;
        }

        public async Task GenerateWithAi()
        {
            // Uses the typed prompt, or the node title when the prompt is null, empty or
            // whitespace.
            string generatedText = await _courseAPI.GenerateNodeContent(string.IsNullOrWhiteSpace(NodeGeneratePrompt) ? Node.Title : NodeGeneratePrompt, ContentType.Text);
            // Strips asterisks and turns newlines into line breaks so plain generated text shows
            // as HTML, e.g. "**Intro**\nText" becomes "Intro<br />Text".
            FirstText = generatedText.Replace("*", "").Replace("\n", "<br />");
            // Runs the normal change path so images are handled and Content.ContentString is
            // rebuilt before the parent is notified.
            await ValueChangedHandler(FirstText);
            await ContentStringHasChanged.InvokeAsync(Content);
        }



        /// <summary>
        /// SetViewModelParameters resets this to empty, which makes GenerateWithAi fall back to
        /// Node.Title until the user types a prompt.
        /// </summary>
        public string NodeGeneratePrompt { get; set; }
        public CourseNodeDto Node { get; set; }
        public string CourseId { get; set; }
        public EventCallback<ContentDto> ContentStringHasChanged { get; set; }
        /// <summary>
        /// The page has to assign this before insertImage or addImage is called.
        /// </summary>
        public CourseNodesItemEditTextImage ImageModal { get; set; }

        public TelerikEditor EditorRef { get; set; }

        /// <summary>
        /// Replaced with a new list by SetTelerikEditor on every call to SetViewModelParameters.
        /// </summary>
        public List<IEditorTool> Tools { get; set; }


        /// <summary>
        /// saves video to array of VideoObject
        /// </summary>
        /// <param name="videoObject"></param>
        /// <param name="link"></param>
        /// <returns></returns>
        public async Task saveVideo(VideoObject videoObject, string link)
        {
            // needed to embed youtube links. 
            videoObject.video = link.Replace("watch?v=", "embed/");
            // Rebuilds Content.ContentString so the changed video link is part of it; the text
            // passes through unchanged unless it holds images from outside the course container.
            await ValueChangedHandler(FirstText);
        }




        /// <summary>
        /// add video to array of VideoObject
        /// </summary>
        public void addVideo()
        {
            // A new entry starts empty and is skipped when the HTML is built, until saveVideo
            // gives it a link.
            theVideos.Add(new VideoObject() { video = "" });
        }


        /// <summary>
        /// opens the image modal
        /// </summary>
        public void insertImage()
        {
            ImageModal.openModal();
        }




        /// <summary>
        /// add image in EditorRef.
        /// </summary>
        /// <returns></returns>
        public async Task addImage()
        {
            // Inserts an img at the editor cursor with the modal's URL and alt text, width "auto"
            // and the height plus "px", so a height of "300" becomes "300px".
            await EditorRef.ExecuteAsync(new ImageCommandArgs(ImageModal.imageUrl, ImageModal.imageAlt, "auto", ImageModal.imageHeight + "px"));

            // Closing the modal and clearing its selected flag means the next opening starts with
            // no image marked.
            ImageModal.closeModal();
            ImageModal.selected = false;

        }

        /// <summary>
        /// checks for new images. Potentially saves new images into blob storage.
        /// adds image paths to database on node update.
        /// </summary>
        /// <param name="value"></param>
        public async Task ValueChangedHandler(string value)
        {
            // Takes the src of each img tag written exactly as `<img src="...`; the lazy group
            // stops at the first quote, so `<img src="a.png" alt="x">` yields "a.png". Tags with
            // another attribute before src or with single quotes are not matched.
            List<string> matches = Regex.Matches(value, @"<img src=""(.*?)"".*?>")
                    .Select(match => match.Groups[1].Value)
                    .ToList();

            foreach (var imageLink in matches)
            {
                // Links already under this course's blob container are kept. Every other link is
                // uploaded and rewritten, so the next pass skips it.
                if (!imageLink.StartsWith("https://storage.example/courseblobs/c-" + CourseId + "/"))
                {
                    //send image to blob storage
                    using HttpClient _httpClient = new HttpClient();

                    byte[] imageBytes = new byte[0];
                    // The name is the text after the last "/", e.g. "pics/cat.jpg" gives
                    // "cat.jpg". For a PNG data URL it is the tail of the string after its last
                    // slash, with ".png" appended below.
                    string fileName = imageLink.Split("/")[imageLink.Split("/").Length - 1];

                    // Only PNG data URLs are decoded in place. Any other link, including data URLs
                    // of other types, is fetched over HTTP.
                    if (imageLink.StartsWith("data:image/png;base64,"))
                    {
                        // Removes the prefix and decodes the rest; text that is not valid base64
                        // throws FormatException.
                        imageBytes = Convert.FromBase64String(imageLink.Replace("data:image/png;base64,", ""));
                        fileName += ".png";
                    }
                    else
                    {
                        // A failed download throws and ends the handler before FirstText and
                        // ContentString are updated.
                        imageBytes = await _httpClient.GetByteArrayAsync(imageLink);
                    }

                    ImageInputModel image = new ImageInputModel() { Image = imageBytes, Name = fileName };

                    // CourseId has to parse as an integer, otherwise int.Parse throws
                    // FormatException.
                    await _blobStorageApi.UploadImages(int.Parse(CourseId), image);

                    // Built from the same prefix that the check above uses, so a rewritten link
                    // counts as stored on later edits.
                    string storedImageLink = "https://storage.example/courseblobs/c-" + CourseId + "/" + fileName;

                    // String.Replace rewrites every occurrence of this link in the text, not just
                    // the matched tag.
                    value = value.Replace(imageLink, storedImageLink);
                }

            }

            FirstText = value;

            var doc = new StringBuilder();
            // Wraps the whole content in one div; RemoveDivs strips it again when the content is
            // loaded.
            doc.Append("<div>" + FirstText);

            List<string> videos = theVideos.Select(v => v.video).Where(v => v != "").ToList(); ;



            foreach (var vid in videos)
            {
                // A fresh element is parsed for each video so each one gets its own src; appending
                // an XElement writes its XML text.
                XElement ele = XElement.Parse(modelString);
                ele.Attribute("src")?.SetValue(vid);
                doc.Append(ele);
            }
            doc.Append("</div>");

            tempString = doc.ToString();
            // This is what callers read after the handler returns; GenerateWithAi passes this
            // Content to the callback.
            Content.ContentString = doc.ToString();
            await Task.Delay(0);
        }

        /// <summary>
        /// splits the content.contentstring into text and additional media ie video
        /// </summary>
        private void HandleContentString()
        {
            if (Content.ContentString.Contains("<iframe"))
            {
                // Splitting on "<iframe" leaves the text in pieces[0] and one iframe remainder in
                // each later piece, e.g. "Hi<iframe src=\"v\"></iframe>" gives "Hi" and "
                // src=\"v\"></iframe>".
                var pieces = RemoveDivs(Content.ContentString).Split(new string[] { "<iframe" }, StringSplitOptions.None);
                FirstText = pieces[0];

                for (int i = 0; i < pieces.Length; i++)
                {
                    // Only pieces with a closing tag are parsed. Once re-prefixed, the piece has
                    // to be a single well-formed XML element, as the iframes written from
                    // modelString are.
                    if (pieces[i].Contains("</iframe"))
                    {
                        string iFrameString = "<iframe" + pieces[i];
                        if (XElement.Parse(iFrameString).Attribute("src") != null)
                        {
                            var src = XElement.Parse(iFrameString).Attribute("src")?.Value;
                            // Adds to the list that SetViewModelParameters has just reset.
                            theVideos.Add(new VideoObject() { video = src });
                        }
                    }
                }
            }
            else if (Content.ContentString.Contains("<div>"))
            {
                // Content without iframes but wrapped in divs keeps only its text.
                FirstText = RemoveDivs(Content.ContentString);
            }
            else
            {
                FirstText = Content.ContentString;
            }

            // Rebuilds the same div-wrapped HTML as ValueChangedHandler from the parsed text and
            // videos, here without skipping empty links.
            var doc = new StringBuilder();
            doc.Append("<div>" + FirstText);
            foreach (var vid in theVideos.Select(x => x.video))
            {
                XElement ele = XElement.Parse(modelString);
                ele.Attribute("src")?.SetValue(vid);
                doc.Append(ele);
            }
            doc.Append("</div>");
            tempString += doc.ToString();
        }


        /// <summary>
        /// removes div tags sothat they can be reformatted them when needed
        /// </summary>
        /// <param name="contentString"></param>
        /// <returns></returns>
        private string RemoveDivs(string contentString)
        {
            string output;

            // With a content-root div, everything before and including its opening tag is dropped.
            if (contentString.Contains("content-root"))
            {
                output = contentString.Split("<div id=\"content-root\">", 2, StringSplitOptions.None)[1];
            }
            else
            {
                // Otherwise removes the first "<div>". Without one, index 1 is out of range and
                // the call throws IndexOutOfRangeException.
                var openDivParts = contentString.Split("<div>", 2, StringSplitOptions.None);
                output = openDivParts[0] + openDivParts[1];
            }

            // Removes the first "</div>", which likewise has to be present. For example,
            // "<div>a<div>b</div></div>" becomes "a<div>b</div>" here.
            var closeDivParts = output.Split("</div>", 2, StringSplitOptions.None);
            output = closeDivParts[0] + closeDivParts[1];

            if (output.Contains("<div>"))
            {
                // Recurses while an opening div is left, so the example continues to "ab".
                return RemoveDivs(output);
            }
            return output;
        }

        /// <summary>
        /// Sets up editor buttons, dropdowns and options available for the editor 
        /// </summary>
        private void SetTelerikEditor()
        {
            // Starts from the library's default font list and adds one more family.
            List<EditorDropDownListItem> fontFamilyList = new();

            //Add in the extra
            foreach (var item in EditorDropDownListToolItems.FontFamilyItems) { fontFamilyList.Add(item); }
            fontFamilyList.Add(new EditorDropDownListItem() { Text = "Poppins", Value = "Poppins, sans-serif" });


            Tools = new() {
                new EditorButtonGroup(new Undo(), new Redo()),
                new EditorButtonGroup(new Bold(), new Italic(), new Underline(), new Strikethrough()),
                new EditorButtonGroup(new SubScript(), new SuperScript()),
                new Format(),
                new FontFamily { CommandName = "fontFamily", Data = fontFamilyList},
                new FontSize(),
                new ForeColor(),
                new BackgroundColor(),
                new EditorButtonGroup(new AlignLeft(), new AlignCenter(), new AlignRight(), new AlignJustify()),
                new EditorButtonGroup(new UnorderedList(), new OrderedList(), new Indent(), new Outdent()),
                new EditorButtonGroup(new CreateLink(), new Unlink()),
                new InsertImage(),
                new InsertTable(),
                new EditorButtonGroup(new AddColumnBefore(), new AddColumnAfter(), new AddRowBefore(), new AddRowAfter()),
                new EditorButtonGroup(new DeleteColumn(), new DeleteRow(), new DeleteTable()),
                new EditorButtonGroup(new MergeCells(), new SplitCell()),
                new ViewHtml()

            };
            // Added after the built-in tools, so it comes last in the toolbar.
            Tools.Add(new CustomTool("CustomImage"));

        }

        /// <summary>
        /// sets the parameters for the current node object
        /// </summary>
        /// <param name="node"></param>
        /// <param name="courseId"></param>
        /// <param name="content"></param>
        /// <param name="contentStringHasChanged"></param>
        public void SetViewModelParameters(CourseNodeDto node, string courseId, ContentDto content, EventCallback<ContentDto> contentStringHasChanged)
        {
            NodeGeneratePrompt = string.Empty;
            Node = node;
            CourseId = courseId;
            Content = content;
            ContentStringHasChanged = contentStringHasChanged;
            // Reset before HandleContentString, because it appends the parsed videos to this list.
            theVideos = new List<VideoObject>();
            // Taken after Content is replaced, so it holds the caller's original string.
            initialEditContent = Content.ContentString;
            HandleContentString();
            // Runs last, after all parameters are set.
            SetTelerikEditor();
        }
    }


}
