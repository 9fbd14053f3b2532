/*
 * Describes a grader view model. It holds a list of grader DTOs beside an integer Index, with
 * asynchronous Previous and Next steps, a synchronous NextAvailable check, and a Navigate action.
 */
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Implementations;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IGraderViewModel
    {
        List<GraderDto> GraderDtos { get; set; }

        int Index { get; set; }
        bool IsLoading { get; set; }
        /// <summary>
        /// FirstGroupId is nullable, so a target may carry no group while the answer and course ids
        /// are always given.
        /// </summary>
        void Navigate(int FirstQuestionAnswersId, int FirstCourseId, int? FirstGroupId);

        Task Previous();
        Task Next();
        bool NextAvailable();

        Task InitializedViewModel(bool isChange);

    }
}
