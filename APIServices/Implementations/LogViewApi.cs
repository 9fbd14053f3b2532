/*
 * Fetches recent log entries. For example, logAmount 50 with minimumSeverityLevel 2 requests
 * logs?amount=50&minimumSeverityLevel=2.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;

namespace APIServices.Implementations;

public class LogViewApi(HttpClient http) : ILogViewApi
{
    public Task<IEnumerable<AzureLogInformationDto>> GetRecentAzureLogs(int logAmount, int minimumSeverityLevel) =>
        http.GetAsync($"logs?amount={logAmount}&minimumSeverityLevel={minimumSeverityLevel}").Json<IEnumerable<AzureLogInformationDto>>();
}
