/*
 * Describes a log viewer view model. It holds the number of logs to fetch, a severity level with
 * its integer options, and an observable collection of Azure log entries that GetRecentAzureLogs
 * fills.
 */
using Marvin.Models.Dtos;
using Microsoft.Extensions.Logging;
using Serilog.Events;
using BelraNo.Client.ViewModels.Implementations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace BelraNo.Client.ViewModels.Interfaces
{
    public interface ISerilogViewModel
    {
        public int AmountOfLogs { get; set; }
        /// <summary>
        /// Nullable, so the collection may be absent until entries have been fetched.
        /// </summary>
        public ObservableCollection<AzureLogInformationDto>? LogEntries { get; set; }
        public int SeverityLevel { get; set; }
        public List<int> SeverityLevelOptions { get; set; }
        /// <summary>
        /// Takes the amount and the minimum severity as arguments instead of reading AmountOfLogs
        /// and SeverityLevel.
        /// </summary>
        Task GetRecentAzureLogs(int logAmount, int minimumSeverityLevel);
        Task InitializeViewModel();
    }
}
