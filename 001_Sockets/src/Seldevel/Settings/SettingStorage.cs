using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using MaghubClient;
using Seldevel.Licensing;
using Seldevel.PacketGenerator;
using Seldevel.ViewModel;

namespace Seldevel.Settings
{
    /// <summary>
    /// The program's settings, kept as JSON files in the settings folder of its data folder.
    /// Every read gives a fresh copy, so a caller's changes stay its own until it saves them.
    /// Screens are templates read through the resource reader (by default the ones shipped in
    /// this library).
    /// </summary>
    public class SettingStorage : ISettingStorage
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true };

        readonly string _folder;
        readonly ReadResourceFileDelegate _readResource;
        readonly object _sync = new object();

        public SettingStorage(string dataFolder, ReadResourceFileDelegate readResource = null)
        {
            _folder = Path.Combine(dataFolder, "settings");
            Directory.CreateDirectory(_folder);
            _readResource = readResource ?? ReadShippedResource;
        }

        public int DefaultLatencyLevelWarn { get; set; } = 100;

        public int DefaultLatencyLevelCritical { get; set; } = 200;

        /// <summary>
        /// The first read writes the default settings, one configuration named Default, so its ID
        /// stays the same from then on.
        /// </summary>
        public ServerSettings GetServerSettings()
        {
            lock (_sync)
            {
                var settings = Read<ServerSettings>("server.json");
                if (settings == null)
                {
                    var config = CreateServerConfiguration();
                    config.Name = "Default";
                    settings = new ServerSettings { DefaultConfigID = config.ID };
                    settings.Configurations.Add(config);
                    Write("server.json", settings);
                }
                return settings;
            }
        }

        public void SaveServerSettings(ServerSettings settings)
        {
            lock (_sync)
                Write("server.json", settings);
        }

        public ServerConfiguration GetServerConfiguration(string ID)
        {
            return GetServerSettings().GetConfiguration(ID);
        }

        /// <summary>
        /// A configuration with a new ID and the default levels; it is not stored until the server
        /// settings holding it are saved.
        /// </summary>
        public ServerConfiguration CreateServerConfiguration()
        {
            return new ServerConfiguration
            {
                ID = Guid.NewGuid().ToString("N"),
                Name = "New configuration",
                PacketTypeID = PacketGenInfo.DefaultID,
                Shared = new SharedConfiguration { Description = string.Empty, LatencyLevelWarn = DefaultLatencyLevelWarn, LatencyLevelCritical = DefaultLatencyLevelCritical },
            };
        }

        public IBaseConfiguration[] GetServerConfigurations()
        {
            return GetServerSettings().Configurations.ToArray<IBaseConfiguration>();
        }

        /// <summary>
        /// One client configuration per server configuration, sharing its name and latency levels.
        /// </summary>
        public ClientSettings GetClientSettings()
        {
            var server = GetServerSettings();
            ClientSettings stored;
            lock (_sync)
                stored = Read<ClientSettings>("client.json") ?? new ClientSettings();

            var settings = new ClientSettings();
            foreach (var config in server.Configurations)
            {
                var client = stored.Configurations.FirstOrDefault(c => c.ID == config.ID) ?? new ClientConfiguration();
                client.ID = config.ID;
                client.Name = config.Name;
                client.Shared = config.Shared;
                client.DisplaySettings ??= new DisplaySettings();
                client.DisplaySettings.BaseConfiguration = client;
                settings.Configurations.Add(client);
            }
            return settings;
        }

        public void SaveClientSettings(ClientSettings settings)
        {
            lock (_sync)
                Write("client.json", settings);
        }

        public ClientConfiguration GetClientConfiguration(string configID)
        {
            return GetClientSettings().Configurations.FirstOrDefault(c => c.ID == configID);
        }

        public LayoutInfo GetClientLayout(LicenseStatusMode mode)
        {
            return new LayoutInfo();
        }

        /// <summary>
        /// The screen's template, with no settings of its own.
        /// </summary>
        public IMetaStuff GetMetaStuff(string resource)
        {
            return new MetaStuff { Template = _readResource("Screens/" + resource + ".html") };
        }

        /// <summary>
        /// The screen's template with the server's settings and their traits.
        /// </summary>
        public IMetaStuff GetServerMetaStuff(string metaUIType)
        {
            var meta = GetMetaStuff(metaUIType);
            var vm = new SettingsViewModel(null, null, this);
            vm.Load();
            meta.Settings = vm.Settings.Serialize();
            meta.Traits = vm.TraitTree.Serialize();
            return meta;
        }

        /// <summary>
        /// The alert settings as their file holds them, or null when there are none.
        /// </summary>
        public string GetAlertSettings()
        {
            var path = Path.Combine(_folder, "alerts.json");
            lock (_sync)
                return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public MagHubClientSettings GetMagHubClientSettings()
        {
            lock (_sync)
                return Read<MagHubClientSettings>("maghub.json") ?? new MagHubClientSettings();
        }

        /// <summary>
        /// Only an absolute http or https address can be used.
        /// </summary>
        public bool UseMagHubConfigUrl(string configUrl)
        {
            return Uri.TryCreate(configUrl, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings)
        {
            lock (_sync)
            {
                Write("maghub.json", settings);
                return Read<MagHubClientSettings>("maghub.json");
            }
        }

        /// <summary>
        /// Deletes the stored settings and returns the file they were in.
        /// </summary>
        public string ClearMaghubClientSettings()
        {
            var path = Path.Combine(_folder, "maghub.json");
            lock (_sync)
                File.Delete(path);
            return path;
        }

        public string GetDownloadFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_folder), "Downloads")).FullName;
        }

        T Read<T>(string file) where T : class
        {
            var path = Path.Combine(_folder, file);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json) : null;
        }

        void Write<T>(string file, T value)
        {
            var path = Path.Combine(_folder, file);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(value, Json));
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>
        /// Reads a resource shipped in this library by its path (e.g. "Screens/settings.html").
        /// </summary>
        public static string ReadShippedResource(string path, bool throwIfNotFound = true)
        {
            using var stream = typeof(SettingStorage).Assembly.GetManifestResourceStream(path);
            if (stream == null)
                return throwIfNotFound ? throw new FileNotFoundException(path) : null;
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }

    public class MetaStuff : IMetaStuff
    {
        public string Traits { get; set; }
        public string Settings { get; set; }
        public string Template { get; set; }
    }
}
