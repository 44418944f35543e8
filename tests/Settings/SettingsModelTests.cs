/*
 * Checks SettingsViewModel over a SettingStorage in a new temporary folder. Changes are given as
 * path and value pairs through HtmlUiFunc.ApplyChangesForWeb, saved, and then read back through a
 * new view model or a new storage. xUnit builds a new instance for each test, so each test gets
 * its own folder, and Dispose deletes that folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using MetaUI;
using Seldevel.Settings;
using Seldevel.ViewModel;
using Xunit;

namespace Tests.Settings
{
    public class SettingsModelTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps each test's settings apart from other tests and other runs.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "settings-test-" + Guid.NewGuid().ToString("N"));
        readonly SettingStorage _storage;

        public SettingsModelTests()
        {
            _storage = new SettingStorage(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        SettingsViewModel Load()
        {
            // Each call builds a new view model from storage, so a value read after Save shows
            // what was written and not leftover in-memory state.
            var vm = new SettingsViewModel(null, null, _storage);
            vm.Load();
            return vm;
        }

        /// <summary>
        /// The arguments alternate between path and value, so each pair becomes one WebChange.
        /// </summary>
        static WebChanges Changes(params string[] pathsAndValues)
        {
            var changes = new WebChanges();
            for (int i = 0; i < pathsAndValues.Length; i += 2)
                changes.Changes.Add(new WebChange { Path = pathsAndValues[i], Value = pathsAndValues[i + 1] });
            return changes;
        }

        [Fact]
        public void AppliedChangesAreSavedAndReadByTheDisplay()
        {
            string id = _storage.GetServerSettings().DefaultConfigID;
            var vm = Load();
            HtmlUiFunc.ApplyChangesForWeb(vm, Changes($"Configurations/{id}/LatencyLevelWarn", "42", $"Configurations/{id}/ScaleSampleTimesMS", "300"));
            vm.Save();

            // A new view model reads the saved value as text, while the display configuration
            // below parses the same values as numbers.
            Assert.Equal("42", Load().Settings.Find($"Configurations/{id}/LatencyLevelWarn").Value);
            // A new SettingStorage on the same folder proves that the values reached disk.
            var display = new SettingStorage(_folder).GetClientConfiguration(id).DisplaySettings;
            Assert.Equal(42, display.LatencyLevelWarn);
            Assert.Equal(300, display.ScaleSampleTimesMS);
        }

        /// <summary>
        /// The cases are: a path that does not exist, or one that names a group rather than a
        /// value, is missing; a negative latency and an unknown config ID are invalid arguments;
        /// setting PacketTypeID to "udp" is refused as not allowed.
        /// </summary>
        [Theory]
        [InlineData("Nothing", "1", typeof(MissingSettingException))]
        [InlineData("Configurations", "1", typeof(MissingSettingException))]
        [InlineData("Configurations/{id}/LatencyLevelWarn", "-5", typeof(ArgumentException))]
        [InlineData("DefaultConfigID", "none", typeof(ArgumentException))]
        [InlineData("Configurations/{id}/PacketTypeID", "udp", typeof(UnauthorizedAccessException))]
        public void WrongChangesAreRefused(string path, string value, Type error)
        {
            string id = _storage.GetServerSettings().DefaultConfigID;
            var vm = Load();
            // The {id} placeholder is replaced so the cases can point at the default
            // configuration.
            Assert.Throws(error, () => HtmlUiFunc.ApplyChangesForWeb(vm, Changes(path.Replace("{id}", id), value)));
        }

        [Fact]
        public void ClonedConfigurationIsSavedByItsChanges()
        {
            string id = _storage.GetServerSettings().DefaultConfigID;
            var vm = Load();
            HtmlUiFunc.ApplyChangesForWeb(vm, Changes($"Configurations/{id}/LatencyLevelCritical", "500"));
            // The clone copies the unsaved in-memory value 500, and its name becomes "Default
            // (copy)".
            string clone = vm.CloneConfigID(id);
            var copy = vm.Settings.Find("Configurations/" + clone);
            Assert.Equal("500", copy.Children.Single(c => c.Name == "LatencyLevelCritical").Value);
            Assert.Equal("Default (copy)", copy.Children.Single(c => c.Name == "Name").Value);
            // Cloning an unknown ID throws MissingSettingException.
            Assert.Throws<MissingSettingException>(() => vm.CloneConfigID("missing"));
            // Nothing has been saved yet, so storage still holds only one configuration.
            Assert.Single(_storage.GetServerConfigurations());

            // The page saves the clone it was given by sending its values.
            vm = Load();
            // The newly loaded view model lacks the clone, yet changes under its path, plus making
            // it the default, are enough for Save to store it.
            HtmlUiFunc.ApplyChangesForWeb(vm, Changes($"Configurations/{clone}/Name", "Copy", "DefaultConfigID", clone));
            vm.Save();
            var saved = _storage.GetServerSettings();
            Assert.Equal(clone, saved.DefaultConfigID);
            Assert.Equal("Copy", saved.GetConfiguration(clone).Name);
        }

        [Fact]
        public void NewConfigurationTakesTheDefaults()
        {
            var vm = Load();
            string id = vm.CreateNewConfig();
            vm.Save();
            var config = _storage.GetServerConfiguration(id);
            // A new configuration starts at the default levels of 100 (warning) and 200
            // (critical).
            Assert.Equal(100, config.Shared.LatencyLevelWarn);
            Assert.Equal(200, config.Shared.LatencyLevelCritical);
            // The new ID must be offered as a choice for DefaultConfigID.
            Assert.Contains(id, Load().TraitTree.Find("DefaultConfigID").Choices.Select(c => c.Value));
        }
    }
}
