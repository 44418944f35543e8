/*
 * Authenticates browsers that hold a LiveShare cookie made of a share id and a password. The
 * handler reads the cookie through the HTTP context accessor and looks up a matching active,
 * unexpired link in the database. If a link is found, it issues a ticket built on a claim-less
 * LiveShare identity. The link lookup is public, so other code can fetch the same link for the
 * current request.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using Microsoft.AspNetCore.Authentication;
using SharedWebAPI.Models;
using System.Linq;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using StringStore;

namespace SharedWebAPI.Services
{
    public class LiveShareAuthenticationOptions : AuthenticationSchemeOptions
    {
        public LiveShareAuthenticationOptions()
        { }
    }

    /// <summary>
    /// ClaimsIdentity takes its authentication type from this wrapped identity. Its own
    /// IsAuthenticated follows that type, not the IsAuthenticated property here.
    /// </summary>
    class LiveShareIdentity : IIdentity
    {
        // The data service tells a LiveShare browser by this type (StringTable.GetString0), so the
        // two share one key.
        public string AuthenticationType => StringTable.GetString0();
        public string Name => "LiveShare";
        public bool IsAuthenticated { get; set; } = false;
    }

    public class SelfHostedLiveShareAuthenticationHandler : AuthenticationHandler<LiveShareAuthenticationOptions>
    {
        private readonly WebInterfaceContext _dbContext;
        private readonly IUserClaimsPrincipalFactory<ApplicationUser> _claimsPrincipalFactory;
        private readonly IHttpContextAccessor _contextAccessor;

        public SelfHostedLiveShareAuthenticationHandler(IOptionsMonitor<LiveShareAuthenticationOptions> options, ILoggerFactory logger, System.Text.Encodings.Web.UrlEncoder encoder, ISystemClock clock, WebInterfaceContext dbContext, IUserClaimsPrincipalFactory<ApplicationUser> claimsPrincipalFactory, IHttpContextAccessor contextAccessor) : base(options, logger, encoder, clock)
        {
            _dbContext = dbContext;
            _contextAccessor = contextAccessor;
            _claimsPrincipalFactory = claimsPrincipalFactory;
        }

        /// <summary>
        /// Returns null when the cookie is missing, empty or not exactly two slash-separated parts.
        /// It also returns null when no row matches the id and password, or the matching row is
        /// inactive or past its expiration.
        /// </summary>
        public async Task<LiveShareLink> GetCookieLiveShareLinkAsync()
        {
            var cookies = _contextAccessor.HttpContext.Request.Cookies;
            if(!string.IsNullOrEmpty(cookies[StringTable.GetString53()]))
            {
                // For example, "abc/xyz" gives id "abc" and password "xyz". A value of "a/b/c"
                // splits into three parts and is rejected.
                var liveShareElements = cookies[StringTable.GetString53()].Split('/');
                if(liveShareElements.Length==2)
                {
                    var liveShareID = liveShareElements[0];
                    var liveSharePW = liveShareElements[1];
                    // SQLite keeps no time zone: a stored date reads back as local time, as
                    // ToUniversalTime (which the provider cannot translate) took it, so it is
                    // compared with the local time.
                    return await _dbContext.LiveShareLinks.FirstOrDefaultAsync(x=>x.ShareId==liveShareID && x.SecurePW==liveSharePW && x.Active && (x.ExpirationDate == null || x.ExpirationDate.Value >= DateTime.Now));
                }
            }
            return null;
        }

        /// <summary>
        /// There are three outcomes. A valid link succeeds. A cookie that is present but matches no
        /// usable link fails outright, so a stale or tampered cookie is reported instead of
        /// ignored. With no cookie at all, NoResult lets other schemes handle the request.
        /// </summary>
        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var cookies = _contextAccessor.HttpContext.Request.Cookies;
            if(await GetCookieLiveShareLinkAsync() != null)
            {
                // The ticket's scheme name is the literal "LiveShare" and carries no claims, so
                // the LiveShare identity type is what marks these principals.
                return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(new LiveShareIdentity(), new Claim[0])), new AuthenticationProperties(), "LiveShare"));
            }
            else
            {
                if(!string.IsNullOrEmpty(cookies[StringTable.GetString53()]))
                {
                    return AuthenticateResult.Fail("Invalid liveshareid in cookie.");
                }

                return AuthenticateResult.NoResult();
            }
        }
    }
}
