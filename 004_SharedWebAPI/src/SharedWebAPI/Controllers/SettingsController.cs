/*
 * Serves settings and configuration operations to callers that meet the SettingsManagement policy.
 * It does so by implementing ISettingsService itself and forwarding every call, arguments
 * unchanged, to the injected ISettingsService. Each action maps to a lowercase path under
 * api/Settings, and results are returned exactly as the service produced them.
 */
using MetaUI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System.Collections.Generic;

namespace SharedWebAPI.Controllers
{
    [Authorize(Policy = "SettingsManagement")]
    [Route("api/[controller]")]
    public class SettingsController : ControllerBase, ISettingsService
    {
        #region Private Fields

        /// <summary>
        /// The service instance that does all the work; the controller keeps no settings state of
        /// its own.
        /// </summary>
        private readonly ISettingsService _settingsservice;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Injection-ready constructor.
        /// </summary>
        public SettingsController(ISettingsService settingsservice)
        {
            _settingsservice = settingsservice;
        }

        #endregion Public Constructors

        #region Public Methods

        [Route("getsettings")]
        [HttpGet]
        public MetaSettings GetSettings()
        {
            return _settingsservice.GetSettings();
        }

        [Route("getsettingtraits")]
        [HttpGet]
        public string GetSettingsTraits()
        {
            return _settingsservice.GetSettingsTraits();
        }

        [Route("savesettings")]
        [HttpPost]
        public MetaSettings SaveSettings([FromBody] WebChanges changes)
        {
            return _settingsservice.SaveSettings(changes);
        }

        [Route("cloneconfig")]
        [HttpPost]
        public MetaSettings CloneConfig(string configId, [FromBody] WebChanges changes)
        {
            return _settingsservice.CloneConfig(configId, changes);
        }

        [Route("createnewconfig")]
        [HttpPost]
        public MetaSettings CreateNewConfig([FromBody] WebChanges changes)
        {
            return _settingsservice.CreateNewConfig(changes);
        }

        [Route("getpackettypes")]
        [HttpPost]
        public IEnumerable<PacketGenInfoDTO> GetPacketTypes()
        {
            return _settingsservice.GetPacketTypes();
        }

        [Route("getnetworkinterfaces")]
        [HttpPost]
        public IEnumerable<NetworkInterfaceDataDTO> GetLocalNetworkInterfaces()
        {
            return _settingsservice.GetLocalNetworkInterfaces();
        }
        #endregion Public Methods
    }
}
