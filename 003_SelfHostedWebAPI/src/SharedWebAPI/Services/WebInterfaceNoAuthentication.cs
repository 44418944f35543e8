/*
 * Authenticates every request unconditionally. No cookie, header or database is checked. Each call
 * returns a successful ticket under the "NoAuthentication" scheme. Its identity holds one claim
 * for every entry in WebClaimDefinition.Definitions, so the caller passes any check based on those
 * claim types.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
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
    public class NoAuthenticationOptions : AuthenticationSchemeOptions
    {
        public NoAuthenticationOptions()
        { }
    }

    /// <summary>
    /// Wrapped by ClaimsIdentity, its non-empty authentication type makes the resulting identity
    /// count as authenticated, whatever IsAuthenticated says here.
    /// </summary>
    class NoIdentity : IIdentity
    {
        public string AuthenticationType => "NoAuthentication";
        public string Name => "NoAuthentication";
        public bool IsAuthenticated { get; set; } = false;
    }

    public class SelfHostedNoAuthenticationHandler : AuthenticationHandler<NoAuthenticationOptions>
    {
        private readonly WebInterfaceContext _dbContext;
        private readonly IUserClaimsPrincipalFactory<ApplicationUser> _claimsPrincipalFactory;
        private readonly IHttpContextAccessor _contextAccessor;

        public SelfHostedNoAuthenticationHandler(IOptionsMonitor<NoAuthenticationOptions> options, ILoggerFactory logger, System.Text.Encodings.Web.UrlEncoder encoder, ISystemClock clock, WebInterfaceContext dbContext, IUserClaimsPrincipalFactory<ApplicationUser> claimsPrincipalFactory, IHttpContextAccessor contextAccessor) : base(options, logger, encoder, clock)
        {
            _dbContext = dbContext;
            _contextAccessor = contextAccessor;
            _claimsPrincipalFactory = claimsPrincipalFactory;
        }
        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Each claim uses the definition's StorageString as its type. The value and value type
            // are the same two table strings for every definition, so adding a definition grants
            // its claim automatically.
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(new NoIdentity(), WebClaimDefinition.Definitions.Select(c => new Claim(c.StorageString, StringTable.GetString56(), StringTable.GetString57())))), new AuthenticationProperties(), "NoAuthentication"));
        }
    }
}
