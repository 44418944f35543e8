/*
 * Adapts the web data service contract to self-hosted back ends. Wisdom time-range and test
 * requests pass straight to async helpers. Comment operations convert between the transfer object
 * and the stored comment model and go through the auth service. Ping data is read from a collector
 * found by its session ID. The comment methods share one user lookup, which falls back to the
 * current user when the ID is empty or not found.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using SelfHostedWebAPI.Services;
using System.Threading.Tasks;
using System.Linq;
using SharedWebAPI.Services;
using SharedWebAPI.Models;
using Seldevel.Model;
using Seldevel.Controller;
using Seldevel.Common;
using SharedWebAPI.Wisdom;
using BandwidthTests;
using SelfHostedWebMigrations.Models;
using static SelfHostedWebAPI.Services.SelfHostedDataService;
using Seldevel.Persistence;
using Seldevel.Settings;
using StringStore;

namespace SelfHostedWebAPI.Services
{
	public partial class SelfHostedDataService : IWebDataService
	{
		public async Task<DateTimeRange> GetWisdomDefaultTimeRange(string sessionId, int periodMinutes)
		{
			return await getDefaultTimeRangeAsync(sessionId, periodMinutes);
		}
		
		public async Task<WisdomInsight> RunTargetWisdomTests(string sessionId, DateTime startTime, DateTime endTime, bool includeDetails, WisdomTestId[] testIds = null)
		{
			return await GetWisdomInsightAsync(sessionId, startTime, endTime, testIds, includeDetails);
		}
		
		/// <summary>
		/// The creator is stored as the resolved user's Id. CommentID is copied back from the
		/// stored comment after AppendSessionComment returns, so the returned DTO carries whatever
		/// ID the stored comment holds at that point.
		/// </summary>
		public async Task<CommentDTO> CreateComment(CommentDTO newComment)
		{
			var user = await GetUser(newComment.User);
			var com = new SelfHostedWebMigrations.Models.Comment();
			com.DataPath = newComment.DataPath;
			com.StartTime = newComment.StartTime;
			com.EndTime = newComment.EndTime;
			com.CreatedAt = newComment.CreatedAt;
			com.Role = newComment.Role;
			com.Type = newComment.Type;
			com.CreatedBy = user.Id;
			com.Text = newComment.Text;
			await this._selfHostedAuthService.AppendSessionComment(newComment.SessionWebID, com, null);
			newComment.CommentID = com.CommentID;
			return newComment;
		}
		
		public async Task DeleteComment(string sessionWebId, long commentId)
		{
			await this._selfHostedAuthService.DeleteSessionComment(sessionWebId, commentId);
		}
		
		public async Task UpdateComment(CommentDTO updatedComment)
		{
			var user = await this.GetUser(updatedComment.User);
			// Only type, role, time span and text are passed for the edit; the DTO's data path and
			// creation time are not sent.
			await this._selfHostedAuthService.EditSessionComment(updatedComment.SessionWebID, updatedComment.CommentID, updatedComment.Type, updatedComment.Role, updatedComment.StartTime, updatedComment.EndTime, updatedComment.Text, null);
		}
		
		public async Task<IEnumerable<CommentDTO>> GetCommentsForSession(string sessionWebId, DateTime startDate, DateTime endDate)
		{
			var comments = await this._selfHostedAuthService.GetSessionComments(sessionWebId);
			// The filter uses CreatedAt, not the comment's own StartTime/EndTime, and includes
			// both ends: with a range of 09:00 to 10:00, a comment created at exactly 10:00 is
			// kept.
			var desired = comments.Where(cmt => cmt.CreatedAt >= startDate && cmt.CreatedAt <= endDate);
			var list = new List<CommentDTO>();
			foreach (var d in desired)
			{
				// Users are looked up one comment at a time, in order. If CreatedBy matches no
				// stored user, the comment's User becomes the current user's WebID.
				var ud = await this.GetUser(d.CreatedBy);
				list.Add(new CommentDTO()
				{
					CommentID = d.ID,
					User = ud.WebID,
					SessionWebID = sessionWebId,
					DataPath = d.DataPath,
					StartTime = d.StartTime,
					EndTime = d.EndTime,
					Locked = d.Locked,
					Role = d.Role,
					Type = d.Type,
					Text = d.Text,
					CreatedAt = d.CreatedAt,
					EditedAt = d.EditedAt
				});
			}
			return list;
		}
		
		/// <summary>
		/// Bucket width is periodSeconds in 100-nanosecond ticks, at 10,000,000 per second, so 1.5
		/// s gives 15,000,000; the cast drops any fraction of a tick. Query times are converted to
		/// UTC before the collector sees them.
		/// </summary>
		private async Task<DataPointBucketResult> GetPing(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter)
		{
			// Splits up the target ID
			var targetIdParts = targetId.Split(new string[] { StringTable.GetString43() }, StringSplitOptions.RemoveEmptyEntries);
			// Empty entries are dropped, so repeated separators don't produce blank parts; any
			// parts after the second are ignored.
			if (targetIdParts.Length < 2)
				throw new Exception(StringTable.GetString79());
			
			// Retrieves the collector and the row ID
			var collectorId = targetIdParts[0];
			// The second part must parse as an int row ID, otherwise an exception is thrown.
			if (!int.TryParse(targetIdParts[1], out var rowID))
				throw new Exception(StringTable.GetString80());
			var collector = await _selfHostedPingServerService.GetCollectorBySessionID(collectorId);
			if (collector == null)
				throw new Exception(StringTable.GetString41() + collectorId + StringTable.GetString81() + collectorId + StringTable.GetString82());
			
			// The collector's overall data span is read once here, independent of the requested
			// window.
			var temporalPeriod = collector.GetDataTemporals();
			
			// Initializes result
			var result = new DataPointBucketResult();
			
			// Gets all rows that apply
            result.Points = collector
                .GetDataPointBuckets(
                    rowID,
                    startTime.ToUniversalTime(),
                    endTime.ToUniversalTime(),
                    (long)(periodSeconds * 10000000),
                    includeJitter,
					false
                )
				.GetBuckets()
                .Select(p => p as DataPointBucket)
                .ToList();
			
			// Provides information on the overall collector to the user
            result.FirstDatapoint = temporalPeriod.Start.ToLocalTime();
            // FirstDatapoint and MostRecentDatapoint describe the whole collector, in local time,
            // not the requested range.
            result.MostRecentDatapoint = temporalPeriod.End.ToLocalTime();
			
            // Returns the result
            return result;
		}

		/// <summary>
		/// The stored user with the id; for an id that no stored user has (a caller let in without
		/// signing in, whose user is not stored), the current user.
		/// </summary>
		private async Task<ApplicationUser> GetUser(string id)
		{
			// A null or empty ID skips the lookup and goes straight to the current user.
			var user = string.IsNullOrEmpty(id) ? null : await _userManager.FindByIdAsync(id);
			return user ?? _currentUserService.CurrentUser;
		}
    }
}
