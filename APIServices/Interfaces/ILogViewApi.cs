/*
 * Declares reading a limited number of recent log entries, filtered by minimum severity.
 */
using Marvin.Models.Dtos;

namespace APIServices.Interfaces;

public interface ILogViewApi
{
    /// <summary>minimumSeverityLevel: 1 Information, 2 Warning, 3 Error.</summary>
    Task<IEnumerable<AzureLogInformationDto>> GetRecentAzureLogs(int logAmount, int minimumSeverityLevel);
}
