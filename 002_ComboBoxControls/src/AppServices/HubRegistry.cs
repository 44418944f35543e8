using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace AppServices
{
    /// <summary>
    /// The hubs the application knows, each by its URL with its configuration.
    /// </summary>
    public class HubRegistry
    {
        readonly Dictionary<string, string> configurations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void SetConfiguration(string hubUrl, string configuration)
        {
            lock (configurations)
                configurations[hubUrl] = configuration;
        }

        /// <summary>
        /// Null when no hub has that URL.
        /// </summary>
        public string GetConfiguration(string hubUrl)
        {
            lock (configurations)
                return hubUrl != null && configurations.TryGetValue(hubUrl, out var configuration) ? configuration : null;
        }

        /// <summary>
        /// Tries to connect to the address that the configuration names and tells the outcome.
        /// </summary>
        public async Task<string> TestMagnetoConfiguration(string configuration)
        {
            if (!Uri.TryCreate(configuration, UriKind.Absolute, out var uri))
                return "Not an address: " + configuration;
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(uri.Host, uri.Port);
                    if (await Task.WhenAny(connect, Task.Delay(TimeSpan.FromSeconds(5))) != connect)
                        return "No answer from " + uri.Authority;
                    await connect;
                    return "Connected to " + uri.Authority;
                }
            }
            catch (SocketException ex)
            {
                return "Could not connect to " + uri.Authority + ": " + ex.Message;
            }
        }

        /// <summary>
        /// Tests the configuration of every known hub, one line each.
        /// </summary>
        public async Task<string> TestSentinelConfiguration()
        {
            string[] known;
            lock (configurations)
                known = configurations.Values.ToArray();
            if (known.Length == 0)
                return "No hub is configured";
            var results = await Task.WhenAll(known.Select(TestMagnetoConfiguration));
            return string.Join(Environment.NewLine, results);
        }

        /// <summary>
        /// The address of the first hub's configuration, from which an agent configures itself.
        /// </summary>
        public Task<string> GetAutoSentinelConfigLink()
        {
            lock (configurations)
            {
                if (configurations.Count == 0)
                    throw new InvalidOperationException("No hub is configured");
                return Task.FromResult(configurations.Values.First());
            }
        }
    }
}
