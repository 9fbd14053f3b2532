/*
 * Contract for asynchronously turning a text into a CourseFormat, with a loading flag.
 */
using APIServices.Implementations;

namespace BelraNo.Client.ViewModels.Interfaces;

public interface ITestViewModel
{
    public bool IsLoading { get; set; }
    public Task<CourseFormat> GenerateCourse(string text);
}
