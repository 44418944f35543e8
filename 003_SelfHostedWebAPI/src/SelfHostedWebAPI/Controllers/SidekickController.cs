/*
 * Maps three GET actions under api/Sidekick onto an injected SidekickService: reading its state,
 * starting discovery and fetching export URLs for its targets. The controller keeps no state of
 * its own beyond that service reference.
 */
using Microsoft.AspNetCore.Mvc;
using SelfHostedWebAPI.Services;
using System;
using System.Threading.Tasks;

namespace SelfHostedWebAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SidekickController : ControllerBase
    {
        private readonly SidekickService _sidekickService;

        public SidekickController(SidekickService sidekickService)
        {
            _sidekickService = sidekickService;
        }

        [HttpGet("[action]")]
        public async Task<SidekickState> SidekickState()
        {
            return await _sidekickService.GetCurrentState();
        }

        [HttpGet("[action]")]
        public bool StartDiscovery()
        {
            _sidekickService.StartSidekick();
            // True is returned whenever StartSidekick returns, and an exception from it skips this
            // line.
            return true;
        }

        [HttpGet("[action]")]
        public async Task<SidekickTargetExport[]> GetShareUrlsForSidekickTargets()
        {
            return await _sidekickService.GetExportUrls();
        }
    }
}
