/*
 * Hosts the real program in memory for web tests, each instance with its own temporary data folder
 * and sign-in turned off. Requests go through one lazily created HttpClient. `Send` returns the
 * status and body unchecked, while `Call` and the helpers built on it fail the test on anything
 * but 200 OK. `Trace` starts a loopback trace and waits for samples, and `Until` polls a condition
 * against a deadline. `Hub` connects a SignalR client through the in-memory test server,
 * optionally carrying a sign-in cookie.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Seldevel.Controller;
using SelfHostedWebAPI;
using SelfHostedWebAPI.Services;
using Xunit;

namespace Tests.Web
{
    /// <summary>
    /// The program on its real start, with a data folder of its own.
    /// </summary>
    public sealed class WebApp : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new GUID per instance keeps the databases and files of tests running in parallel
        /// apart.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N"));
        HttpClient _client;

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("DataFolder", DataFolder);
            // With sign-in off, tests built on this class reach every route without logging in.
            builder.UseSetting("RequireSignIn", "false");
        }

        protected override void Dispose(bool disposing)
        {
            // The host is disposed first so its files are closed before the folder is deleted.
            // Only an IOException from the delete is swallowed; other exceptions propagate.
            base.Dispose(disposing);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        public SelfHostedPingServerService Engine => Services.GetRequiredService<SelfHostedPingServerService>();

        /// <summary>
        /// Decodes the web id to a collector id and blocks on the engine's lookup. The result can
        /// be null, which is why Trace checks it with `?.`.
        /// </summary>
        public ICollector Collector(string webId) => Engine.GetCollectorBySessionID(SessionIdHolder.FromSessionWebId(webId).CollectorId).Result;

        /// <summary>
        /// Created once on first use, so every request of one instance shares the same client and
        /// its cookies.
        /// </summary>
        HttpClient Client => _client ??= CreateClient();

        /// <summary>
        /// The body, when given, is sent as JSON. Error statuses are returned to the caller instead
        /// of failing, so tests can assert on them.
        /// </summary>
        public async Task<(HttpStatusCode Status, string Body)> Send(HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
                request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var response = await Client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        public async Task<string> Call(HttpMethod method, string url, object body = null)
        {
            var (status, text) = await Send(method, url, body);
            // The failure message carries the URL, status and body, so a failed request shows the
            // server's own error text.
            Assert.True(status == HttpStatusCode.OK, url + " answered " + status + ": " + text);
            return text;
        }

        public Task<string> Get(string url) => Call(HttpMethod.Get, url);

        public async Task<JsonElement> GetJson(string url) => JsonDocument.Parse(await Get(url)).RootElement;

        /// <summary>
        /// GetByteArrayAsync throws on a non-success status, unlike Send.
        /// </summary>
        public Task<byte[]> GetBytes(string url) => Client.GetByteArrayAsync(url);

        public Task<HttpResponseMessage> Post(string url, HttpContent content) => Client.PostAsync(url, content);

        /// <summary>
        /// A trace of 127.0.0.1 that has samples.
        /// </summary>
        public async Task<string> Trace()
        {
            // The response body is the new session's web id. A null collector makes the comparison
            // false, so the wait continues until more than one sample exists or 15 s pass.
            var id = await Get("/cmd/newtarget?target=127.0.0.1&traceInterval=200");
            await Until(() => Collector(id)?.GetSampleCount() > 1);
            return id;
        }

        public Task<HubConnection> Hub() => Hub(Server);

        /// <summary>
        /// A hub client of the program on that server, signed in by the cookie when one is given.
        /// </summary>
        public static async Task<HubConnection> Hub(TestServer server, string cookie = null)
        {
            var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(server.BaseAddress, Program.HubPath), o =>
                {
                    // TestServer has no real network, so the connection goes through the server's
                    // in-memory handler using long polling rather than WebSockets.
                    o.HttpMessageHandlerFactory = _ => server.CreateHandler();
                    o.Transports = HttpTransportType.LongPolling;
                    if (cookie != null)
                        o.Headers["Cookie"] = cookie;
                })
                .AddJsonProtocol(o => { o.PayloadSerializerOptions.IncludeFields = true; o.PayloadSerializerOptions.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals; })
                .Build();
            await hub.StartAsync();
            return hub;
        }

        public static async Task Until(Func<bool> condition, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is checked before the first delay, so an already true condition
            // returns at once; otherwise it is polled every 50 ms until the deadline fails the
            // test.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// The round-trip "o" format can carry an offset with '+' and ':', which must be escaped or
        /// a query string would turn '+' into a space.
        /// </summary>
        public static string QueryTime(DateTime time) => Uri.EscapeDataString(time.ToString("o"));
    }
}
