using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using SharedWebAPI.Models;
using static SelfHostedWebAPI.Services.SelfHostedDataService;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// Which summaries a user may see: every one for the root user and for holders of the
    /// SummaryManagement claim, otherwise those whose ids the user's summaries claim holds.
    /// </summary>
    public class UserAccessFilter
    {
        readonly HashSet<string> _summaryIds;

        public UserAccessFilter(bool allSummaries, IEnumerable<string> summaryIds)
        {
            AllSummaries = allSummaries;
            _summaryIds = new HashSet<string>(summaryIds ?? Enumerable.Empty<string>());
        }

        public bool AllSummaries { get; }

        public bool HasAccess(string summaryId)
        {
            return AllSummaries || (summaryId != null && _summaryIds.Contains(summaryId));
        }

        /// <summary>
        /// True when the user may see any one of the summaries (a session belongs to each summary
        /// it is in).
        /// </summary>
        public bool HasAccess(IEnumerable<string> idsOfSummaries)
        {
            return AllSummaries || (idsOfSummaries != null && idsOfSummaries.Any(HasAccess));
        }
    }

    public static class UserAccessExtensions
    {
        const char BatchSeparator = ',';

        public static string ToStringBatched(this IEnumerable<string> ids)
        {
            return ids == null ? string.Empty : string.Join(BatchSeparator, ids.Where(id => !string.IsNullOrEmpty(id)));
        }

        public static string[] FromStringBatched(string batched)
        {
            return (batched ?? string.Empty).Split(BatchSeparator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The ids kept in the user's summaries claim; none for a user the store does not hold.
        /// </summary>
        public static async Task<string[]> GetSummaryIDs(this UserManager<ApplicationUser> userManager, ApplicationUser user)
        {
            if (user == null || await userManager.FindByIdAsync(user.Id) == null)
                return new string[0];
            var claims = await userManager.GetClaimsAsync(user);
            return FromStringBatched(claims.FirstOrDefault(c => c.Type == Consts.SummariesClaim)?.Value);
        }

        static async Task<bool> SeesAllSummaries(UserManager<ApplicationUser> userManager, ApplicationUser user)
        {
            if (user.IsRoot)
                return true;
            if (await userManager.FindByIdAsync(user.Id) == null)
                return false;
            var claims = await userManager.GetClaimsAsync(user);
            return claims.Any(c => c.Type == "SummaryManagement");
        }

        public static async Task<UserAccessFilter> GetUserAccessFilter(this UserManager<ApplicationUser> userManager, ApplicationUser user)
        {
            if (user == null)
                return new UserAccessFilter(false, null);
            return new UserAccessFilter(await SeesAllSummaries(userManager, user), await userManager.GetSummaryIDs(user));
        }

        /// <summary>
        /// The user's permission on summaries: Edit for one who sees every summary or whose
        /// summaries claim holds one of editIds, ViewOnly when it holds one of viewIds, else None.
        /// Both lists are batched ids (ToStringBatched).
        /// </summary>
        public static async Task<UserPermissionType> GetUserPermission(this UserManager<ApplicationUser> userManager, ApplicationUser user, string viewIds, string editIds)
        {
            if (user == null)
                return UserPermissionType.None;
            var filter = await userManager.GetUserAccessFilter(user);
            if (filter.HasAccess(FromStringBatched(editIds)))
                return UserPermissionType.Edit;
            if (filter.HasAccess(FromStringBatched(viewIds)))
                return UserPermissionType.ViewOnly;
            return UserPermissionType.None;
        }

        /// <summary>
        /// Adds the summary's id to the user's summaries claim, so the user sees the summary it made.
        /// A user the store does not hold (the root stand-in of a caller let in without signing in,
        /// a LiveShare browser) keeps no claims.
        /// </summary>
        public static async Task AddIDToUsersSummaryClaim(this UserManager<ApplicationUser> userManager, ApplicationUser user, string summaryId)
        {
            if (user == null || string.IsNullOrEmpty(summaryId) || await userManager.FindByIdAsync(user.Id) == null)
                return;
            var claims = await userManager.GetClaimsAsync(user);
            var existing = claims.FirstOrDefault(c => c.Type == Consts.SummariesClaim);
            var ids = FromStringBatched(existing?.Value).ToList();
            if (ids.Contains(summaryId))
                return;
            ids.Add(summaryId);
            var claim = new System.Security.Claims.Claim(Consts.SummariesClaim, ids.ToStringBatched());
            var result = existing == null ? await userManager.AddClaimAsync(user, claim) : await userManager.ReplaceClaimAsync(user, existing, claim);
            IdentityErrors.ThrowIfFailed(result);
            user.IDsOfSummaries = ids;
        }
    }
}
