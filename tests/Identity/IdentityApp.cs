/*
 * Starts the real Program in an in-memory test host, gives it a temporary data folder of its own,
 * and turns the RequireSignIn setting on or off. It also gives tests helpers to create users
 * through UserService, to build clients that carry a live-share cookie, and to send or parse JSON
 * requests. Each instance gets a new GUID-named folder, so tests never share stored data, and
 * Dispose deletes that folder once the host has shut down.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using SelfHostedWebAPI;
using SelfHostedWebAPI.Identity;
using Xunit;

namespace Tests.Identity
{
    /// <summary>
    /// The program on its real start with a data folder of its own, sign-in required or not.
    /// </summary>
    public sealed class IdentityApp(bool signInRequired) : WebApplicationFactory<Program>
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so the folder name contains only
        /// letters and digits.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "identity-" + Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("DataFolder", DataFolder);
            builder.UseSetting("RequireSignIn", signInRequired.ToString());
            // A startup filter wraps the program's own pipeline configuration, so its middleware
            // runs first.
            builder.ConfigureServices(s => s.AddSingleton<IStartupFilter, LoopbackClient>());
        }

        // The test server gives its requests no remote address: they come from this machine.
        sealed class LoopbackClient : IStartupFilter
        {
            public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
            {
                // The address is set before next(app) adds the program's middleware, so every
                // later check sees a loopback client.
                app.Use((c, go) => { c.Connection.RemoteIpAddress = IPAddress.Loopback; return go(c); });
                next(app);
            };
        }

        protected override void Dispose(bool disposing)
        {
            // The host is disposed first, so it releases its files before the folder is deleted.
            // DirectoryNotFoundException is an IOException, so a folder that is missing or still
            // locked is ignored.
            base.Dispose(disposing);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Creates a user through the program's own user service; the first one is the root user.
        /// </summary>
        public async Task<UserDTO> AddUser(string name, string password, params string[] claims)
        {
            // UserService is resolved from a scope of its own, and the scope ends once the user
            // has been created.
            using var scope = Services.CreateScope();
            return await scope.ServiceProvider.GetRequiredService<UserService>().CreateUser(new UserDTO { UserName = name, Email = name + "@example.org", Claims = claims }, password);
        }

        public HttpClient LiveShareBrowser(string value)
        {
            // Automatic cookie handling is off, so the hand-set Cookie header is sent exactly as
            // given and no response cookie replaces it.
            var client = CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false });
            // The cookie name comes from GetString53, and the value is whatever the caller passes,
            // such as "shareId/securePW" from IdentityTests.Cookie.
            client.DefaultRequestHeaders.Add("Cookie", StringStore.StringTable.GetString53() + "=" + value);
            return client;
        }

        public static async Task<(HttpStatusCode Status, string Body)> Send(HttpClient client, HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url);
            // Content is attached only when there is a body; without one the request goes out with
            // no content.
            if (body != null)
                request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var response = await client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        public static async Task<JsonElement> Json(HttpClient client, HttpMethod method, string url, object body = null)
        {
            var (status, text) = await Send(client, method, url, body);
            // The failure message carries the URL, the status and the response body, so a failing
            // test shows what the server answered.
            Assert.True(status == HttpStatusCode.OK, url + " answered " + status + ": " + text);
            return JsonDocument.Parse(text).RootElement;
        }

        public static Task<(HttpStatusCode Status, string Body)> Login(HttpClient client, string name, string password) =>
            Send(client, HttpMethod.Post, "/api/account/login", new { Username = name, Password = password });
    }
}
