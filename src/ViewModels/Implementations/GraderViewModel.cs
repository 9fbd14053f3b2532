using APIServices.Interfaces;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using BelraNo.Client.ViewModels.Interfaces;

namespace BelraNo.Client.ViewModels.Implementations
{
    /// <summary>
    /// Holds the answers that still have no feedback and an Index into them.
    /// </summary>
    public class GraderViewModel : IGraderViewModel
    {
        private readonly IGroupCourseResultsApi _groupCourseResultsApi;
        private readonly NavigationManager _navigationManager;

        public GraderViewModel(IGroupCourseResultsApi groupCourseResultsApi, NavigationManager navigationManager)
        {
            _groupCourseResultsApi = groupCourseResultsApi;
            _navigationManager = navigationManager;
        }

        public List<GraderDto> GraderDtos { get; set; }
        public int Index { get; set; }
        public bool IsLoading { get; set; }

        /// <summary>
        /// isChange is true when the page is reached after a grade was saved, so the list is
        /// fetched again; otherwise a list already loaded in this tab is kept.
        /// </summary>
        public async Task InitializedViewModel(bool isChange)
        {
            if (GraderDtos != null && !isChange)
                return;

            IsLoading = true;
            try
            {
                GraderDtos = (await _groupCourseResultsApi.GetGraderDtos()).Where(g => g.Feedback == null).ToList();
            }
            catch (AccessTokenNotAvailableException ex)
            {
                GraderDtos = new List<GraderDto>();
                ex.Redirect();
            }
            Index = 0;
            IsLoading = false;
        }

        public Task Previous()
        {
            if (Index > 0)
                Index--;
            return Task.CompletedTask;
        }

        public Task Next()
        {
            if (NextAvailable())
                Index++;
            return Task.CompletedTask;
        }

        public bool NextAvailable()
        {
            return GraderDtos != null && Index < GraderDtos.Count - 1;
        }

        /// <summary>
        /// Opens the first pending answer in step-by-step mode ("false"), in which saving moves on
        /// to the next answer without feedback. With nothing pending (id 0) it does nothing.
        /// </summary>
        public void Navigate(int FirstQuestionAnswersId, int FirstCourseId, int? FirstGroupId)
        {
            if (FirstQuestionAnswersId == 0)
                return;
            if (FirstGroupId == null)
                _navigationManager.NavigateTo($"/graderreview/{FirstQuestionAnswersId}/{FirstCourseId}/false");
            else
                _navigationManager.NavigateTo($"/graderreview/{FirstQuestionAnswersId}/{FirstCourseId}/{FirstGroupId}/false");
        }
    }
}
