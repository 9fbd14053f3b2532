/*
 * Calls the course chatbot endpoints. PrepareData posts to a course's prepare path with no body,
 * and GetAnswer posts a question for one content variant and reads the reply.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;

namespace APIServices.Implementations;

public class SemanticKernelApi(HttpClient http) : ISemanticKernelApi
{
    /// <summary>
    /// The query goes out as a JSON string literal, and the answer is read back as a string.
    /// </summary>
    public Task<string> GetAnswer(int courseId, int contentVariant, string query) =>
        http.PostAsJsonAsync($"courses/{courseId}/chatbot/answer?contentVariant={contentVariant}", query).Json<string>();

    /// <summary>
    /// With no contentVariant, the query ends in contentVariant= with an empty value.
    /// </summary>
    public Task PrepareData(int courseId, int? contentVariant = null) =>
        http.PostAsync($"courses/{courseId}/chatbot/prepare?contentVariant={contentVariant}", null).Check();
}
