/*
 * Contract for two chatbot calls: an answer string for a query scoped to a course id and a content
 * variant, and storing a user's question.
 */
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using Microsoft.AspNetCore.Components.Authorization;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces;

public interface IChatBotViewModel
{
    Task<string> GetAnswerFromSemanticKernel(int courseId, int contentVariant, string query);
    Task AddUserChatBotQuestion(ChatBotQuestionInputModel chatBotQuestionInput);
}
