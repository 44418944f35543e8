/*
 * Lets the settings screens turn a session web id into a collector's view model or host, load
 * screen pages, and list packet types and this machine's network interfaces. SessionIdHolder
 * splits each web id into a collector id and an optional host number. Each page method builds a
 * new ScreenProvider over the shared setting storage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using ScreenService;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// What the settings screens read: the collectors' view models, the screens, the packet kinds
    /// and this machine's network interfaces.
    /// </summary>
    public partial class SelfHostedPingServerService
    {
        public async Task<CollectorViewModel> GetVMforCollector(string webID)
        {
            // The collector part of the web id is looked up as a session id. When no collector
            // matches, this throws TargetNotFoundException with the whole web id, so callers never
            // receive a null view model.
            var collector = await GetCollectorBySessionID(SessionIdHolder.FromSessionWebId(webID).CollectorId) ?? throw new TargetNotFoundException(webID);
            return new CollectorViewModel(collector);
        }

        /// <summary>
        /// The host the web id names; the target when it names no host.
        /// </summary>
        public IHost GetHost(CollectorViewModel tgm, string webID)
        {
            // The collector comes from the view model's id, not from the web id. The web id
            // supplies only the host number and the text of the error.
            var collector = GetCollectorByID(tgm.GetCollectorID()) ?? throw new TargetNotFoundException(webID);
            var hostNumber = SessionIdHolder.FromSessionWebId(webID).HostNumber;
            // A web id ending in the separator and 3 gives collector.GetHost(3). A web id with no
            // host part, or with a part that is not a number, gives the target host.
            return hostNumber.HasValue ? collector.GetHost(hostNumber.Value) : collector.TargetHost;
        }

        public IScreenResponse LoadPage(string TemplateName, object requestParams, object workingState)
        {
            // No provider is kept between calls, so each page load reads the setting storage
            // afresh.
            return new ScreenProvider(_settingStorage).LoadPage(TemplateName, requestParams, workingState);
        }

        public IScreenResponse LoadSettingsPage(string TemplateName, string NamedConfigServerRoot)
        {
            return new ScreenProvider(_settingStorage).LoadSettingsPage(TemplateName, NamedConfigServerRoot);
        }

        public IScreenResponse GetPage(ScreenRequest req)
        {
            return new ScreenProvider(_settingStorage).GetPage(req);
        }

        public List<IPacketGenInfo> GetPacketConfigs()
        {
            return PacketGenInfo.GetPacketTypes();
        }

        public List<INetworkInterfaceData> GetNetworkInterfaces()
        {
            return NetworkInterfaceData.GetLocalInterfaces();
        }
    }
}
