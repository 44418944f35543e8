using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SelfHostedWebAPI.Services;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Identity
{
    static class IdentityErrors
    {
        /// <summary>
        /// Raises the store's own error descriptions when an Identity call did not succeed.
        /// </summary>
        public static void ThrowIfFailed(IdentityResult result)
        {
            if (!result.Succeeded)
                throw new InvalidOperationException(string.Join(" ", result.Errors.Select(e => e.Description)));
        }
    }

    /// <summary>
    /// User management: the stored users, their claims and passwords. The first user created is the
    /// root user: it holds every claim and cannot be deleted.
    /// </summary>
    public class UserService
    {
        /// <summary>
        /// The value of a claim that grants its policy (the same one the no-authentication handler gives).
        /// </summary>
        internal static string GrantedValue => StringStore.StringTable.GetString56();

        private readonly UserManager<ApplicationUser> _userManager;
        private readonly IEmailSender<ApplicationUser> _emailSender;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly SelfHostedEventBroadcastingService _broadcaster;

        public UserService(UserManager<ApplicationUser> userManager, IEmailSender<ApplicationUser> emailSender, IHttpContextAccessor httpContextAccessor, SelfHostedEventBroadcastingService broadcaster)
        {
            _userManager = userManager;
            _emailSender = emailSender;
            _httpContextAccessor = httpContextAccessor;
            _broadcaster = broadcaster;
        }

        public WebClaimDefinition[] GetClaims()
        {
            return WebClaimDefinition.Definitions;
        }

        public async Task<IEnumerable<WebClaimDefinition>> GetClaimsForUser(ApplicationUser user)
        {
            if (user.IsRoot)
                return WebClaimDefinition.Definitions;
            var claims = await _userManager.GetClaimsAsync(user);
            return WebClaimDefinition.Definitions.Where(d => claims.Any(c => c.Type == d.StorageString)).ToArray();
        }

        /// <summary>
        /// Users whose name or e-mail holds the filter (any case); every user for an empty filter.
        /// </summary>
        public async Task<IEnumerable<UserDTO>> GetUsers(string filter)
        {
            var users = await _userManager.Users.ToListAsync();
            var list = new List<UserDTO>();
            foreach (var user in users.Where(u => Matches(u, filter)).OrderBy(u => u.UserName, StringComparer.OrdinalIgnoreCase))
                list.Add(await ToDTO(user));
            return list;
        }

        internal static bool Matches(ApplicationUser user, string filter)
        {
            return string.IsNullOrWhiteSpace(filter)
                || (user.UserName ?? string.Empty).Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase)
                || (user.Email ?? string.Empty).Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public async Task<UserDTO> GetUser(string id)
        {
            return await ToDTO(await FindUser(id));
        }

        /// <summary>
        /// Takes the name, e-mail and claims of editedUser; the root user keeps every claim. The
        /// user's connections, which know it by its name before the edit, are told.
        /// </summary>
        public async Task<UserDTO> EditUser(string id, UserDTO editedUser)
        {
            var user = await FindUser(id);
            var userName = user.UserName;
            if (editedUser.UserName != null && editedUser.UserName != user.UserName)
                IdentityErrors.ThrowIfFailed(await _userManager.SetUserNameAsync(user, editedUser.UserName));
            if (editedUser.Email != user.Email)
                IdentityErrors.ThrowIfFailed(await _userManager.SetEmailAsync(user, editedUser.Email));
            if (!user.IsRoot && editedUser.Claims != null)
                await SetClaims(user, editedUser.Claims);
            _broadcaster.UserUpdated(userName);
            return await ToDTO(user);
        }

        /// <summary>
        /// Sets the user's password without the old one (the user manager's reset).
        /// </summary>
        public async Task<bool> ChangePassword(string id, string newPassword)
        {
            var user = await FindUser(id);
            var token = await _userManager.GeneratePasswordResetTokenAsync(user);
            var result = await _userManager.ResetPasswordAsync(user, token, newPassword ?? string.Empty);
            if (result.Succeeded)
                _broadcaster.UserUpdated(user.UserName);
            return result.Succeeded;
        }

        /// <summary>
        /// Creates the user with the claims it names; an empty password leaves it without one.
        /// </summary>
        public async Task<UserDTO> CreateUser(UserDTO user, string password)
        {
            var newUser = new ApplicationUser { UserName = user.UserName, Email = user.Email, IsRoot = !await _userManager.Users.AnyAsync() };
            IdentityErrors.ThrowIfFailed(string.IsNullOrEmpty(password) ? await _userManager.CreateAsync(newUser) : await _userManager.CreateAsync(newUser, password));
            await SetClaims(newUser, newUser.IsRoot ? WebClaimDefinition.Definitions.Select(d => d.StorageString) : user.Claims ?? Enumerable.Empty<string>());
            return await ToDTO(newUser);
        }

        public async Task DeleteUser(string id)
        {
            var user = await FindUser(id);
            if (user.IsRoot)
                throw new UnauthorizedException(Messages.RootNotDeleted);
            IdentityErrors.ThrowIfFailed(await _userManager.DeleteAsync(user));
            _broadcaster.UserUpdated(user.UserName);
        }

        /// <summary>
        /// Mails the user with that e-mail address a link that confirms (activates) the address.
        /// </summary>
        public async Task SendActivationLink(string email)
        {
            var user = await _userManager.FindByEmailAsync(email ?? string.Empty);
            if (user == null)
                throw new NotFoundException("No user with e-mail " + email);
            var code = await _userManager.GenerateEmailConfirmationTokenAsync(user);
            var request = _httpContextAccessor.HttpContext?.Request;
            var link = (request == null ? string.Empty : request.Scheme + "://" + request.Host) + "/activate?userId=" + Uri.EscapeDataString(user.Id) + "&code=" + Uri.EscapeDataString(code);
            await _emailSender.SendConfirmationLinkAsync(user, email, link);
        }

        /// <summary>
        /// Keeps exactly the policy claims named (unknown names are dropped); other claims stay.
        /// </summary>
        private async Task SetClaims(ApplicationUser user, IEnumerable<string> storageStrings)
        {
            var wanted = storageStrings.Where(s => WebClaimDefinition.Find(s) != null).Distinct().ToList();
            var current = (await _userManager.GetClaimsAsync(user)).Where(c => WebClaimDefinition.Find(c.Type) != null).ToList();
            var removed = current.Where(c => !wanted.Contains(c.Type)).ToList();
            if (removed.Count > 0)
                IdentityErrors.ThrowIfFailed(await _userManager.RemoveClaimsAsync(user, removed));
            var added = wanted.Where(w => current.All(c => c.Type != w)).Select(w => new Claim(w, GrantedValue)).ToList();
            if (added.Count > 0)
                IdentityErrors.ThrowIfFailed(await _userManager.AddClaimsAsync(user, added));
            if (removed.Count > 0 || added.Count > 0)
                await _userManager.UpdateSecurityStampAsync(user);
        }

        private async Task<ApplicationUser> FindUser(string id)
        {
            var user = await _userManager.FindByIdAsync(id ?? string.Empty);
            if (user == null)
                throw new NotFoundException("No user " + id);
            return user;
        }

        private async Task<UserDTO> ToDTO(ApplicationUser user)
        {
            var claims = await GetClaimsForUser(user);
            return new UserDTO { Id = user.Id, UserName = user.UserName, Email = user.Email, IsRoot = user.IsRoot, Claims = claims.Select(c => c.StorageString).ToArray() };
        }
    }
}
