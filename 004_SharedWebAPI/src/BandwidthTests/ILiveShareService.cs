/*
 * Defines a seven-value SortOrder enum and an async contract for live-share links. Links can be
 * listed in full or per user, or handled one at a time by share id, and each link has a history
 * that can be appended to and read back.
 */
namespace BandwidthTests
{
    using Microsoft.AspNetCore.Mvc;
    using SharedWebAPI.Models;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Values run 0 to 6, and inserting a member renumbers every member after it.
    /// </summary>
    public enum SortOrder
    {
        OptionZero = 0,
        OptionOne,
        OptionTwo,
        OptionThree,
        OptionFour,
        OptionFive,
        OptionSix,
    }

    public interface ILiveShareService
    {
        Task<IEnumerable<LiveShareLink>> GetLiveShareLinks();
        Task<IEnumerable<LiveShareLink>> GetLiveShareLinksForUser(string userId);
        Task<LiveShareLink> GetLiveShareLink([FromRouteAttribute] string shareId);
        Task<LiveShareLink> UpdateLiveShareLink([FromRouteAttribute] string shareId, [FromBodyAttribute] LiveShareLink editedLink);
        Task<LiveShareLink> CreateLiveShareLink([FromBodyAttribute] LiveShareLink newLink);
        Task<LiveShareLink> DeleteLiveShareLink(string shareId);
        Task<LiveShareHistory> AddLiveShareHistory(LiveShareHistory history);
        Task<IEnumerable<LiveShareHistory>> GetLiveShareHistory(string shareId);
    }
}
