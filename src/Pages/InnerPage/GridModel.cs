/*
 * Holds display-ready values: time and completion rate as strings and comments as a string array,
 * while the engagement values stay nullable doubles.
 */
using Marvin.Models.Dtos;

namespace BelraNo.Client.Pages.InnerPage;

/// <summary>
/// One row of the Insights grid.
/// </summary>
public class GridModel
{
    public int Number { get; set; }
    public string StudentName { get; set; }
    public string TimeCompletion { get; set; }
    public string[] Comments { get; set; }
    public List<UserChatBotQuestion> ChatBot { get; set; }
    public double? EngagementAssessment { get; set; }
    public int Points { get; set; }
    public double? EngagementPoints { get; set; }
    public string CompletionRate { get; set; }
    public string ChosenEmotions { get; set; }
}
