/*
 * Exposes live share links and their history over HTTP under api/liveshare, and every action
 * requires the SummaryManagement authorization policy. Each action awaits one call on the injected
 * service and returns its result, so any validation or storage rules sit in that service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Models;
using BandwidthTests;

namespace SharedWebAPI.Controllers
{
    [Route("api/liveshare")]
    [Authorize("SummaryManagement")]
    [ApiController]
    public class LiveShare : ControllerBase
    {
        private readonly ILiveShareService _liveShareService;

        public LiveShare(ILiveShareService liveShareService)
        {
            _liveShareService = liveShareService;
        }


        [HttpGet]
        public async Task<IEnumerable<LiveShareLink>> GetAllLinks()
        {
            return await _liveShareService.GetLiveShareLinks();
        }


        [HttpGet]
        [Route("GetLinksForSummary")]
        public async Task<IEnumerable<LiveShareLink>> GetLinksForSummary(string summaryID)
        {
            return await _liveShareService.GetLiveShareLinksForUser(summaryID);
        }

        [HttpGet("{shareId}")]
        public async Task<LiveShareLink> GetLink([FromRoute] string shareId)
        {
            return await _liveShareService.GetLiveShareLink(shareId);
        }

        [HttpPut("{shareId}")]
        public async Task<LiveShareLink> EditLink([FromRoute] string shareId, [FromBody] LiveShareLink editedLink)
        {
            return await _liveShareService.UpdateLiveShareLink(shareId, editedLink);
        }

        [HttpPost]
        public async Task<LiveShareLink> CreateLink([FromBody] LiveShareLink newLink)
        {
            return await _liveShareService.CreateLiveShareLink(newLink);
        }

        [HttpDelete]
        [Route("DeleteLink")]
        public async Task<LiveShareLink> DeleteLink(string shareId)
        {
            return await _liveShareService.DeleteLiveShareLink(shareId);
        }

        [HttpPut]
        [Route("AddLinkHistory")]
        public async Task<LiveShareHistory> AddLinkHistory(LiveShareHistory history)
        {
            return await _liveShareService.AddLiveShareHistory(history);
        }

        [HttpGet]
        [Route("GetHistoryForLink")]
        public async Task<IEnumerable<LiveShareHistory>> GetHistoryForLink(string shareId)
        {
            return await _liveShareService.GetLiveShareHistory(shareId);
        }
    }
}
