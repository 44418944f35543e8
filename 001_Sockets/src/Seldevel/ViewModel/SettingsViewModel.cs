using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MetaUI;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace Seldevel.ViewModel
{
    /// <summary>
    /// The server's settings as one MetaSettings tree: DefaultConfigID, and under Configurations
    /// one group per named configuration (by its ID). Load reads them from the storage, the tree
    /// is edited in place, and Save writes it back.
    /// </summary>
    public class SettingsViewModel
    {
        public const string DefaultConfigIDName = "DefaultConfigID";
        public const string ConfigurationsName = "Configurations";

        readonly Func<ILicense> _getLicense;
        readonly IPingServer _server;
        readonly ISettingStorage _storage;

        public SettingsViewModel(Func<ILicense> getLicense, IPingServer server, ISettingStorage storage)
        {
            _getLicense = getLicense;
            _server = server;
            _storage = storage;
        }

        public MetaSettings Settings { get; private set; }

        public TraitTree TraitTree { get; private set; }

        /// <summary>
        /// Asks for the licence each time; no licence grants nothing beyond Unlicensed.
        /// </summary>
        public LicenseStatusMode LicenseMode => _getLicense?.Invoke()?.D() ?? LicenseStatusMode.Unlicensed;

        public void Load()
        {
            var server = _storage.GetServerSettings();
            var client = _storage.GetClientSettings();

            var configurations = new MetaSetting { Name = ConfigurationsName, Children = new List<MetaSetting>() };
            foreach (var config in server.Configurations)
            {
                var display = client.Configurations.FirstOrDefault(c => c.ID == config.ID)?.DisplaySettings;
                configurations.Children.Add(ToSetting(config, display?.ScaleSampleTimesMS ?? 0));
            }

            Settings = new MetaSettings
            {
                Root = new MetaSetting
                {
                    Name = "Settings",
                    Children = new List<MetaSetting>
                    {
                        new MetaSetting { Name = DefaultConfigIDName, Value = server.DefaultConfigID },
                        configurations,
                    },
                },
            };
            BuildTraits();
        }

        public void Save()
        {
            var server = _storage.GetServerSettings();
            var client = _storage.GetClientSettings();

            server.DefaultConfigID = Settings.Find(DefaultConfigIDName).Value;
            server.Configurations = Configurations.Select(ToConfiguration).ToList();

            var displays = new List<ClientConfiguration>();
            foreach (var config in server.Configurations)
            {
                var display = client.Configurations.FirstOrDefault(c => c.ID == config.ID) ?? new ClientConfiguration { ID = config.ID };
                display.Name = config.Name;
                display.Shared = config.Shared;
                display.DisplaySettings.ScaleSampleTimesMS = Number(Settings.Find(MetaSettings.JoinPath(ConfigurationPath(config.ID), "ScaleSampleTimesMS")));
                displays.Add(display);
            }
            client.Configurations = displays;

            _storage.SaveServerSettings(server);
            _storage.SaveClientSettings(client);
        }

        /// <summary>
        /// Adds a copy of a configuration under a new ID and returns that ID.
        /// </summary>
        public string CloneConfigID(string configID)
        {
            var source = Settings.Find(ConfigurationPath(configID)) ?? throw new MissingSettingException(ConfigurationPath(configID));
            var copy = source.Clone(NewID());
            var name = copy.Children.First(c => c.Name == nameof(BaseConfiguration.Name));
            name.Value = name.Value + " (copy)";
            return Add(copy);
        }

        /// <summary>
        /// Adds a configuration with the storage's defaults and returns its ID.
        /// </summary>
        public string CreateNewConfig()
        {
            return Add(ToSetting(_storage.CreateServerConfiguration(), 0));
        }

        public bool IsConfigurationPath(string path)
        {
            var names = MetaSettings.SplitPath(path);
            return names.Length > 1 && names[0] == ConfigurationsName;
        }

        /// <summary>
        /// For a path inside a configuration the settings lack, adds that configuration with the
        /// storage's defaults and returns the setting at the path; otherwise raises
        /// MissingSettingException.
        /// </summary>
        public MetaSetting AddConfigurationFor(string path)
        {
            if (!IsConfigurationPath(path))
                throw new MissingSettingException(path);

            var config = _storage.CreateServerConfiguration();
            config.ID = MetaSettings.SplitPath(path)[1];
            Add(ToSetting(config, 0));
            return Settings.Find(path) ?? throw new MissingSettingException(path);
        }

        static string ConfigurationPath(string configID)
        {
            return MetaSettings.JoinPath(ConfigurationsName, configID);
        }

        static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }

        IEnumerable<MetaSetting> Configurations => Settings.Find(ConfigurationsName).Children;

        string Add(MetaSetting configuration)
        {
            Settings.Find(ConfigurationsName).Children.Add(configuration);
            BuildTraits();
            return configuration.Name;
        }

        static MetaSetting ToSetting(ServerConfiguration config, int scaleSampleTimesMS)
        {
            return new MetaSetting
            {
                Name = config.ID,
                Children = new List<MetaSetting>
                {
                    new MetaSetting { Name = nameof(config.Name), Value = config.Name },
                    new MetaSetting { Name = nameof(config.Shared.Description), Value = config.Shared.Description },
                    new MetaSetting { Name = nameof(config.Shared.LatencyLevelWarn), Value = Text(config.Shared.LatencyLevelWarn) },
                    new MetaSetting { Name = nameof(config.Shared.LatencyLevelCritical), Value = Text(config.Shared.LatencyLevelCritical) },
                    new MetaSetting { Name = nameof(DisplaySettings.ScaleSampleTimesMS), Value = Text(scaleSampleTimesMS) },
                    new MetaSetting { Name = nameof(config.PacketTypeID), Value = config.PacketTypeID ?? PacketGenInfo.DefaultID },
                },
            };
        }

        static ServerConfiguration ToConfiguration(MetaSetting setting)
        {
            string value(string name) => setting.Children.FirstOrDefault(c => c.Name == name)?.Value;
            return new ServerConfiguration
            {
                ID = setting.Name,
                Name = value(nameof(ServerConfiguration.Name)),
                PacketTypeID = value(nameof(ServerConfiguration.PacketTypeID)),
                Shared = new SharedConfiguration
                {
                    Description = value(nameof(SharedConfiguration.Description)),
                    LatencyLevelWarn = Number(setting.Children.FirstOrDefault(c => c.Name == nameof(SharedConfiguration.LatencyLevelWarn))),
                    LatencyLevelCritical = Number(setting.Children.FirstOrDefault(c => c.Name == nameof(SharedConfiguration.LatencyLevelCritical))),
                },
            };
        }

        static string Text(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        static int Number(MetaSetting setting)
        {
            return int.TryParse(setting?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        /// <summary>
        /// The default configuration is chosen among the configurations now in the settings, so
        /// the traits are built again whenever one is added.
        /// </summary>
        void BuildTraits()
        {
            var number = new Func<string, MetaTrait>(name => new MetaTrait { Name = name, Type = TraitType.Number, Min = 0 });
            TraitTree = new TraitTree
            {
                Root = new MetaTrait
                {
                    Name = Settings.Root.Name,
                    Type = TraitType.Group,
                    Children = new List<MetaTrait>
                    {
                        new MetaTrait
                        {
                            Name = DefaultConfigIDName,
                            Type = TraitType.Choice,
                            Choices = Configurations.Select(c => new TraitChoice { Value = c.Name, Label = c.Children.FirstOrDefault(n => n.Name == nameof(BaseConfiguration.Name))?.Value }).ToList(),
                        },
                        new MetaTrait
                        {
                            Name = ConfigurationsName,
                            Type = TraitType.List,
                            Item = new MetaTrait
                            {
                                Type = TraitType.Group,
                                Children = new List<MetaTrait>
                                {
                                    new MetaTrait { Name = nameof(BaseConfiguration.Name), Type = TraitType.Text },
                                    new MetaTrait { Name = nameof(SharedConfiguration.Description), Type = TraitType.Text },
                                    number(nameof(SharedConfiguration.LatencyLevelWarn)),
                                    number(nameof(SharedConfiguration.LatencyLevelCritical)),
                                    number(nameof(DisplaySettings.ScaleSampleTimesMS)),
                                    new MetaTrait
                                    {
                                        Name = nameof(ServerConfiguration.PacketTypeID),
                                        Type = TraitType.Choice,
                                        Choices = PacketGenInfo.GetPacketTypes().Select(p => new TraitChoice { Value = p.ID, Label = p.Name, RequiredLicenseMode = p.RequiredLicenseMode }).ToList(),
                                    },
                                },
                            },
                        },
                    },
                },
            };
        }
    }
}
