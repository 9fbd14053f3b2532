/*
 * Reads progress-page statistics either unscoped or for one organization, both as lists of
 * ProgressPageDto.
 */
using APIServices.Interfaces;
using Marvin.Models.Dtos;

namespace APIServices.Implementations;

public class StatisticApi(HttpClient http) : IStatisticApi
{
    public Task<List<ProgressPageDto>> GetAllStatistic() =>
        http.GetAsync("statistics").Json<List<ProgressPageDto>>();

    public Task<List<ProgressPageDto>> GetStatisticForOrganization(int organizationId) =>
        http.GetAsync($"organizations/{organizationId}/statistics").Json<List<ProgressPageDto>>();
}
