using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using ScreenResources;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// The user of the current request. A stored account is read from the user store; a caller let
    /// in without signing in stands as an unstored root user, a LiveShare browser as an unstored
    /// user with no claims.
    /// </summary>
    public class CurrentUserService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly SignInManager<ApplicationUser> _signInManager;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private ApplicationUser _currentUser;

        public CurrentUserService(UserManager<ApplicationUser> userManager, SignInManager<ApplicationUser> signInManager, IHttpContextAccessor httpContextAccessor)
        {
            _userManager = userManager;
            _signInManager = signInManager;
            _httpContextAccessor = httpContextAccessor;
        }

        private ClaimsPrincipal Principal => _httpContextAccessor.HttpContext?.User;

        public ApplicationUser CurrentUser => _currentUser ??= LoadCurrentUser().GetAwaiter().GetResult();

        public async Task<ApplicationUser> GetCurrentUserAsync()
        {
            return _currentUser ??= await LoadCurrentUser();
        }

        private async Task<ApplicationUser> LoadCurrentUser()
        {
            var principal = Principal;
            if (principal?.Identity?.IsAuthenticated != true)
                return null;
            var stored = await _userManager.GetUserAsync(principal);
            if (stored != null)
            {
                stored.IDsOfSummaries = (await _userManager.GetSummaryIDs(stored)).ToList();
                return stored;
            }
            return new ApplicationUser
            {
                UserName = principal.Identity.Name,
                IsRoot = principal.Identity.AuthenticationType == Consts.CommandLineAccessAuthentication,
            };
        }

        public Task<bool> HasTargetManagement()
        {
            return HasClaim("TargetManagement");
        }

        public Task<bool> HasSummaryManagementClaim()
        {
            return HasClaim("SummaryManagement");
        }

        /// <summary>
        /// A stored user holds the claim when its store has it (the root user holds every claim);
        /// another caller when its principal carries it.
        /// </summary>
        private async Task<bool> HasClaim(string storageString)
        {
            var user = await GetCurrentUserAsync();
            if (user == null)
                return false;
            if (user.IsRoot)
                return true;
            if (await _userManager.FindByIdAsync(user.Id) == null)
                return Principal.HasClaim(c => c.Type == storageString);
            return (await _userManager.GetClaimsAsync(user)).Any(c => c.Type == storageString);
        }

        /// <summary>
        /// Changes the signed-in account's password; false when the current password is wrong or
        /// the new one is refused. The sign-in is renewed so the browser stays signed in.
        /// </summary>
        public async Task<bool> ChangePassword(string currentPassword, string newPassword)
        {
            var user = Principal == null ? null : await _userManager.GetUserAsync(Principal);
            if (user == null)
                throw new UnauthorizedException(Resources.unauthenticated);
            var result = await _userManager.ChangePasswordAsync(user, currentPassword ?? string.Empty, newPassword ?? string.Empty);
            if (result.Succeeded)
                await _signInManager.RefreshSignInAsync(user);
            return result.Succeeded;
        }
    }
}
