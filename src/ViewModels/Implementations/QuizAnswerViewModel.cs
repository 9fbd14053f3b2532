/*
 * Tracks one quiz for a user: its options, which of them the user selected and whether the answer
 * was correct. InitializedViewModel loads the user's earlier answers and the options, then marks
 * the options the user picked before. AnswerQuiz sends the current selection for validation and
 * replaces the options with the response. SetParameters reinitializes only when a different quiz
 * id arrives.
 */
using System.Linq;
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Serilog;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations;
public class QuizAnswerViewModel : ObservableObject, IQuizAnswerViewModel
{
    private readonly IQuizAnswerApi quizAnswerApi;
    private readonly IQuizApi _quizApi;
    private static readonly ILogger _logger = Serilog.Log.ForContext<Client.Shared.CourseNodesItemViewQuiz>();
    private List<QuizAnswerDto> AnsweredQuizzes { get; set; } = new();
    public QuizAnswerViewModel(IQuizApi quizApi , IQuizAnswerApi QuizAnswerApi)
    {
        quizAnswerApi = QuizAnswerApi;
        _quizApi = quizApi;
    }

    public bool HasUserAnsweredQuiz { get; set; }
    public bool UserAnsweredCorrectly { get; set; }
    public bool HasQuizMultipleChoice { get; set; }
    public int CurrentQuizId { get; set; }
    public int UserId { get; set; }
    public int CourseId { get; set; }
    public int ContentId { get; set; }
    public QuizDto ContentQuiz { get; set; }
    public List<QuizOptionDto> QuizOptions { get; set; } = new();

    public async Task AnswerQuiz()
    {
        var model = new QuizOptionInputModel
        {
            UserId = UserId,
            CourseId = CourseId,
            ContentId = ContentId,
            OptionsSelected = QuizOptions.Where(qo => qo.UserSelect).Select(q => q.OptionNum).ToList()
        };
        // The returned options replace the local ones, so correctness below is computed from the
        // response's IsCorrect and UserSelect values.
        QuizOptions = await _quizApi.ValidateResponse(model, CurrentQuizId);

        HasUserAnsweredQuiz = true;
        UserAnsweredCorrectly = GetAnsweredCorrectly();
    }

    /// <summary>
    /// True only when every option's selection matches its correctness. Example: A correct and
    /// selected, B wrong and unselected gives true; selecting B too gives false. An empty option
    /// list gives true.
    /// </summary>
    private bool GetAnsweredCorrectly()
    {
        var isCorrect = true;
        foreach (var item in QuizOptions)
        {
            isCorrect &= item.UserSelect == item.IsCorrect;
        }

        return isCorrect;
    }

    public async Task InitializedViewModel(QuizDto contentQuiz, int userId, int courseId, int contentId)
    {
        UserId = userId;
        CourseId = courseId;
        ContentId = contentId;

        ContentQuiz = contentQuiz;
        CurrentQuizId = contentQuiz.QuizId;
        AnsweredQuizzes = await quizAnswerApi.GetUserQuizz(userId, courseId, contentQuiz.QuizId);

        HasQuizMultipleChoice = contentQuiz.MultipleAnswersAllowed;

        // The second argument tells the options call whether the user has answered this quiz
        // before.
        QuizOptions = await _quizApi.GetQuizOptions(contentQuiz.QuizId, AnsweredQuizzes.Any());


        // Must run after the options are loaded; an option counts as selected if any earlier
        // answer record carries its option number.
        foreach (var item in QuizOptions)
        {
            item.UserSelect = AnsweredQuizzes.Any(aq => aq.OptionSelected == item.OptionNum);
        }

        UserAnsweredCorrectly = GetAnsweredCorrectly();
        HasUserAnsweredQuiz = AnsweredQuizzes.Any();
    }

    public async Task SetParameters(QuizDto ContentQuiz, int userId, int courseId, int contentId)
    {
        // CurrentQuizId starts at 0, so the first call initializes unless the quiz id is 0.
        if (CurrentQuizId != ContentQuiz.QuizId)
        {
            await InitializedViewModel(ContentQuiz, userId, courseId, contentId);
        }
    }
}
