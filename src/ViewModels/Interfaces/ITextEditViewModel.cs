/*
 * Describes a rich text content editor view model. It holds the node, the content, the course id,
 * the first text, a list of videos, a Telerik editor reference with its tool list, and an image
 * modal component reference. Videos are added and saved with a link, images are inserted or added,
 * editor value changes go through ValueChangedHandler, and GenerateWithAi works from
 * NodeGeneratePrompt.
 */
using APIServices.Models;
using Marvin.Models.Dtos;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Serilog;
using Telerik.Blazor.Components;
using BelraNo.Client.Shared;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface ITextEditViewModel
    {
        Task GenerateWithAi();
        string NodeGeneratePrompt { get; set; }
        CourseNodeDto Node { get; set; }
        ContentDto Content { get; set; }
        string CourseId { get; set; }
        List<VideoObject> theVideos { get; set; }
        string FirstText { get; set; }
        CourseNodesItemEditTextImage ImageModal { get; set; }
        TelerikEditor EditorRef { get;set; }
        List<IEditorTool> Tools { get; set; }
        /// <summary>
        /// Takes the video object and the link separately, so the link is supplied by the caller
        /// rather than read from the object.
        /// </summary>
        Task saveVideo(VideoObject videoObject, string link);
        void addVideo();
        void insertImage();
        Task addImage();
        /// <summary>
        /// Receives the editor's new value as a string and returns a Task, so the caller can await
        /// it.
        /// </summary>
        Task ValueChangedHandler(string value);
        /// <summary>
        /// The only setup method and it is synchronous. contentStringHasChanged is an EventCallback
        /// carrying the ContentDto, which lets the view model report content changes back to its
        /// host.
        /// </summary>
        void SetViewModelParameters(CourseNodeDto Node, string CourseId, ContentDto Content,
            EventCallback<ContentDto> contentStringHasChanged);
    }
}
