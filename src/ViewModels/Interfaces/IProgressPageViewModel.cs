/*
 * Describes a progress view model that holds the user's role, a list of progress pages and a
 * loading flag, filled from the authentication state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface IProgressPageViewModel
    {
        bool IsLoading { get; set; }
        UserRole UserRole { get; set; }
        List<ProgressPageDto> ProgressPages { get; set; }
        Task InitializeViewModel(Task<AuthenticationState> authenticationState);
    }
}
