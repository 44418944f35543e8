/*
 * Drives the settings API, the settings screens and the hub of WebApp over HTTP. It walks the
 * returned JSON settings trees with Property, which finds children by their "name" in arrays and
 * by property name in objects. Saved values are checked against the response, against a new
 * SettingStorage on the app's data folder, and against the hub's display settings.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Seldevel.Licensing;
using Seldevel.Settings;
using Tests.Web;
using Xunit;

namespace Tests.Settings
{
    public class SettingsWebTests
    {
        /// <summary>
        /// Walks one name per level. An array is searched for the child whose "name" matches; an
        /// object is searched for the property whose name matches regardless of case. First throws
        /// if a name is not found.
        /// </summary>
        static JsonElement Property(JsonElement e, params string[] names)
        {
            foreach (var name in names)
                e = e.ValueKind == JsonValueKind.Array
                    ? e.EnumerateArray().First(c => Property(c, "name").GetString() == name)
                    : e.EnumerateObject().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;
            return e;
        }

        /// <summary>
        /// Reads the value of a named setting under a configuration's entry in the tree.
        /// </summary>
        static string Value(JsonElement settings, string config, string name) =>
            Property(settings, "root", "children", "Configurations", "children", config, "children", name, "value").GetString();

        /// <summary>
        /// Builds a request body that carries a single path and value change.
        /// </summary>
        static object Change(string path, string value) => new { Changes = new[] { new { Path = path, Value = value } } };

        [Fact]
        public async Task SettingsAreReadSavedClonedAndCreated()
        {
            using var app = new WebApp();
            var settings = await app.GetJson("/api/Settings/getsettings");
            string id = Property(settings, "root", "children", "DefaultConfigID", "value").GetString();
            // The default configuration starts with a warning level of 100.
            Assert.Equal("100", Value(settings, id, "LatencyLevelWarn"));
            Assert.Contains("LatencyLevelCritical", await app.Get("/api/Settings/getsettingtraits"));

            await app.Call(HttpMethod.Post, "/api/Settings/savesettings", Change($"Configurations/{id}/LatencyLevelWarn", "70"));
            Assert.Equal("70", Value(await app.GetJson("/api/Settings/getsettings"), id, "LatencyLevelWarn"));
            // The saved value is checked on disk as well as through the API.
            Assert.Equal(70, new SettingStorage(app.DataFolder).GetServerConfiguration(id).Shared.LatencyLevelWarn);
            var hub = await app.Hub();
            // The hub's DisplaySettings reports the saved level under "warn".
            Assert.Equal(70, Property(await hub.InvokeAsync<JsonElement>("DisplaySettings", ""), "warn").GetInt32());

            var (status, error) = await app.Send(HttpMethod.Post, "/api/Settings/savesettings", Change($"Configurations/{id}/Unknown", "1"));
            Assert.NotEqual(HttpStatusCode.OK, status);
            // An unknown path is refused, and the error body names the path.
            Assert.Contains($"Configurations/{id}/Unknown", error);

            // The body holds pending changes, and the clone carries them: it is the second
            // configuration and shows 400.
            var cloned = JsonDocument.Parse(await app.Call(HttpMethod.Post, $"/api/Settings/cloneconfig?configId={id}", Change($"Configurations/{id}/LatencyLevelCritical", "400"))).RootElement;
            var configs = Property(cloned, "root", "children", "Configurations", "children").EnumerateArray().Select(c => Property(c, "name").GetString()).ToList();
            Assert.Equal(2, configs.Count);
            Assert.Equal("400", Value(cloned, configs[1], "LatencyLevelCritical"));

            var created = JsonDocument.Parse(await app.Call(HttpMethod.Post, "/api/Settings/createnewconfig", new { Changes = new object[0] })).RootElement;
            // The new configuration makes two, not three, so the clone from the call above was not
            // stored.
            Assert.Equal(2, Property(created, "root", "children", "Configurations", "children").GetArrayLength());

            var types = JsonDocument.Parse(await app.Call(HttpMethod.Post, "/api/Settings/getpackettypes")).RootElement;
            // ICMP needs only unlicensed mode, while UDP needs licensed mode.
            Assert.Equal((int)LicenseStatusMode.Unlicensed, Property(types.EnumerateArray().Single(t => Property(t, "id").GetString() == "icmp"), "requiredLicenseMode").GetInt32());
            Assert.Equal((int)LicenseStatusMode.Licensed, Property(types.EnumerateArray().Single(t => Property(t, "id").GetString() == "udp"), "requiredLicenseMode").GetInt32());
            var interfaces = JsonDocument.Parse(await app.Call(HttpMethod.Post, "/api/Settings/getnetworkinterfaces")).RootElement;
            // The interfaces offered must match the machine's own; both lists are sorted before
            // comparison because their order may differ.
            Assert.Equal(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(n => n.Id).OrderBy(n => n),
                interfaces.EnumerateArray().Select(i => Property(i, "id").GetString()).OrderBy(n => n));
        }

        [Fact]
        public async Task ScreensShowTheSettingsTheyAreGiven()
        {
            using var app = new WebApp();
            var list = await app.GetJson("/cmd/getsettingslist");
            string id = Property(list[0], "id").GetString();
            // The first configuration listed is the default one, named "Default".
            Assert.Equal("Default", Property(list[0], "name").GetString());

            var screen = await app.GetJson("/cmd/getscreen?screenName=settings");
            // The rendered screen puts each setting into an HTML element whose name is the
            // setting's path and whose value is the stored value.
            Assert.Contains($"name=\"Configurations/{id}/LatencyLevelWarn\" value=\"100\"", Property(screen, "html").GetString());
            Assert.Contains("LatencyLevelWarn", Property(screen, "serializedTraits").GetString());

            // A settings tree passed in the query string is rendered in place of the stored
            // values, so "edited" appears even though it was never saved.
            string editable = Uri.EscapeDataString("{\"name\":\"Settings\",\"children\":[{\"name\":\"DefaultConfigID\",\"value\":\"edited\"}]}");
            var page = await app.GetJson($"/cmd/getpage?screenName=settings&editableSettings={editable}");
            Assert.Contains("name=\"DefaultConfigID\" value=\"edited\"", Property(page, "html").GetString());
            // The traits are still included alongside the supplied tree.
            Assert.Contains("LatencyLevelWarn", Property(page, "serializedTraits").GetString());
        }
    }
}
