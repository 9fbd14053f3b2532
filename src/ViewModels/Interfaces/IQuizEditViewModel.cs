/*
 * Describes a quiz editor view model over one ContentDto. Its options are added, removed, retexted
 * and marked correct through void methods. multipleChoice is switched with ToggleMultipleChoice,
 * and isValidForm is set through OnSubmit. GenerateWithAi works from NodeGeneratePrompt.
 */
using Marvin.Models.Dtos;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces
{
    internal interface IQuizEditViewModel
    {
        string NodeGeneratePrompt { get; set; }
        bool multipleChoice { get; set; }
        /// <summary>
        /// Written by OnSubmit and readable by the page to decide whether to save.
        /// </summary>
        bool isValidForm { get; set; }
        ContentDto content { get; set; }
        TelerikNotification NotificationToast { get; set; }

        Task GenerateWithAi();

        void RemoveOption(QuizOptionDto option);
        void AddOption();
        /// <summary>
        /// Takes the option and the new text separately, so option edits go through the view model
        /// rather than binding straight to the DTO.
        /// </summary>
        void SetOptionText(QuizOptionDto option, string value);
        void ToggleMultipleChoice();
        void SetAsCorrect(QuizOptionDto option);

        /// <summary>
        /// Validates the options and sets isValidForm; the page saves only when it holds.
        /// </summary>
        void OnSubmit();

        /// <summary>
        /// Synchronous, unlike most setup methods here. SetParameters has the same two parameters,
        /// the content and a Save callback.
        /// </summary>
        void InitializeViewModel(ContentDto Content, EventCallback Save);

        void SetParameters(ContentDto Content, EventCallback Save);
    }
}
