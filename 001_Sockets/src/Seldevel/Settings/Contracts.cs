/*
 * Declares settings contracts. These are change callbacks for general and display settings, a
 * resource-reading callback, and a storage interface that gets and saves client, server, layout,
 * meta and hub client settings. The file also holds remoting contracts for meta data, shared
 * latency thresholds and base configurations.
 */
using Remoting;
using System.Security;
using MaghubClient;
using Seldevel.Licensing;
using Seldevel.Controller;
using System.ComponentModel.DataAnnotations;

namespace Seldevel.Settings
{
    public delegate void GeneralSettingsChangedHandler(GeneralSettings genSettings);
    public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);

    /// <summary>
    /// The default applies at the call site, so a caller that omits throwIfNotFound passes true.
    /// </summary>
    public delegate string ReadResourceFileDelegate(string path, bool throwIfNotFound = true);

    public interface ISettingStorage
    {
        ClientSettings GetClientSettings();
        void SaveClientSettings(ClientSettings settings);
        /// <summary>
        /// The layout is looked up by license status mode, so one storage can return a different
        /// layout for each mode.
        /// </summary>
        LayoutInfo GetClientLayout(LicenseStatusMode mode);
        void SaveServerSettings(ServerSettings settings);
        ServerSettings GetServerSettings();
        IMetaStuff GetServerMetaStuff(string metaUIType);
        IMetaStuff GetMetaStuff(string resource);
        ServerConfiguration GetServerConfiguration(string ID);
        ServerConfiguration CreateServerConfiguration();
        /// <summary>
        /// Returns the base contract, so callers see only the name, id and shared settings of each
        /// configuration.
        /// </summary>
        IBaseConfiguration[] GetServerConfigurations();
        string GetAlertSettings();
        MagHubClientSettings GetMagHubClientSettings();
        bool UseMagHubConfigUrl(string configUrl);
        /// <summary>
        /// Unlike the other save methods, this one returns a settings object instead of void.
        /// </summary>
        MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings);
        string ClearMaghubClientSettings();
        string GetDownloadFolder();
        ClientConfiguration GetClientConfiguration(string configID);
    }

    [Contract(1)]
    public interface IMetaStuff
    {
        [Member(1)]
        string Traits { get; set; }
        [Member(2)]
        string Settings { get; set; }
        [Member(3)]
        string Template { get; set; }
    }

    [Contract(1)]
    public interface ISharedSettings
    {
        [Member(1)]
        string Description { get; set; }
        /// <summary>
        /// The warning and critical latency levels are separate ints, and this contract places no
        /// ordering between them.
        /// </summary>
        [Member(2)]
        int LatencyLevelWarn { get; set; }
        [Member(3)]
        int LatencyLevelCritical { get; set; }
    }

    [Contract(1)]
    public interface IBaseConfiguration
    {
        [Member(1)]
        string Name { get; set; }
        [Member(2)]
        string ID { get; set; }
        /// <summary>
        /// A configuration nests its shared settings as a contract, so its description and latency
        /// levels travel with it.
        /// </summary>
        [Member(3)]
        ISharedSettings Shared { get; set; }
    }
}
