/*
 * Drives the user, account and live-share endpoints of IdentityApp end to end over HTTP, and calls
 * the UserManager summary-access extensions directly. With sign-in off, tests call user management
 * anonymously; with sign-in on, they add users through AddUser and log in, and the client keeps
 * the auth cookie between calls. Live-share tests create links as the signed-in root user, then
 * browse with a separate client that carries the link's "shareId/securePW" cookie. Each test
 * builds and disposes its own IdentityApp, so no users or links carry over between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using SelfHostedWebAPI.Identity;
using SharedWebAPI.Models;
using Xunit;
using S = System.Net.HttpStatusCode;
using static SelfHostedWebAPI.Services.SelfHostedDataService;
using static Tests.Identity.IdentityApp;

namespace Tests.Identity
{
    public class IdentityTests
    {
        /// <summary>
        /// These short names keep the long request lines readable.
        /// </summary>
        static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put, Patch = HttpMethod.Patch, Delete = HttpMethod.Delete;

        /// <summary>
        /// Turns a user's JSON "claims" array into plain strings for comparison with an expected
        /// array.
        /// </summary>
        static string[] Claims(JsonElement user) => user.GetProperty("claims").EnumerateArray().Select(c => c.GetString()).ToArray();

        [Fact]
        public async Task UsersAreCreatedListedEditedAndDeleted()
        {
            using var app = new IdentityApp(false);
            var client = app.CreateClient();
            var root = await Json(client, Post, "/api/user?password=Secret1!", new { UserName = "admin", Email = "admin@example.org" });
            // The first user created becomes root and receives every defined claim.
            Assert.True(root.GetProperty("isRoot").GetBoolean());
            Assert.Equal(WebClaimDefinition.Definitions.Length, Claims(root).Length);
            var bob = await Json(client, Post, "/api/user?password=Secret1!", new { UserName = "bob", Email = "bob@example.org", Claims = new[] { "TargetManagement", "Unknown" } });
            var id = bob.GetProperty("id").GetString();
            // The unknown claim name is dropped, and only claims the program defines are stored.
            Assert.Equal(new[] { "TargetManagement" }, Claims(bob));
            // The route is used as the program declares it, with "api/roles" nested under
            // /api/user.
            Assert.Contains("UserManagement", (await Json(client, Get, "/api/user/api/roles")).EnumerateArray().Select(r => r.GetProperty("storageString").GetString()));

            var edited = await Json(client, Patch, "/api/user/" + id, new { UserName = "robert", Email = "rob@example.org", Claims = new[] { "SummaryManagement" } });
            // PATCH replaces the claim list rather than merging it, so TargetManagement is gone.
            Assert.Equal(new[] { "SummaryManagement" }, Claims(edited));
            Assert.Equal("rob@example.org", (await Json(client, Get, "/api/user/" + id)).GetProperty("email").GetString());

            // A PATCH with only an id query and a JSON string body sets the password, and the
            // endpoint answers true.
            Assert.True((await Json(client, Patch, "/api/user?id=" + id, "Secret2!")).GetBoolean());
            // Logging in with the changed name and the new password proves that both edits were
            // stored.
            Assert.Equal(S.OK, (await Login(client, "robert", "Secret2!")).Status);

            Assert.Equal((S.OK, Messages.EMailSent), await Send(client, Post, "/api/user/SendActivationLink?email=rob@example.org"));
            // The activation mail is written as a file in the data folder's "mail" subfolder;
            // Single also checks that exactly one mail was sent.
            var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(app.DataFolder, "mail")).Single());
            // The link in the mail must carry the user's ID and a code as query values.
            Assert.Contains("userId=" + id + "&code=", mail);
            // An address that belongs to no user gives 404 instead of a silent success.
            Assert.Equal(S.NotFound, (await Send(client, Post, "/api/user/SendActivationLink?email=none@example.org")).Status);

            Assert.Equal((S.OK, Messages.Deleted), await Send(client, Delete, "/api/user/" + id));
            Assert.Equal(S.NotFound, (await Send(client, Get, "/api/user/" + id)).Status);
            // The root user cannot be deleted, and the attempt is answered with 403.
            Assert.Equal(S.Forbidden, (await Send(client, Delete, "/api/user/" + root.GetProperty("id").GetString())).Status);
        }

        [Fact]
        public async Task AUserSignsInReadsItselfChangesItsPasswordAndSignsOut()
        {
            using var app = new IdentityApp(true);
            await app.AddUser("admin", "Secret1!");
            await app.AddUser("bob", "Secret1!", "TargetManagement");
            var client = app.CreateClient();
            // When sign-in is required, an anonymous request gets 401 with the body
            // "unauthenticated".
            Assert.Equal((S.Unauthorized, "unauthenticated"), await Send(client, Get, "/api/account/currentuser"));

            // A wrong password is answered with 401 and the body "login_fail".
            Assert.Equal((S.Unauthorized, "login_fail"), await Login(client, "bob", "wrong"));
            // CreateClient's client stores the sign-in cookie, so the following calls run as bob.
            Assert.Equal(S.OK, (await Login(client, "bob", "Secret1!")).Status);
            var me = await Json(client, Get, "/api/account/currentuser");
            Assert.Equal("bob", me.GetProperty("username").GetString());
            Assert.Equal(new[] { "TargetManagement" }, Claims(me));
            // bob holds only TargetManagement, so listing users is forbidden.
            Assert.Equal(S.Forbidden, (await Send(client, Get, "/api/user")).Status);

            // A wrong current password gives false with status OK, not an error status.
            Assert.False((await Json(client, Post, "/api/account/password?currentPassword=wrong&newPassword=Secret2!")).GetBoolean());
            Assert.True((await Json(client, Post, "/api/account/password?currentPassword=Secret1!&newPassword=Secret2!")).GetBoolean());
            // Changing the password keeps the current sign-in valid.
            Assert.Equal(S.OK, (await Send(client, Get, "/api/account/currentuser")).Status);

            Assert.True((await Json(client, Post, "/api/account/logout")).GetBoolean());
            Assert.Equal(S.Unauthorized, (await Send(client, Get, "/api/account/currentuser")).Status);
            Assert.Equal(S.Unauthorized, (await Login(client, "bob", "Secret1!")).Status);
        }

        /// <summary>
        /// Creates the first user, who therefore becomes root, and returns a client signed in as
        /// that user.
        /// </summary>
        static async Task<HttpClient> SignedInRoot(IdentityApp app)
        {
            await app.AddUser("admin", "Secret1!");
            var client = app.CreateClient();
            Assert.Equal(S.OK, (await Login(client, "admin", "Secret1!")).Status);
            return client;
        }

        /// <summary>
        /// Builds the live-share cookie value as the link's shareId and securePW joined by a slash.
        /// </summary>
        static string Cookie(JsonElement link) => link.GetProperty("shareId").GetString() + "/" + link.GetProperty("securePW").GetString();

        [Fact]
        public async Task LiveShareLinksRoundTripAndTheirCookieShowsOnlyTheirSummary()
        {
            using var app = new IdentityApp(true);
            var client = await SignedInRoot(app);
            var summary = (await Json(client, Get, "/cmd/newsummary?name=shared")).GetProperty("uniqueID").GetString();
            await Json(client, Get, "/cmd/newsummary?name=other");
            Assert.True((await Json(client, Get, "/cmd/getsummaries")).GetArrayLength() > 1);

            var link = await Json(client, Post, "/api/liveshare", new { SummaryID = summary, Description = "first" });
            var shareId = link.GetProperty("shareId").GetString();
            // A second link is made on a different summary ID, so the per-summary query below must
            // filter out one of the two links.
            await Json(client, Post, "/api/liveshare", new { SummaryID = "SUM_other", Description = "second" });
            Assert.Equal(2, (await Json(client, Get, "/api/liveshare")).GetArrayLength());
            Assert.Equal(shareId, (await Json(client, Get, "/api/liveshare/GetLinksForSummary?summaryID=" + summary)).EnumerateArray().Single().GetProperty("shareId").GetString());
            // PUT returns the updated link, and a later GET must return the same edited
            // description.
            Assert.Equal("edited", (await Json(client, Put, "/api/liveshare/" + shareId, new { SummaryID = summary, Description = "edited", Active = true })).GetProperty("description").GetString());
            Assert.Equal("edited", (await Json(client, Get, "/api/liveshare/" + shareId)).GetProperty("description").GetString());
            // History is added by the link's numeric dbId but read back by its shareId.
            await Json(client, Put, "/api/liveshare/AddLinkHistory", new { LinkId = link.GetProperty("dbId").GetInt64(), Action = "viewed", LogText = "seen" });
            Assert.Equal("viewed", (await Json(client, Get, "/api/liveshare/GetHistoryForLink?shareId=" + shareId)).EnumerateArray().Single().GetProperty("action").GetString());

            var browser = app.LiveShareBrowser(Cookie(link));
            // A client with only the link cookie is recognised as a live-share user, without any
            // sign-in.
            Assert.True((await Json(browser, Get, "/api/account/currentuser")).GetProperty("isLiveshare").GetBoolean());
            Assert.Equal(summary, (await Json(browser, Get, "/cmd/getsummaries")).EnumerateArray().Single().GetProperty("uniqueID").GetString());
            // A live-share user may not manage links, so that request is forbidden.
            Assert.Equal(S.Forbidden, (await Send(browser, Get, "/api/liveshare")).Status);

            // DELETE returns the removed link. After that, the link is gone for root (404) and the
            // cookie no longer admits the browser (401).
            Assert.Equal(shareId, (await Json(client, Delete, "/api/liveshare/DeleteLink?shareId=" + shareId)).GetProperty("shareId").GetString());
            Assert.Equal(S.NotFound, (await Send(client, Get, "/api/liveshare/" + shareId)).Status);
            Assert.Equal(S.Unauthorized, (await Send(browser, Get, "/cmd/getsummaries")).Status);
        }

        /// <summary>
        /// The cases are: active with no expiry is admitted; active and expiring in a day is
        /// admitted; active but expired a day ago is refused; inactive with no expiry is refused.
        /// </summary>
        [Theory]
        [InlineData(true, null, true)]
        [InlineData(true, 1, true)]
        [InlineData(true, -1, false)]
        [InlineData(false, null, false)]
        public async Task ALinkLetsItsBrowserInOnlyWhileActiveAndUnexpired(bool active, int? expiresInDays, bool admitted)
        {
            using var app = new IdentityApp(true);
            var client = await SignedInRoot(app);
            var link = await Json(client, Post, "/api/liveshare", new { SummaryID = "SUM_x", Active = active, ExpirationDate = expiresInDays.HasValue ? DateTime.Now.AddDays(expiresInDays.Value) : (DateTime?)null });
            var status = (await Send(app.LiveShareBrowser(Cookie(link)), Get, "/cmd/getsummaries")).Status;
            Assert.Equal(admitted ? S.OK : S.Unauthorized, status);
            // A correct shareId with a wrong password is refused in every case.
            Assert.Equal(S.Unauthorized, (await Send(app.LiveShareBrowser(link.GetProperty("shareId").GetString() + "/wrong"), Get, "/cmd/getsummaries")).Status);
        }

        [Fact]
        public async Task WrongPasswordsLockTheAccountOut()
        {
            using var app = new IdentityApp(true);
            await app.AddUser("bob", "Secret1!");
            var client = app.CreateClient();
            // An unknown user name gets the same "login_fail" as a wrong password.
            Assert.Equal((S.Unauthorized, "login_fail"), await Login(client, "nobody", "Secret1!"));
            // The loop runs for i = 1..4, so it makes four failed attempts.
            for (int i = 1; i < 5; i++)
                Assert.Equal((S.Unauthorized, "login_fail"), await Login(client, "bob", "wrong"));
            // The fifth wrong password locks the account, and the answer changes to
            // "user_locked_message".
            Assert.Equal((S.Unauthorized, "user_locked_message"), await Login(client, "bob", "wrong"));
            // While the account is locked, even the right password is refused.
            Assert.Equal((S.Unauthorized, "user_locked_message"), await Login(client, "bob", "Secret1!"));
        }

        [Fact]
        public async Task UsersAreFilteredByNameOrEMail()
        {
            using var app = new IdentityApp(false);
            await app.AddUser("admin", "Secret1!");
            await app.AddUser("Bob", "Secret1!");
            var client = app.CreateClient();
            // The cases are: "bO" matches the user name Bob regardless of case; an upper-case
            // fragment of bob's e-mail matches by address; an empty filter lists everyone in
            // creation order; a name with no match gives an empty list, which joins to "".
            foreach (var (filter, expected) in new[] { ("bO", "Bob"), ("BOB@EXAMPLE", "Bob"), ("", "admin,Bob"), ("carol", "") })
            {
                // Escaping the filter keeps "@" and the empty filter intact in the query string.
                var users = await Json(client, Get, "/api/user?filter=" + Uri.EscapeDataString(filter));
                Assert.Equal(expected, string.Join(",", users.EnumerateArray().Select(u => u.GetProperty("userName").GetString())));
            }
        }

        [Fact]
        public async Task AUserSeesAllSummariesOnlyWithSummaryManagementOrAsRoot()
        {
            using var app = new IdentityApp(true);
            var root = await app.AddUser("admin", "Secret1!");
            var bob = await app.AddUser("bob", "Secret1!", "TargetManagement");
            var carol = await app.AddUser("carol", "Secret1!", "SummaryManagement");
            using var scope = app.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
            var bobUser = await users.FindByIdAsync(bob.Id);
            // Only bob, who lacks SummaryManagement, gets S1 and S2 added to his summary claim.
            await users.AddIDToUsersSummaryClaim(bobUser, "S1");
            await users.AddIDToUsersSummaryClaim(bobUser, "S2");

            Assert.True((await users.GetUserAccessFilter(bobUser)).HasAccess("S2"));
            // Traced cases: asking for S3 with the list "S3,S1" gives Edit, because the list names
            // S1, which bob holds. Asking for S2, which he holds, with the list "S3" gives
            // ViewOnly. Asking for S3 with the list "S3" gives None.
            Assert.Equal(UserPermissionType.Edit, await users.GetUserPermission(bobUser, "S3", "S3,S1"));
            Assert.Equal(UserPermissionType.ViewOnly, await users.GetUserPermission(bobUser, "S2", "S3"));
            Assert.Equal(UserPermissionType.None, await users.GetUserPermission(bobUser, "S3", "S3"));
            // Root and carol (SummaryManagement) both reach S3, although it was never added to
            // either of them.
            foreach (var id in new[] { root.Id, carol.Id })
                Assert.True((await users.GetUserAccessFilter(await users.FindByIdAsync(id))).HasAccess("S3"));
            // A null user is given a filter that admits nothing.
            Assert.False((await users.GetUserAccessFilter(null)).HasAccess("S1"));
        }
    }
}
