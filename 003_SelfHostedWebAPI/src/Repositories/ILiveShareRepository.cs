using System.Collections.Generic;
using System.Threading.Tasks;
using SharedWebAPI.Models;

namespace Repositories
{
    /// <summary>
    /// The stored LiveShare links and their history; an unknown share id raises NotFoundException.
    /// </summary>
    public interface ILiveShareRepository
    {
        Task<IEnumerable<LiveShareLink>> GetLinksBySummary(string summaryid);
        Task<IEnumerable<LiveShareLink>> GetAllLinks();
        Task<LiveShareLink> FindLinkByShareId(string id);
        Task<LiveShareLink> UpdateLink(string id, LiveShareLink newvalues);
        Task<LiveShareLink> CreateLink(LiveShareLink link);
        Task<LiveShareLink> DeleteLink(string id);
        Task<LiveShareHistory> AddHistory(LiveShareHistory history);
        Task<IEnumerable<LiveShareHistory>> GetHistoryForLink(string id);
    }
}
