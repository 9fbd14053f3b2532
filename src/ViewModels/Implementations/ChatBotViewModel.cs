/*
 * Passes chat bot calls through to two APIs: answers for a question come from the semantic kernel
 * API for a given course and content variant, and user questions are recorded through the course
 * node API.
 */
using APIServices.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Marvin.Models.InputModels;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations;
public class ChatBotViewModel : ObservableObject, IChatBotViewModel
{
    private readonly ISemanticKernelApi _semanticKernelApi;
    private readonly ICourseNodeApi _courseNodeApi;
    

    public ChatBotViewModel(ISemanticKernelApi semanticKernelApi, ICourseNodeApi courseNodeApi)
    {
        _semanticKernelApi = semanticKernelApi;
        _courseNodeApi = courseNodeApi;
    }
    
    /// <summary>
    /// Returns the API's answer string as received, with no checks on the query.
    /// </summary>
    public async Task<string> GetAnswerFromSemanticKernel(int courseId, int contentVariant, string query)
    {
        return await _semanticKernelApi.GetAnswer(courseId, contentVariant, query);
    }

    public async Task AddUserChatBotQuestion(ChatBotQuestionInputModel chatBotQuestionInput)
    {
        await _courseNodeApi.AddUserChatBotQuestion(chatBotQuestionInput);
    }
}
