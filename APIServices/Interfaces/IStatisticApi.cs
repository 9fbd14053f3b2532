/*
 * Fetches progress statistics pages, either for all data or for one organization.
 */
using Marvin.Models.Dtos;

namespace APIServices.Interfaces;

public interface IStatisticApi
{
    Task<List<ProgressPageDto>> GetAllStatistic();
    Task<List<ProgressPageDto>> GetStatisticForOrganization(int organizationId);
}
