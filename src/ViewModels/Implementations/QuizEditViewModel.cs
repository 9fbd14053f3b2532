/*
 * Backs the editor for the quiz inside a ContentDto, covering options, the choice mode, AI
 * generation and validation before save. It adds, removes and marks options, switches between
 * single and multiple choice, and fills the quiz from an AI-generated JSON reply. Every edit acts
 * directly on content.Quiz, which InitializeViewModel stores and gives a non-null Options list.
 * Validation problems and generation failure are reported through NotificationToast, which must be
 * assigned before those paths run. SetParameters reinitializes only when a different content
 * object is passed.
 */
using System.Linq;
using APIServices.Interfaces;
using APIServices.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using BelraNo.Client.ViewModels.Interfaces;

using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Implementations;
public class QuizEditViewModel : ObservableObject, IQuizEditViewModel
{
    private readonly ICourseApi _courseAPI;


    public QuizEditViewModel(ICourseApi courseApi)
    {
        _courseAPI = courseApi;
    }

    /// <summary>
    /// Shape the generated JSON is deserialized into: a question and four answers, each with text
    /// and a correct flag.
    /// </summary>
    private class Quiz
    {
        public string Question { get; set; }
        public Answer Answer1 { get; set; }
        public Answer Answer2 { get; set; }
        public Answer Answer3 { get; set; }
        public Answer Answer4 { get; set; }
    }

    private class Answer
    {
        public string AnswerDescription { get; set; }
        public bool isCorrect { get; set; }
    }

    public string NodeGeneratePrompt { get; set; }
    public bool isValidForm { get; set; }
    public ContentDto content { get; set; }
    public EventCallback save { get; set; }
    public bool multipleChoice { get; set; }
    public TelerikNotification NotificationToast { get; set; }
    public void ShowNotificationToast(string text, string themeColor)
    {
        NotificationToast.Show(new NotificationModel()
        {
            Text = text,
            ThemeColor = themeColor
        });
    }

    /// <summary>
    /// Numbers the new option one past the current count, e.g. 4 when three options exist.
    /// </summary>
    public void AddOption()
    {
        content.Quiz.Options.Add(new QuizOptionDto
        {
            OptionNum = content.Quiz.Options.Count + 1,
            IsCorrect = false
        });
    }

    /// <summary>
    /// Retries until a response parses and all four answers are present. A null result or any
    /// exception starts a new request, up to three attempts; after that an error toast is shown.
    /// </summary>
    public async Task GenerateWithAi()
    {
        for (var tries = 0; tries < 3; tries++)
        {
            try
            {
                var result = await _courseAPI.GenerateNodeContent(NodeGeneratePrompt, ContentType.Quiz);
                if (result == null) continue;
                var quizData = JsonConvert.DeserializeObject<Quiz>(result);
                content.Quiz.Question = quizData.Question;
                // Options are replaced with a new list, so the four generated options are numbered
                // 1 to 4 whatever was there before.
                content.Quiz.Options = new List<QuizOptionDto>();
                content.Quiz.Options.Add(new QuizOptionDto
                {
                    OptionNum = content.Quiz.Options.Count + 1,
                    IsCorrect = quizData.Answer1.isCorrect,
                    OptionText = quizData.Answer1.AnswerDescription
                });
                content.Quiz.Options.Add(new QuizOptionDto
                {
                    OptionNum = content.Quiz.Options.Count + 1,
                    IsCorrect = quizData.Answer2.isCorrect,
                    OptionText = quizData.Answer2.AnswerDescription
                });
                content.Quiz.Options.Add(new QuizOptionDto
                {
                    OptionNum = content.Quiz.Options.Count + 1,
                    IsCorrect = quizData.Answer3.isCorrect,
                    OptionText = quizData.Answer3.AnswerDescription
                });
                content.Quiz.Options.Add(new QuizOptionDto
                {
                    OptionNum = content.Quiz.Options.Count + 1,
                    IsCorrect = quizData.Answer4.isCorrect,
                    OptionText = quizData.Answer4.AnswerDescription
                });
                return;
            }
            catch
            {
                continue;
            }
        }
        ShowNotificationToast("The quiz could not be generated", "error");
    }

    public void RemoveOption(QuizOptionDto option)
    {
        content.Quiz.Options.Remove(option);
    }

    /// <summary>
    /// Flips the view model's flag and the quiz's own flag separately. Leaving multiple choice
    /// clears every correct mark, so a single correct option can then be chosen with SetAsCorrect.
    /// </summary>
    public void ToggleMultipleChoice()
    {
        multipleChoice = !multipleChoice;
        content.Quiz.MultipleAnswersAllowed = !content.Quiz.MultipleAnswersAllowed;
        if (!multipleChoice)
        {
            foreach (var option in content.Quiz.Options)
            {
                option.IsCorrect = false;
            }
        }
    }

    /// <summary>
    /// In multiple choice this toggles the option; otherwise it clears all options and marks only
    /// this one, leaving exactly one correct.
    /// </summary>
    public void SetAsCorrect(QuizOptionDto option)
    {
        if (multipleChoice)
        {
            option.IsCorrect = !option.IsCorrect;
        }
        else
        {
            foreach (var item in content.Quiz.Options)
            {
                item.IsCorrect = false;
            }

            option.IsCorrect = true;
        }

    }

    public void SetOptionText(QuizOptionDto option, string value)
    {
        option.OptionText = value;
    }

    /// <summary>
    /// Valid only when at least one option is correct and every option has text. Otherwise a toast
    /// reports either no options or, failing that, no correct option, plus a separate toast for
    /// empty option text. For example, two options with no correct one and one blank text show two
    /// toasts.
    /// </summary>
    public void OnSubmit()
    {
        if (content.Quiz.Options.Any(x => x.IsCorrect))
        {
            if (content.Quiz.Options.All(x => !string.IsNullOrEmpty(x.OptionText)))
            {
                isValidForm = true;
                return;
            }
        }

        if (content.Quiz.Options.Count == 0)
        {
            ShowNotificationToast("Quiz should have at least 1 option", "error");
        }
        else if (!content.Quiz.Options.Any(x => x.IsCorrect))
        {
            ShowNotificationToast("Quiz should have at least 1 correct answer", "error");
        }

        if (content.Quiz.Options.Any(x => string.IsNullOrEmpty(x.OptionText)))
        {
            ShowNotificationToast("Specify option Text", "error");
        }

        isValidForm = false;
    }

    /// <summary>
    /// Replaces a null Options list with an empty one so the option methods can use it, and resets
    /// form validity.
    /// </summary>
    public void InitializeViewModel(ContentDto Content, EventCallback Save)
    {
        content = Content;
        save = Save;
        content.Quiz.Options ??= new List<QuizOptionDto>();
        isValidForm = false;
    }

    public void SetParameters(ContentDto Content, EventCallback Save)
    {
        // Reinitializes only when a different content is passed, so edits to the current content
        // survive parameter updates.
        if (Content != content)
        {
            InitializeViewModel(Content, Save);
        }
    }

}
