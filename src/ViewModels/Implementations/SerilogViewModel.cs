using CommunityToolkit.Mvvm.ComponentModel;
using APIServices.Interfaces;
using Marvin.Models.Dtos;
using BelraNo.Client.ViewModels.Interfaces;
using System.Collections.ObjectModel;

namespace BelraNo.Client.ViewModels.Implementations
{
    /// <summary>
    /// Holds the most recent server log entries for the admin screen, filtered by a minimum
    /// severity.
    /// </summary>
    public class SerilogViewModel : ObservableObject, ISerilogViewModel
    {
        private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<SerilogViewModel>();
        public int SeverityLevel { get; set; } = 1; // Default to 'Information' (1)
        public int AmountOfLogs { get; set; } = 20; // Default to 20 and update when updating logs
        private readonly ILogViewApi _logViewApi;
        private ObservableCollection<AzureLogInformationDto> _logEntries;

        public SerilogViewModel(ILogViewApi logViewApi)
        {
            _logViewApi = logViewApi;

            // Populate severityLevelOptions with relevant severity levels
            SeverityLevelOptions = new List<int> { 1, 2, 3 }; // Example levels (Information, Warning, Error)
        }

        public List<int> SeverityLevelOptions { get; set; }

        // Holds the entries for data fetched
        public ObservableCollection<AzureLogInformationDto> LogEntries
        {
            get => _logEntries;
            // SetProperty raises change notification only when a new collection is assigned, so
            // the view refreshes once per fetch.
            set => SetProperty(ref _logEntries, value);
        }

        /// <summary>
        /// Fetches the most recent Azure log entries from the LogViewApi.
        /// </summary>
        /// <param name="logAmount">The number of log entries to fetch.</param>
        /// <param name="minimumSeverityLevel">The severity level to filter the logs.</param>
        public async Task GetRecentAzureLogs(int logAmount, int minimumSeverityLevel)
        {
            try
            {
                var fetchedLogEntries = await _logViewApi.GetRecentAzureLogs(logAmount, minimumSeverityLevel);

                // Converts the list to an ObservableCollection to handle updates dynamically
                LogEntries = new ObservableCollection<AzureLogInformationDto>(fetchedLogEntries);

                // Saves the amount used in the update so the selection is remembered
                AmountOfLogs = logAmount;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error retrieving the {logAmount.ToString()} most recent serilog entries: {ex?.ToString()}");
            }
        }

        public async Task InitializeViewModel()
        {
            await GetRecentAzureLogs(AmountOfLogs, SeverityLevel);
        }
    }
}
