/*
 * Asks the course API to generate a course from text, with IsLoading true for exactly as long as
 * that call runs.
 */
using APIServices.Implementations;
using APIServices.Interfaces;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations
{
    public class TestViewModel : ITestViewModel   
    {
        private ICourseApi _courseAPI;

        public TestViewModel(ICourseApi courseAPI)
        { 
            _courseAPI = courseAPI;
        }

        public bool IsLoading { get; set; } = false;

        public async Task<CourseFormat> GenerateCourse(string text) 
        {
            IsLoading = true;
            try
            {
                return await _courseAPI.GenerateCourse(text);
            }
            finally
            {
                // The finally block clears the flag even when generation throws.
                IsLoading = false;
            }
        }
    }
}
