/*
 * Drives the self-hosted web app end to end through its HTTP /cmd routes and its SignalR hub. The
 * tests cover the agent lifecycle, unknown agent IDs, entitlement counts, support tickets,
 * sidekick discovery and the certificate renewal hook's logging. Each test builds and disposes its
 * own WebApp. Property reads JSON names ignoring case, so the checks do not depend on the
 * serializer's casing. The renewal test captures log output through the nested Logs provider,
 * which records every entry with its category and level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using FluffySpoon.AspNet.LetsEncrypt;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Seldevel.Controller;
using SelfHostedWebAPI.Services;
using Tests.Web;
using Xunit;

namespace Tests.Agents
{
    public class AgentTests
    {
        /// <summary>
        /// Picks the first property whose name matches ignoring case; First throws when none
        /// matches, so a missing property fails the test right here.
        /// </summary>
        static JsonElement Property(JsonElement e, string name) =>
            e.EnumerateObject().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;

        /// <summary>
        /// Single throws unless the list holds exactly one agent, so every call also asserts that
        /// no agent besides the one under test exists.
        /// </summary>
        static async Task<JsonElement> Agent(WebApp app) => (await app.GetJson("/cmd/getAgentsListWithDetails")).EnumerateArray().Single();

        [Fact]
        public async Task AgentsAreCreatedListedRenamedReconnectedDeletedAndTraceHere()
        {
            using var app = new WebApp();
            await using var hub = await app.Hub();
            // The cloud-connect page flag must read false before any agent exists and true after
            // createAgent, so this check has to come first.
            Assert.False(await hub.InvokeAsync<bool>("GetDisplayCloudConnectPage"));
            // EscapeDataString turns "Lab%20agent" into "Lab%2520agent", which query decoding
            // brings back to "Lab%20agent"; the test expects "Lab agent", so the endpoint must
            // unescape the name a second time.
            await app.Get("/cmd/createAgent?name=" + Uri.EscapeDataString("Lab%20agent"));
            Assert.True(await hub.InvokeAsync<bool>("GetDisplayCloudConnectPage"));
            var agent = await Agent(app);
            var uid = Property(agent, "UniqueID").GetString();
            Assert.Equal("Lab agent", Property(agent, "Name").GetString());
            Assert.True(Property(agent, "IsOnline").GetBoolean());
            // The key must equal the one the engine's agent hub holds, while the download link
            // only needs to end with the agent's config link ID.
            Assert.Equal(app.Engine.AgentHub.Find(uid).SecurityKey, Property(agent, "SecurityKey").GetString());
            Assert.EndsWith(app.Engine.AgentHub.Find(uid).ConfigLinkID, await app.Get("/cmd/download-link/" + uid));

            // Hub arguments are not URL-decoded, so the escaped "Büro 2/3" arrives as escaped text
            // and the expected name shows the method unescapes it.
            await hub.InvokeAsync("UpdateSentinelName", uid, Uri.EscapeDataString("Büro 2/3"));
            Assert.Equal("Büro 2/3", Property(await Agent(app), "Name").GetString());

            // The agent is chosen by its numeric ID, not the UniqueID string; the response body is
            // the session ID used below to look up the collector.
            var session = await app.Get("/cmd/newtarget?target=127.0.0.1&traceInterval=200&agentID=" + Property(agent, "ID").GetInt64());
            // While the session has no collector yet, ?. yields null and the comparison gives
            // false, so the wait keeps polling instead of throwing until more than one sample
            // exists.
            await WebApp.Until(() => app.Collector(session)?.GetSampleCount() > 1);
            Assert.Equal(uid, app.Collector(session).SentinelID);
            Assert.NotEmpty(app.Collector(session).GetRoute());
            agent = await Agent(app);
            // The single trace must count both as open and in the agent's total.
            Assert.Equal(1, Property(agent, "OpenSessions").GetInt32());
            Assert.Equal(1, Property(agent, "TotalSessions").GetInt32());

            // A forced reconnect must raise the engine's connection count for the agent to 2 and
            // leave it online.
            await app.Get("/cmd/forceReconnect?sentinelId=" + uid);
            Assert.Equal(2, app.Engine.AgentHub.Find(uid).Connections);
            Assert.True(Property(await Agent(app), "IsOnline").GetBoolean());

            // Deleting the agent must also end its trace: the agent list is empty and the
            // collector lookup gives null.
            await app.Get("/cmd/deleteAgent?shouldUninstall=true&sentinelId=" + uid);
            Assert.Empty((await app.GetJson("/cmd/getagentlist")).EnumerateArray());
            Assert.Null(app.Collector(session));
        }

        /// <summary>
        /// No agent with ID 9 exists in a fresh app, so each route must answer 404.
        /// </summary>
        [Theory]
        [InlineData("/cmd/deleteAgent?shouldUninstall=false&sentinelId=9")]
        [InlineData("/cmd/forceReconnect?sentinelId=9")]
        [InlineData("/cmd/download-link/9")]
        [InlineData("/cmd/updateSentinelName?agentId=9&newName=x")]
        [InlineData("/cmd/newtarget?target=127.0.0.1&agentID=9")]
        public async Task AnUnknownAgentIsNotFound(string url)
        {
            using var app = new WebApp();
            Assert.Equal(HttpStatusCode.NotFound, (await app.Send(HttpMethod.Get, url)).Status);
        }

        [Fact]
        public async Task EntitlementIsUnpaidWithTheRealRunningCountAndTicketsAreWritten()
        {
            using var app = new WebApp();
            // A fresh app reports zero entitled and zero active traces.
            var usage = await app.GetJson("/cmd/cloudconnect-entitlement");
            Assert.Equal(0, Property(usage, "EntitledTraces").GetInt32());
            Assert.Equal(0, Property(usage, "ActiveTraces").GetInt32());

            // Two traces start, one through the agent and one without agentID; the later
            // ActiveTraces of 1 shows that only one of them is counted as active.
            var agent = await app.Engine.CreateSentinel("a");
            await app.Get("/cmd/newtarget?target=127.0.0.1&agentID=" + agent.ID);
            await app.Get("/cmd/newtarget?target=127.0.0.1");
            // The entitlement is set after the traces start; the hub then reports 5 entitled
            // alongside the active count.
            app.Engine.AgentHub.SetEntitlement(5);
            await using var hub = await app.Hub();
            usage = await hub.InvokeAsync<JsonElement>("GetEntitledAndRunningSessionCountForMagnetosAccount");
            Assert.Equal(5, Property(usage, "EntitledTraces").GetInt32());
            Assert.Equal(1, Property(usage, "ActiveTraces").GetInt32());

            // The body is a JSON string literal holding the client log and is sent to both ticket
            // routes.
            var log = new StringContent("\"client log\"", Encoding.UTF8, "application/json");
            (await app.Post("/cmd/sendsupportticket?name=Ann&email=ann@test&problemStatement=slow", log)).EnsureSuccessStatusCode();
            (await app.Post("/cmd/cloudconnect-agent-get-support?id=" + agent.ID + "&name=Bob&email=b@test&problemStatement=down", log)).EnsureSuccessStatusCode();
            await hub.InvokeAsync("SendSupportTicket", "Cy", "c@test", "lost", "hub log");
            // Three ticket files are expected: one from each HTTP route and one from the hub call,
            // found in the data folder's tickets directory.
            var tickets = Directory.GetFiles(Path.Combine(app.DataFolder, "tickets")).Select(File.ReadAllText).ToList();
            Assert.Equal(3, tickets.Count);
            Assert.Contains(tickets, t => t.Contains("Ann") && t.Contains("slow") && t.Contains("client log"));
            Assert.Contains(tickets, t => t.Contains("Cy") && t.Contains("hub log"));
            // The agent support route must also deliver a SendSupportTicket message to the agent
            // itself.
            Assert.Contains("SendSupportTicket", app.Engine.AgentHub.Find(agent.UniqueID).Messages);
        }

        [Fact]
        public async Task SidekickFindsTracesAndSharesItsTargets()
        {
            using var baseApp = new WebApp();
            // WithWebHostBuilder gives a derived factory with one sidekick target, sidekick.test,
            // and a RunSeconds setting of 2; both factories are disposed by their using
            // statements.
            using var app = baseApp.WithWebHostBuilder(b => b.UseSetting("Sidekick:Targets:0", "sidekick.test").UseSetting("Sidekick:RunSeconds", "2"));
            var client = app.CreateClient();
            async Task<JsonElement> State() => JsonDocument.Parse(await client.GetStringAsync("/api/Sidekick/SidekickState")).RootElement;
            // Stages are compared as ints because the JSON carries the enum's number, and the
            // stage must be Uninitialized before discovery starts.
            Assert.Equal((int)SidekickStage.Uninitialized, Property(await State(), "Stage").GetInt32());

            // StartDiscovery answers with the literal text true.
            Assert.Equal("true", await client.GetStringAsync("/api/Sidekick/StartDiscovery"));
            var stages = new List<int>();
            // Each poll records the stage and stops once it reaches Done, with 30 passed to Until.
            // State().Result blocks because the predicate is synchronous. Keeping every stage lets
            // the next line check that Running was seen at least once.
            await WebApp.Until(() => { stages.Add(Property(State().Result, "Stage").GetInt32()); return stages[^1] == (int)SidekickStage.Done; }, 30);
            Assert.Contains((int)SidekickStage.Running, stages);

            var exports = JsonDocument.Parse(await client.GetStringAsync("/api/Sidekick/GetShareUrlsForSidekickTargets")).RootElement.EnumerateArray().ToList();
            // There must be exactly one share export for each target the sidekick state lists.
            Assert.Equal(Property(await State(), "Targets").GetArrayLength(), exports.Count);
            var export = exports.Single(e => Property(Property(e, "TargetDefinition"), "Name").GetString() == "sidekick.test");
            var target = Property(export, "TargetDefinition");
            var collector = app.Services.GetRequiredService<SelfHostedPingServerService>().GetCollectorByID(Property(target, "SessionID").GetString());
            Assert.Equal("127.0.0.1", Property(target, "TraceTarget").GetString());
            Assert.True(collector.GetSampleCount() > 0);

            // The share URL path ends in the live-share ID and then the password: for /s/ID/PW,
            // parts[^2] is ID and parts[^1] is PW. The live-share record must hold that password
            // and the target's summary ID.
            var parts = new Uri(Property(export, "ShareUrl").GetString()).AbsolutePath.Split('/');
            var link = JsonDocument.Parse(await client.GetStringAsync("/api/liveshare/" + parts[^2])).RootElement;
            Assert.Equal(parts[^1], Property(link, "SecurePW").GetString());
            Assert.Equal(Property(target, "SummaryID").GetString(), Property(link, "SummaryID").GetString());
        }

        [Fact]
        public async Task TheStartLogsTheRenewalsOutcome()
        {
            var logs = new Logs();
            using var baseApp = new WebApp();
            // The capturing provider is added to the derived host, so the renewal hook resolved
            // from it logs into logs.
            using var app = baseApp.WithWebHostBuilder(b => b.ConfigureLogging(l => l.AddProvider(logs)));
            var hook = app.Services.GetRequiredService<ICertificateRenewalLifecycleHook>();
            // All four hook stages run, but only the success and the exception are expected to
            // log: one Information entry, then one Error entry carrying the exception message.
            await hook.OnStartAsync();
            await hook.OnRenewalSucceededAsync();
            await hook.OnExceptionAsync(new InvalidOperationException("order refused"));
            await hook.OnStopAsync();
            var renewal = logs.Lines.Where(l => l.Category.EndsWith("CertificateRenewalHook")).ToList();
            Assert.Equal(2, renewal.Count);
            Assert.Equal(LogLevel.Information, renewal[0].Level);
            Assert.Equal(LogLevel.Error, renewal[1].Level);
            Assert.Contains("order refused", renewal[1].Text);
        }

        /// <summary>
        /// A logging provider that gathers the entries from all of its loggers into one shared
        /// list; every level is enabled and scopes are not tracked.
        /// </summary>
        sealed class Logs : ILoggerProvider
        {
            public readonly List<(string Category, LogLevel Level, string Text)> Lines = new List<(string, LogLevel, string)>();

            public ILogger CreateLogger(string categoryName) => new Logger(this, categoryName);

            public void Dispose() { }

            sealed class Logger : ILogger
            {
                readonly Logs _logs;
                readonly string _category;

                public Logger(Logs logs, string category) { _logs = logs; _category = category; }

                public IDisposable BeginScope<TState>(TState state) => null;

                public bool IsEnabled(LogLevel logLevel) => true;

                public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
                {
                    // Lines is locked because several loggers may write to the shared list at the
                    // same time.
                    lock (_logs.Lines)
                        _logs.Lines.Add((_category, logLevel, formatter(state, exception)));
                }
            }
        }
    }
}
