/*
 * End-to-end tests of the web host through its HTTP routes under /cmd and /api and its SignalR
 * hub. Each test makes its own WebApp, or an IdentityApp when sign-in and user rights matter, so
 * no state crosses tests. Most tests start a loopback trace with `Trace`, act through HTTP or hub
 * calls, and then check the engine's state directly through `Collector` and `Engine`. Tests that
 * expect broadcasts register their handlers before the action and wait with `Until`, because
 * messages arrive asynchronously. Handlers run off the test thread, so shared lists are locked and
 * counters use Interlocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Seldevel.Controller;
using SelfHostedWebAPI;
using SelfHostedWebAPI.Identity;
using SelfHostedWebAPI.Services;
using SharedWebAPI.Hubs;
using StringStore;
using Tests.Identity;
using Xunit;

namespace Tests.Web
{
    public class WebTests
    {
        /// <summary>
        /// Property names are matched case-insensitively so the tests do not depend on the
        /// serializer's casing. A missing property throws.
        /// </summary>
        static JsonElement Property(JsonElement e, string name) =>
            e.EnumerateObject().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;

        /// <summary>
        /// Builds the web id of one host (host 1 by default) of a session, the form that routes
        /// taking a host rather than a session expect.
        /// </summary>
        static string Host(string id, int host = 1) => new SessionIdHolder(id, host).ToSessionWebId();

        static JsonElement[] Summaries(JsonElement list) => list.EnumerateArray().ToArray();

        [Fact]
        public async Task StartCreatesDatabaseSchemesAndPolicies()
        {
            using var app = new WebApp();
            // A fresh start already has an all-targets summary and creates its identity database
            // in the data folder.
            var summaries = await app.GetJson("/cmd/getsummaries");
            Assert.Contains(Summaries(summaries), s => Property(s, "IsAllTargets").GetBoolean());
            Assert.True(File.Exists(Path.Combine(app.DataFolder, IdentitySetup.DatabaseFileName)));

            var schemes = (await app.Services.GetRequiredService<IAuthenticationSchemeProvider>().GetAllSchemesAsync()).Select(s => s.Name).ToList();
            Assert.Contains(IdentityConstants.ApplicationScheme, schemes);
            Assert.Contains(Consts.CommandLineAccessAuthentication, schemes);
            Assert.Contains(Consts.SharedAccessAuthentication, schemes);

            var policies = app.Services.GetRequiredService<IAuthorizationPolicyProvider>();
            // Collects every distinct policy name used on an AuthorizeAttribute of any type or
            // method in the hub and program assemblies. Each name must resolve, so a policy named
            // on an attribute but never registered fails here.
            var named = new[] { typeof(MainHub).Assembly, typeof(Program).Assembly }.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetCustomAttributes<AuthorizeAttribute>().Concat(t.GetMethods().SelectMany(m => m.GetCustomAttributes<AuthorizeAttribute>())))
                .Select(a => a.Policy).Where(p => p != null).Distinct().ToList();
            // Guards against a vacuous pass: if reflection found no policies, the loop below would
            // check nothing.
            Assert.NotEmpty(named);
            foreach (var name in named)
                Assert.NotNull(await policies.GetPolicyAsync(name));
        }

        [Fact]
        public async Task TracesArePausedResumedChangedResetAndClosed()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            var collector = app.Collector(id);
            Assert.Equal("127.0.0.1", collector.TargetHost.IPAddress.ToString());

            // Each route acts on the existing collector object, so its status and settings can be
            // read from the same reference afterwards.
            await app.Get($"/cmd/stoptrace?ID={id}");
            Assert.Equal(CollectorStatus.Paused, collector.GetStatus());
            await app.Get($"/cmd/resumetrace?ID={id}");
            Assert.Equal(CollectorStatus.Running, collector.GetStatus());
            await app.Get($"/cmd/finalHop?Ids={id}");
            // The switch to final-hop-only is waited for rather than asserted at once.
            await WebApp.Until(() => collector.IsFinalHopOnly());
            await app.Get($"/cmd/updateTraceInterval?webId={id}&traceIntervalInMS=300");
            Assert.Equal(TimeSpan.FromMilliseconds(300), collector.GetTraceInterval());
            await app.Get($"/cmd/updateConfigurationId?webId={id}&configId={app.Engine.GetDefaultConfigID()}");
            Assert.Equal(app.Engine.GetDefaultConfigID(), await collector.GetConfigurationIDAsync());

            // Reset returns a new web id. The old collector ends closed, and the new one keeps the
            // 300 ms interval set above.
            var reset = app.Collector(await app.Get($"/cmd/resettrace?ID={id}"));
            Assert.Equal(CollectorStatus.Closed, collector.GetStatus());
            Assert.Equal(TimeSpan.FromMilliseconds(300), reset.GetTraceInterval());
            await app.Get($"/cmd/close?ID={reset.CollectorID}");
            Assert.Equal(CollectorStatus.Closed, reset.GetStatus());

            await using var hub = await app.Hub();
            // The hub path starts its own trace; ResetAndRestart then closes that collector and
            // returns a running replacement.
            var hubId = await hub.InvokeAsync<string>("StartTrace", "127.0.0.1", null, 200, null);
            await hub.InvokeAsync("TraceFinalHopOnly", new[] { hubId });
            var hubCollector = app.Collector(hubId);
            Assert.True(hubCollector.IsFinalHopOnly());
            var restarted = await hub.InvokeAsync<string>("ResetAndRestart", hubId);
            Assert.Equal(CollectorStatus.Closed, hubCollector.GetStatus());
            Assert.Equal(CollectorStatus.Running, app.Collector(restarted).GetStatus());
        }

        [Fact]
        public async Task SummariesHoldTheirHosts()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            var summary = await app.GetJson("/cmd/newsummary?name=first");
            var summaryId = Property(summary, "UniqueID").GetString();
            // Blocks on the request inside a local function. SingleOrDefault yields a default
            // JsonElement once the summary is gone, whose ValueKind is Undefined, which is what
            // the check after closing relies on.
            JsonElement Find() => Summaries(app.GetJson("/cmd/getsummaries").Result).SingleOrDefault(s => Property(s, "UniqueID").GetString() == summaryId);

            // addhost takes the session id, while removefromsummary below takes the escaped web id
            // of host 1.
            await app.Get($"/cmd/addhost?host={id}&ID={summaryId}");
            Assert.Equal(1, Property(Find(), "TargetCount").GetInt32());
            await app.Get($"/cmd/renamesummary?name=second&ID={summaryId}");
            Assert.Equal("second", Property(Find(), "Name").GetString());
            await app.Get($"/cmd/removefromsummary?host={Uri.EscapeDataString(Host(id))}&ID={summaryId}");
            Assert.Equal(0, Property(Find(), "TargetCount").GetInt32());
            await app.Get($"/cmd/closesummary?ID={summaryId}");
            Assert.Equal(JsonValueKind.Undefined, Find().ValueKind);
            var withHost = Property(await app.GetJson($"/cmd/newsummary?name=third&addhost={id}"), "UniqueID").GetString();
            Assert.Equal(1, Property(Summaries(await app.GetJson("/cmd/getsummaries")).Single(s => Property(s, "UniqueID").GetString() == withHost), "TargetCount").GetInt32());
            // createsummary takes no name and produces a summary named "Default".
            await app.Get("/cmd/createsummary");
            Assert.Contains(Summaries(await app.GetJson("/cmd/getsummaries")), s => Property(s, "Name").GetString() == "Default");

            await using var hub = await app.Hub();
            var hubSummary = await hub.InvokeAsync<string>("CreateSummary", "hub");
            await hub.InvokeAsync("RegisterForChangesToSummary", hubSummary);
            await hub.InvokeAsync("AddToSummary", hubSummary, id);
            // The hub's summary id is a string-table prefix followed by an encoded id; stripping
            // the prefix and decoding gives the engine's unique id.
            var summaryOfEngine = app.Engine.FindSummaryByUniqueID(IdCodec.Decode(hubSummary.Substring(StringTable.GetString27().Length)));
            Assert.Single(summaryOfEngine.Items);
            var collector = app.Collector(id);
            // Restarting for a summary closes the original collector, as a plain reset does.
            await hub.InvokeAsync("ResetAndRestartForSummary", new[] { id }, hubSummary);
            Assert.Equal(CollectorStatus.Closed, collector.GetStatus());
        }

        [Fact]
        public async Task TraceDataComesFromTheTrace()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            // The window runs from five minutes back to one minute ahead, so every sample of the
            // new trace falls inside it.
            var end = DateTime.Now.AddMinutes(1);
            var start = DateTime.Now.AddMinutes(-5);

            // With 60-second buckets and jitter requested, at least one bucket must hold latency
            // samples.
            var buckets = await app.GetJson($"/api/data/DataPointBuckets?targetId={Uri.EscapeDataString(Host(id))}&startTime={WebApp.QueryTime(start)}&endTime={WebApp.QueryTime(end)}&periodSeconds=60&includeJitter=true");
            Assert.Contains(Property(buckets, "Points").EnumerateArray(), b => Property(b, "LatencyCount").GetInt32() > 0);
            Assert.NotEmpty((await app.GetJson($"/api/data/ColumnDefs?uniqueID={id}")).EnumerateArray());
            Assert.Contains("127.0.0.1", await app.Get("/api/data/GetDefaultTraceHistory"));
            // The request list is bound from indexed query keys such as requests[0].ID. listType=1
            // yields one row, for the target at 127.0.0.1.
            var httpRows = await app.GetJson($"/api/data/TraceGraphRows?requests[0].ID={Uri.EscapeDataString(Host(id))}&requests[0].Start={WebApp.QueryTime(start)}&requests[0].End={WebApp.QueryTime(end)}&listType=1&uniqueID={id}");
            var row = Assert.Single(Property(httpRows, "Rows").EnumerateArray());
            Assert.Equal("127.0.0.1", Property(Property(row, "Values"), "IPAddress").GetString());
            Assert.True(Property(Property(row, "Values"), "Count").GetDouble() > 0);

            await using var hub = await app.Hub();
            var rows = await hub.InvokeAsync<JsonElement>("TraceGraphRows", new[] { new { ID = "", Start = start, End = end } }, new string[0], 1, id);
            Assert.Single(Property(rows, "Rows").EnumerateArray());
            Assert.NotEmpty((await hub.InvokeAsync<JsonElement[]>("ColumnDefs", id)));
            var display = await hub.InvokeAsync<JsonElement>("DisplaySettings", (string)null);
            // The bad threshold must not be below the warning threshold.
            Assert.True(Property(display, "Bad").GetDouble() >= Property(display, "Warn").GetDouble());
            Assert.False(await hub.InvokeAsync<bool>("GetIsMagneto"));
            await hub.InvokeAsync("ReresolveHost", Host(id));
            // The custom value is stored on the collector's target host and is read back from the
            // engine.
            await hub.InvokeAsync("UpdateHostValue", Host(id), "site", "lab");
            Assert.Equal("lab", app.Collector(id).TargetHost.CustomValues["site"]);
        }

        [Fact]
        public async Task SessionFileExportsAndImports()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            // Pausing stops new samples, so the exported file and the later comparison see the
            // same sample count.
            app.Collector(id).Pause();
            var file = await app.GetBytes($"/api/data/DownloadPP2File?ID={id}");
            Assert.NotEmpty(file);

            var form = new MultipartFormDataContent { { new ByteArrayContent(file), "file", "trace.pp2" } };
            var answer = await app.Post("/api/data/ImportPP2File", form);
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            // The import adds a second collector; it is the one whose id differs from the
            // original.
            var copy = ((PingServer)app.Engine.GetPingServer()).GetCollectors().Single(c => c.CollectorID != id);
            Assert.Equal(app.Collector(id).GetSampleCount(), copy.GetSampleCount());
            Assert.Equal("127.0.0.1", copy.TargetHost.IPAddress.ToString());
        }

        [Fact]
        public async Task CommentsAreKeptAndAnnounced()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            await using var hub = await app.Hub();
            var changes = new List<string>();
            // The handler is registered before subscribing so no announcement is missed, and the
            // list is locked because handlers run on another thread.
            hub.On<string, DateTime, string>(SignalRRegistrationConstants.COMMENT_CHANGED_MESSAGE, (session, at, change) => { lock (changes) changes.Add(change); });
            await hub.InvokeAsync("RegisterForComments", id);

            var now = DateTime.Now;
            var created = JsonDocument.Parse(await app.Call(HttpMethod.Put, "/cmd/createcomment",
                new { SessionWebID = id, Text = "first", StartTime = now.AddMinutes(-1), EndTime = now, CreatedAt = now, Type = "note", Role = "user" })).RootElement;
            // The id returned on creation is what the update and delete calls address.
            var commentId = Property(created, "CommentID").GetInt64();
            var range = $"startDate={WebApp.QueryTime(now.AddHours(-1))}&endDate={WebApp.QueryTime(now.AddHours(1))}";
            Assert.Contains("first", await app.Get($"/cmd/getcomments?sessionWebId={id}&{range}"));

            await app.Call(HttpMethod.Patch, "/cmd/updatecomment",
                new { SessionWebID = id, CommentID = commentId, Text = "second", StartTime = now.AddMinutes(-1), EndTime = now, CreatedAt = now, Type = "note", Role = "user" });
            var listed = await hub.InvokeAsync<JsonElement[]>("GetComments", id, now.AddHours(-1), now.AddHours(1));
            Assert.Equal("second", Property(Assert.Single(listed), "Text").GetString());

            await app.Call(HttpMethod.Delete, $"/cmd/deletecomment?sessionWebId={id}&commentId={commentId}");
            Assert.DoesNotContain("second", await app.Get($"/cmd/getcomments?sessionWebId={id}&{range}"));
            // Create, update and delete each announce one change, so exactly three are awaited.
            await WebApp.Until(() => { lock (changes) return changes.Count == 3; });
        }

        [Fact]
        public async Task StoredSessionsAreListedOpenedAndDeleted()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            // Closing stores the session, which must then appear in the stored session list.
            await app.Get($"/cmd/close?ID={id}");
            var listed = await app.GetJson("/api/Sessions");
            Assert.Contains(listed.EnumerateArray(), s => s.ToString().Contains(id));

            await using var hub = await app.Hub();
            Assert.True(await hub.InvokeAsync<long>("GetSampleCountForSession", id, 0) > 1);
            Assert.Equal(listed.GetArrayLength(), (await hub.InvokeAsync<JsonElement[]>("GetSessionsList")).Length);

            // A PATCH to the root with a list of ids opens those sessions again, and the collector
            // comes back paused.
            await app.Call(HttpMethod.Patch, "/", new[] { id });
            Assert.Equal(CollectorStatus.Paused, app.Collector(id).GetStatus());
            // Command type 1 deletes the listed sessions: the session leaves the list and the
            // engine no longer finds its collector.
            await app.Call(HttpMethod.Patch, "/PerformSessionListCommand", new { Type = 1, IDs = new[] { id } });
            Assert.DoesNotContain(id, await app.Get("/api/Sessions"));
            Assert.Null(app.Collector(id));
        }

        [Fact]
        public async Task InsightsRunEveryTestAndReportProgress()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            var range = await app.GetJson($"/api/data/GetWisdomDefaultTimeRange?id={id}&periodMinutes=5");
            Assert.True(Property(range, "End").GetDateTime() > Property(range, "Start").GetDateTime());

            await using var hub = await app.Hub();
            var progress = 0;
            // Each progress message is counted; the handler runs off the test thread, hence
            // Interlocked.
            hub.On<JsonElement>(SignalRRegistrationConstants.WISDOM_TEST_PROGRESS_UPDATED_MESSAGE, _ => System.Threading.Interlocked.Increment(ref progress));
            await hub.InvokeAsync("RegisterForWisdom", id);
            var insight = await app.GetJson($"/api/data/RunTargetWisdomTests?id={id}&startTime={WebApp.QueryTime(DateTime.Now.AddMinutes(-5))}&endTime={WebApp.QueryTime(DateTime.Now.AddMinutes(1))}&includeDetails=true");
            // The result count is the length of the first array in the response. At least 15 are
            // expected, the number of rules the insight tests check on a clean trace.
            var results = insight.EnumerateObject().First(p => p.Value.ValueKind == JsonValueKind.Array).Value.GetArrayLength();
            Assert.True(results >= 15);
            // One progress message is expected per result.
            await WebApp.Until(() => progress == results);
        }

        [Fact]
        public async Task ClientsHearOfTheirGroups()
        {
            using var app = new WebApp();
            var id = await app.Trace();
            await using var hub = await app.Hub();
            var hops = new List<string>();
            hub.On<string, DateTime>(SignalRRegistrationConstants.COLLECTOR_TRACEHOP_MESSAGE, (session, at) => { lock (hops) hops.Add(session); });
            var summaryHops = 0;
            hub.On<string, string, DateTime>(SignalRRegistrationConstants.SUMMARY_TRACEHOP_MESSAGE, (s, session, at) => System.Threading.Interlocked.Increment(ref summaryHops));
            var summaryChanges = 0;
            hub.On<string>(SignalRRegistrationConstants.SUMMARY_CHANGED_MESSAGE, s => System.Threading.Interlocked.Increment(ref summaryChanges));

            // Session start values are set before any registration.
            await hub.InvokeAsync("SetSessionStartValues", new Dictionary<string, string> { ["page"] = "trace" });
            await hub.InvokeAsync("RegisterForNewSamples", id);
            await WebApp.Until(() => { lock (hops) return hops.Count > 0; });
            // Only this session's trace hops reach this client.
            Assert.All(hops, h => Assert.Equal(id, h));

            // The all-targets summary exists from start, so it announces trace hops of the running
            // trace without any host being added.
            var allTargets = Property(Summaries(await app.GetJson("/cmd/getsummaries")).First(s => Property(s, "IsAllTargets").GetBoolean()), "UniqueID").GetString();
            await hub.InvokeAsync("RegisterForChangesToSummary", allTargets);
            await WebApp.Until(() => summaryHops > 0);
            var summaryId = await hub.InvokeAsync<string>("CreateSummary", "watched");
            await hub.InvokeAsync("AddToSummary", summaryId, id);
            // Adding a host to a summary announces a summary change to this registered client.
            await WebApp.Until(() => summaryChanges > 0);

            await hub.InvokeAsync("UnregisterForNewSamples", id);
            await hub.InvokeAsync("UnregisterForChangesToSummary", allTargets);
        }

        [Fact]
        public async Task SavedSettingsUserEditsAndAgentChangesAreAnnounced()
        {
            using var app = new IdentityApp(true);
            await app.AddUser("admin", "Secret1!");
            var bob = await app.AddUser("bob", "Secret1!");
            var admin = app.CreateClient();
            Assert.Equal(HttpStatusCode.OK, (await IdentityApp.Login(admin, "admin", "Secret1!")).Status);
            // Cookie handling is off for this login so the Set-Cookie headers stay readable
            // instead of being consumed by the client.
            var bobsLogin = await app.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false })
                .PostAsJsonAsync("/api/account/login", new { Username = "bob", Password = "Secret1!" });
            // Each Set-Cookie header is cut at its first ';' to its name=value pair, and the pairs
            // are joined into one Cookie header, signing the hub in as the second user.
            await using var hub = await WebApp.Hub(app.Server, string.Join("; ", bobsLogin.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0])));
            var heard = new List<string>();
            foreach (var message in new[] { SignalRRegistrationConstants.SETTINGS_CHANGED_MESSAGE, SignalRRegistrationConstants.USER_UPDATED_MESSAGE, SignalRRegistrationConstants.CLOUD_ACCOUNT_CHANGED_MESSAGE })
                hub.On(message, () => { lock (heard) heard.Add(message); });
            int Heard(string message) { lock (heard) return heard.Count(m => m == message); }

            // Saving an empty change list still announces a settings change.
            await IdentityApp.Json(admin, HttpMethod.Post, "/api/Settings/savesettings", new { Changes = new object[0] });
            await WebApp.Until(() => Heard(SignalRRegistrationConstants.SETTINGS_CHANGED_MESSAGE) == 1);
            // The admin's edit of the second user is announced to that user's hub connection.
            await IdentityApp.Json(admin, HttpMethod.Patch, "/api/user/" + bob.Id, new { UserName = "bob", Email = "bob@example.net" });
            await WebApp.Until(() => Heard(SignalRRegistrationConstants.USER_UPDATED_MESSAGE) == 1);
            await IdentityApp.Json(admin, HttpMethod.Get, "/cmd/createAgent?name=office");
            await IdentityApp.Json(admin, HttpMethod.Get, "/cmd/deleteAgent?sentinelId=1&shouldUninstall=false");
            // Creating and then deleting an agent each announce one account change, so two are
            // awaited.
            await WebApp.Until(() => Heard(SignalRRegistrationConstants.CLOUD_ACCOUNT_CHANGED_MESSAGE) == 2);
        }

        [Fact]
        public async Task AUserWithoutRightsDeletesNoAgentOrSessionAndAddsNoTraceOfOthers()
        {
            using var app = new IdentityApp(true);
            await app.AddUser("admin", "Secret1!");
            await app.AddUser("bob", "Secret1!");
            var admin = app.CreateClient();
            await IdentityApp.Login(admin, "admin", "Secret1!");
            var bob = app.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false });
            // As in the test above, the sign-in cookie is rebuilt by hand; here it is also added
            // to every HTTP request of this client.
            var cookie = string.Join("; ", (await bob.PostAsJsonAsync("/api/account/login", new { Username = "bob", Password = "Secret1!" })).Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));
            bob.DefaultRequestHeaders.Add("Cookie", cookie);
            await using var hub = await WebApp.Hub(app.Server, cookie);

            await IdentityApp.Json(admin, HttpMethod.Get, "/cmd/createAgent?name=office");
            // Without rights, deleting an agent is refused over HTTP with 403 and over the hub
            // with a HubException, and the admin still lists exactly one agent.
            Assert.Equal(HttpStatusCode.Forbidden, (await IdentityApp.Send(bob, HttpMethod.Get, "/cmd/deleteAgent?sentinelId=1&shouldUninstall=false")).Status);
            await Assert.ThrowsAsync<Microsoft.AspNetCore.SignalR.HubException>(() => hub.InvokeAsync("DeleteAgent", "1", false));
            Assert.Single((await IdentityApp.Json(admin, HttpMethod.Get, "/cmd/getagentlist")).EnumerateArray());

            var trace = (await IdentityApp.Send(admin, HttpMethod.Get, "/cmd/newtarget?target=127.0.0.1")).Body;
            await hub.InvokeAsync("SetSessionStartValues", new Dictionary<string, string> { ["SessionManagement"] = "yes" });
            // Deleting another user's session through the hub throws, and the session stays listed
            // for the admin.
            await Assert.ThrowsAsync<Microsoft.AspNetCore.SignalR.HubException>(() => hub.InvokeAsync("PerformSessionListCommand", new { Type = 1, IDs = new[] { trace } }));
            Assert.Contains(trace, (await IdentityApp.Send(admin, HttpMethod.Get, "/api/Sessions")).Body);

            var bobs = await hub.InvokeAsync<string>("CreateSummary", "bob's");
            await hub.InvokeAsync("AddToSummary", bobs, trace);
            // Adding a trace the user has no rights to leaves the summary's count at zero rather
            // than failing.
            Assert.Equal(0, Property(Summaries(await IdentityApp.Json(admin, HttpMethod.Get, "/cmd/getsummaries")).Single(s => Property(s, "UniqueID").GetString() == bobs), "TargetCount").GetInt32());
        }

        [Fact]
        public async Task FeedbackAnswersWithTheServersOwnError()
        {
            using var app = new WebApp();
            // An empty feedback body yields 500 with the string-table message as the whole body.
            var (status, body) = await app.Send(HttpMethod.Post, "/api/data/AddFeedback", new { });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal(StringTable.GetString28(), body);
        }

        [Fact]
        public async Task BadIdsGetTheCodesOwnErrors()
        {
            using var app = new WebApp();
            // Each error body is built from string-table pieces around the rejected value, so the
            // assertions rebuild it from the same pieces.
            Assert.Equal((HttpStatusCode.InternalServerError, StringTable.GetString109() + "nope" + StringTable.GetString42()), await app.Send(HttpMethod.Get, "/cmd/stoptrace?ID=nope"));
            Assert.Equal((HttpStatusCode.InternalServerError, StringTable.GetString96() + "nope" + StringTable.GetString42()), await app.Send(HttpMethod.Get, "/cmd/resettrace?ID=nope"));
            Assert.Equal((HttpStatusCode.InternalServerError, StringTable.GetString79()), await app.Send(HttpMethod.Get, "/api/data/DataPointBuckets?targetId=nope&periodSeconds=1"));
            Assert.Equal((HttpStatusCode.InternalServerError, StringTable.GetString91() + "0.0.0.0" + StringTable.GetString92()), await app.Send(HttpMethod.Get, "/cmd/newtarget?target=0.0.0.0"));
            // A summary id with the right prefix but an unknown encoded part yields 404, and an
            // unknown link id with listType 2 yields 403.
            Assert.Equal(HttpStatusCode.NotFound, (await app.Send(HttpMethod.Get, "/cmd/renamesummary?name=x&ID=" + StringTable.GetString27() + "bm9uZQ")).Status);
            Assert.Equal(HttpStatusCode.Forbidden, (await app.Send(HttpMethod.Get, "/api/data/TraceGraphRows?listType=2&uniqueID=" + Uri.EscapeDataString("no/link"))).Status);
        }
    }
}
