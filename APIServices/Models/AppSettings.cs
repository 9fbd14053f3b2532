namespace APIServices.Models;

/// <summary>Bound from the root of the client configuration.</summary>
public class AppSettings
{
    /// <summary>URL of the quiz-game widget.</summary>
    public string QuizGameUri { get; set; }
}
