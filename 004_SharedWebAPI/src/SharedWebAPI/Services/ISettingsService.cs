/*
 * Declares reading, saving, cloning and creating configuration settings, plus listings of packet
 * types and local network interfaces as DTOs.
 */
namespace SharedWebAPI.Services
{
    using MetaUI;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Newtonsoft.Json;
    using SharedWebAPI.Models;
    using System.Collections.Generic;
    using Seldevel.Common;
    using Seldevel.Model;
    using Seldevel.Persistence;
    using Seldevel.Settings;
    using M = MetaUI;

    public interface ISettingsService
    {
        MetaSettings GetSettings();
        string GetSettingsTraits();
        /// <summary>
        /// Each of the three writing methods takes WebChanges from the request body and returns the
        /// resulting MetaSettings, and CloneConfig also takes a configId.
        /// </summary>
        MetaSettings SaveSettings([FromBody] WebChanges changes);
        MetaSettings CloneConfig(string configId, [FromBody] WebChanges changes);
        MetaSettings CreateNewConfig([FromBody] WebChanges changes);
        IEnumerable<PacketGenInfoDTO> GetPacketTypes();
        IEnumerable<NetworkInterfaceDataDTO> GetLocalNetworkInterfaces();
    }
}
