/*
 * Serves the LiveShare link and history operations by forwarding each call to the injected
 * repository, with no checks of its own. Results and failures come back to the caller unchanged,
 * such as the repository's NotFoundException for an unknown share id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BandwidthTests;
using Repositories;
using SharedWebAPI.Models;

namespace AccountServices
{
    /// <summary>
    /// The program's LiveShare links, kept by the LiveShare repository.
    /// </summary>
    public class LiveShareService : ILiveShareService
    {
        private readonly ILiveShareRepository _repository;

        /// <summary>
        /// The repository is the only state, and every method below reads or writes through it.
        /// </summary>
        public LiveShareService(ILiveShareRepository repository)
        {
            _repository = repository;
        }

        public Task<IEnumerable<LiveShareLink>> GetLiveShareLinks()
        {
            return _repository.GetAllLinks();
        }

        /// <summary>
        /// The links of one summary (the controller passes the summary id).
        /// </summary>
        public Task<IEnumerable<LiveShareLink>> GetLiveShareLinksForUser(string userId)
        {
            return _repository.GetLinksBySummary(userId);
        }

        public Task<LiveShareLink> GetLiveShareLink(string shareId)
        {
            return _repository.FindLinkByShareId(shareId);
        }

        /// <summary>
        /// The stored link is found by shareId, and editedLink supplies the new values; this method
        /// does not compare the two.
        /// </summary>
        public Task<LiveShareLink> UpdateLiveShareLink(string shareId, LiveShareLink editedLink)
        {
            return _repository.UpdateLink(shareId, editedLink);
        }

        public Task<LiveShareLink> CreateLiveShareLink(LiveShareLink newLink)
        {
            return _repository.CreateLink(newLink);
        }

        public Task<LiveShareLink> DeleteLiveShareLink(string shareId)
        {
            return _repository.DeleteLink(shareId);
        }

        public Task<LiveShareHistory> AddLiveShareHistory(LiveShareHistory history)
        {
            return _repository.AddHistory(history);
        }

        public async Task<IEnumerable<LiveShareHistory>> GetLiveShareHistory(string shareId)
        {
            // Awaits the repository and copies its sequence into a list, so enumeration happens
            // here, once; the other methods hand back the repository's task as it is.
            return (await _repository.GetHistoryForLink(shareId)).ToList();
        }
    }
}
