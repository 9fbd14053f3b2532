/*
 * Holds the state for answering one free-text question and submits the answer. SetParameters
 * reinitializes only when the question id changes. InitializedViewModel stores the ids, makes sure
 * QuestionsAnswers has an entry for the content and merges previously saved answers into that
 * dictionary. Answer reads the text stored under ContentId and sends it with the user, course and
 * content ids, while Answered marks whether the current question already has a submitted answer.
 */
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Web;
using Serilog;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations;
public class QuestionAnswerViewModel : ObservableObject, IQuestionAnswerViewModel
{
    private readonly IQuestionAnswerApi questionAnswerAPI;
    /// <summary>
    /// Keyed by content id, with one entry per question seen by this instance: either a blank
    /// placeholder or a saved answer.
    /// </summary>
    public Dictionary<int, QuestionAnswerDto> QuestionsAnswers { get; set; } = new();
    private static readonly ILogger _logger = Serilog.Log.ForContext<Client.Shared.CourseNodesItemViewQuestion>();
    private List<QuestionAnswerDto> AnsweredQuestions { get; set; } = new();

    public QuestionAnswerViewModel(IQuestionAnswerApi QuestionAnswerAPi)
    {
        questionAnswerAPI = QuestionAnswerAPi;
    }
    private int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public int QuizId { get; set; }
    private int PreviousQuestionId { get; set; }
    public bool Answered { get; set; }
    public TextQuestionDto Question { get; set; }
    public bool HasTextAbove { get; set; }
    public bool HasExplanation { get; set; }

    /// <summary>
    /// Relies on an entry for ContentId, which InitializedViewModel guarantees; Answered is set
    /// before the request is sent.
    /// </summary>
    public async Task Answer(MouseEventArgs mouseArgs)
    {
        Answered = true;
        var answer = QuestionsAnswers[ContentId].Answer;
        var qAIModel = new QuestionAnswerInputModel
        {
            UserId = UserId,
            CourseId = CourseId,
            ContentId = ContentId,
            Answer = answer
        };
        await questionAnswerAPI.SubmitQuestionAnswer(qAIModel);
    }

    /// <summary>
    /// Merges saved answers only while the dictionary holds a single entry, which is true right
    /// after the first question's placeholder was added; for later questions the earlier merge has
    /// already stored their saved answers. Example: a first question for content 5, with saved
    /// answers for 5 and 7, adds a blank 5; the merge makes 5 and 7 hold the saved items, and
    /// Answered becomes true.
    /// </summary>
    private async Task GetAllAnsweredQuestions(int courseId)
    {
        await Task.Delay(0);
        if (QuestionsAnswers.Count == 1)
        {
            foreach (var item in AnsweredQuestions)
            {
                var key = item.ContentId;
                if (!QuestionsAnswers.ContainsKey(key))
                {
                    QuestionsAnswers.Add(key, item);
                }
                else
                {
                    QuestionsAnswers[key] = item;
                }
            }
        }

        // Answered is set only if the entry under ContentId is found in AnsweredQuestions by
        // List.Contains, so a blank placeholder leaves it false.
        if (QuestionsAnswers.TryGetValue(ContentId, out var entry))
        {
            if (AnsweredQuestions.Contains(entry))
            {
                Answered = true;
            }
        }
    }

    /// <summary>
    /// Adds a blank placeholder only when the content has no entry yet, so an existing answer is
    /// not overwritten.
    /// </summary>
    private void getQuestionInputModel(int contentId)
    {
        if (!QuestionsAnswers.ContainsKey(contentId))
        {
            SetupQuestion(contentId);
        }
    }

    private void SetupQuestion(int contentId)
    {
        var model = new QuestionAnswerDto
        {
            UserId = UserId,
            CourseId = CourseId,
            ContentId = contentId,
            Answer = ""
        };
        QuestionsAnswers.Add(contentId, model);
    }

    public async Task SetParameters(TextQuestionDto question, int userId, int courseId, int contentId,
        List<QuestionAnswerDto> AnsweredQuestions)
    {
        // PreviousQuestionId starts at 0, so the first call initializes unless the question id is
        // 0.
        if (PreviousQuestionId != question.Id)
        {
            await InitializedViewModel(question, userId, courseId, contentId, AnsweredQuestions);
        }
    }

    public async Task InitializedViewModel(TextQuestionDto question, int userId, int courseId, int contentId,
        List<QuestionAnswerDto> answeredQuestions)
    {
        Question = question;
        UserId = userId;
        CourseId = courseId;
        ContentId = contentId;
        AnsweredQuestions = answeredQuestions;
        PreviousQuestionId = question.Id;
        Answered = false;
        HasTextAbove = !string.IsNullOrEmpty(question.Text);
        HasExplanation = !string.IsNullOrEmpty(question.Explanation);
        // The placeholder must be added before the merge, because the merge checks for exactly one
        // entry.
        getQuestionInputModel(contentId);
        await GetAllAnsweredQuestions(courseId);
    }
}
