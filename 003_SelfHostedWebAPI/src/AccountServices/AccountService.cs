/*
 * Authenticates callers of the self-hosted web API through ASP.NET Core Identity and describes
 * them as ServiceUser objects carrying the name, claim storage strings, root flag and license
 * mode. Login checks the password with lockout counting and then signs the user in. GetCurrentUser
 * resolves the caller from the HTTP context held by the accessor, so SignalR hub calls must run
 * UseHubContext first. Password changes are passed to CurrentUserService.
 */
#region

using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using ScreenResources;
using SelfHostedWebAPI.Identity;
using SelfHostedWebAPI.Services;
using SharedWebAPI.Services;
using SharedWebAPI.Models;

#endregion

namespace AccountServices
{
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Supplies the license value behind LicenseMode in every ServiceUser this class returns.
        /// </summary>
        private readonly SelfHostedPingServerService _clientPingService;
        private readonly WebServerSettingsProvider _webServerSettingsProvider;
        private readonly UserManager<ApplicationUser> _userManager;

        private readonly SignInManager<ApplicationUser> _signInManager;

        private readonly UserService _userService;
        private readonly CurrentUserService _currentUserService;
        /// <summary>
        /// Login reads it for the remote address, GetCurrentUser reads the principal from it, and
        /// UseHubContext fills it for hub calls.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<AccountService> _logger;


        public AccountService(SelfHostedPingServerService clientPingService, UserManager<ApplicationUser> userManager, SignInManager<ApplicationUser> signInManager,
            UserService userService, CurrentUserService currentUserService, IHttpContextAccessor httpContextAccessor, ILogger<AccountService> logger,
            WebServerSettingsProvider webServerSettingsProvider)
        {
            _clientPingService = clientPingService;
            _userManager = userManager;
            _signInManager = signInManager;
            _userService = userService;
            _currentUserService = currentUserService;
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
            _webServerSettingsProvider = webServerSettingsProvider;
        }



        /// <exception cref="UnauthorizedException"></exception>
        public async Task<ServiceUser> Login(LoginModel model)
        {
            var user = await _userManager.FindByNameAsync(model.Username);
            if (user == null)
                throw new UnauthorizedException(Resources.login_fail);

            // Passing true makes each wrong password count toward Identity's lockout, so repeated
            // failures end in the IsLockedOut branch below.
            var analyzeLogin = await _signInManager.CheckPasswordSignInAsync(user, model.Password, true);
            if (analyzeLogin.Succeeded)
            {
                _logger.LogInformation(1, Resources.login_success + user?.UserName + Resources._from + _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress + ".");
                // RememberMe chooses a persistent sign-in rather than one that ends with the
                // browser session.
                await _signInManager.SignInAsync(user, model.RememberMe);
                var userClaims = await _userService.GetClaimsForUser(user);
                return new ServiceUser { Username = user?.UserName, Claims = userClaims.Select(k => k.StorageString), IsUser = true, IsRoot = user.IsRoot, LicenseMode = _clientPingService.GetLicense().D() };
            }

            if (analyzeLogin.IsLockedOut)
            {
                _logger.LogWarning(2, Resources.user_locked);
                throw new UnauthorizedException(Resources.user_locked_message);
            }

            {
                // Any other failed result, such as a sign-in that is not allowed, gets the same
                // message as an unknown username, so the caller cannot tell these cases apart.
                throw new UnauthorizedException(Resources.login_fail);
            }
        }

        public async Task<bool> Logout()
        {
            await _signInManager.SignOutAsync();
            // Always reports true; a failure inside SignOutAsync surfaces as an exception instead.
            return true;
        }


        /// <exception cref="UnauthorizedException"></exception>
        public async Task<ServiceUser> GetCurrentUser()
        {
            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext?.User == null)
                throw new UnauthorizedException(Resources.no_connection);

            // When no stored account matches the principal, its authentication type decides the
            // result below.
            var currentUser = await _userManager.GetUserAsync(httpContext.User);
            if (currentUser != null)
            {
                var serviceUser = new ServiceUser() { Username = currentUser.UserName ?? Resources.user };
                var userClaims = await _userService.GetClaimsForUser(currentUser);
                serviceUser.Claims = userClaims.Select(k => k.StorageString);
                serviceUser.IsUser = true;
                serviceUser.IsRoot = currentUser.IsRoot;
                serviceUser.LicenseMode = _clientPingService.GetLicense().D();
                return serviceUser;
            }

            if (httpContext.User.Identity.AuthenticationType == Consts.SharedAccessAuthentication)
                return new ServiceUser { Username = Resources.liveshare_user, IsLiveshare = true, IsUser = false, LicenseMode = _clientPingService.GetLicense().D() };
            // Command-line access is reported as root, named from the web server settings, with
            // the claims from GetClaims instead of per-user claims.
            if (httpContext.User.Identity.AuthenticationType == Consts.CommandLineAccessAuthentication)
                return new ServiceUser { Username = _webServerSettingsProvider.Settings.Username, Claims = _userService.GetClaims().Select(k => k.StorageString), IsUser = true, IsRoot = true, LicenseMode = _clientPingService.GetLicense().D()};

            // Reached by a principal with no stored account and neither special authentication
            // type.
            throw new UnauthorizedException(Resources.unauthenticated);
        }

        public Task<bool> ChangePassword(string currentPassword, string newPassword)
        {
            return _currentUserService.ChangePassword(currentPassword, newPassword);
        }

        /// <summary>
        /// A hub call reaches the account through the connection's HTTP context, which the
        /// account calls read from the accessor.
        /// </summary>
        public void UseHubContext(HubCallerContext context)
        {
            // Only fills an empty accessor, so a context that is already set stays in place; with
            // a null hub context the accessor stays empty and GetCurrentUser then throws
            // UnauthorizedException.
            if (_httpContextAccessor.HttpContext == null)
                _httpContextAccessor.HttpContext = context?.GetHttpContext();
        }
    }
}
