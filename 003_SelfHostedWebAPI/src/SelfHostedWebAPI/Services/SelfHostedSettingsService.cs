/*
 * Serves the settings screen by building a fresh SettingsViewModel from the ping server, the
 * stored settings and the license on every call, so no view-model state survives between requests.
 * Edits arrive as WebChanges and are applied to that fresh model. SaveSettings persists them and
 * broadcasts a settings change; cloning and creating configs return the altered settings without
 * saving. Packet configs and network interfaces are projected into small DTOs for the client.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SelfHostedWebAPI;
using SelfHostedWebAPI.Services;
using SharedWebAPI.Hubs;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using MetaUI;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.ViewModel;
using Seldevel.PacketGenerator;
using Seldevel.Licensing;
using System.Collections.Generic;
using System.Linq;

namespace SelfHostedWebAPI.Services
{
    public class SelfHostedSettingsService : ISettingsService
    {
        private readonly IPingServerService _pingServerService;
        private readonly ISettingStorage _settings;
        private readonly IWebDataService _webDataService;
        private readonly SelfHostedEventBroadcastingService _broadcaster;

        public SelfHostedSettingsService(IPingServerService pingServerService, ISettingStorage settings, IWebDataService webDataService, SelfHostedEventBroadcastingService broadcaster)
        {
            _pingServerService = pingServerService;
            _settings = settings;
            _webDataService = webDataService;
            _broadcaster = broadcaster;
        }

        /// <summary>
        /// The license is passed as a lambda, so GetLicense runs only when the view model invokes
        /// it; Load fills the model before any caller reads it.
        /// </summary>
        private SettingsViewModel loadVM()
        {
            var pingServer = _pingServerService.GetPingServer();
            var vm = new SettingsViewModel(() => _webDataService.GetLicense(), pingServer, _settings);
            vm.Load();

            return vm;
        }

        public MetaSettings GetSettings()
        {
            var vm = loadVM();
            return vm.Settings;
        }

        public string GetSettingsTraits()
        {
            var vm = loadVM();
            return vm.TraitTree.Serialize();
        }

        public MetaSettings SaveSettings([FromBody]WebChanges changes)
        {
            var vm = loadVM();
            HtmlUiFunc.ApplyChangesForWeb(vm, changes);
            // Saving comes before the broadcast, so listeners reacting to SettingsChanged see the
            // stored values.
            vm.Save();
            _broadcaster.SettingsChanged();

            // Reloading returns the settings as read back from storage, not the edited in-memory
            // model.
            vm = loadVM();
            return vm.Settings;
        }

        /// <summary>
        /// Nothing is saved or broadcast here; the cloned config appears only in the returned
        /// settings.
        /// </summary>
        public MetaSettings CloneConfig(string configId, [FromBody]WebChanges changes)
        {
            var vm = loadVM();
            HtmlUiFunc.ApplyChangesForWeb(vm, changes);
            vm.CloneConfigID(configId);
            return vm.Settings;
        }

        public MetaSettings CreateNewConfig([FromBody]WebChanges changes)
        {
            var vm = loadVM();
            HtmlUiFunc.ApplyChangesForWeb(vm, changes);
            vm.CreateNewConfig();
            return vm.Settings;
        }

        public IEnumerable<PacketGenInfoDTO> GetPacketTypes()
        {
            return _webDataService.GetPacketConfigs().Select(pg => new PacketGenInfoDTO
            {
                Name = pg.Name,
                ID= pg.ID,
                GenericPacketType = pg.GenericPacketType,
                RequiredLicenseMode = pg.RequiredLicenseMode,
            });
        }

        [Route("getnetworkinterfaces")]
        [HttpPost]
        public IEnumerable<NetworkInterfaceDataDTO> GetLocalNetworkInterfaces()
        {
            // Each interface is reduced to its display name and id; Select yields the results
            // lazily.
            return _webDataService.GetNetworkInterfaces().Select(ni => new NetworkInterfaceDataDTO
            {
                Name = ni.DisplayName,
                ID = ni.ID,
            });
        }
    }
}
