/*
 * Declares the course chatbot calls: answering a query and preparing data.
 */
namespace APIServices.Interfaces;

public interface ISemanticKernelApi
{
    Task<string> GetAnswer(int courseId, int contentVariant, string query);
    Task PrepareData(int courseId, int? contentVariant = null);
}
