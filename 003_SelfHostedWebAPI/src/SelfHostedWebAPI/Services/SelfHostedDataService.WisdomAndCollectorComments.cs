/*
 * Runs wisdom tests and manages comments for one collector, found from a session web id. Each
 * method first decodes that id with SessionIdHolder.FromSessionWebId and then resolves the
 * collector from its CollectorId. A wisdom run reports each test result through the event
 * broadcasting service while it runs. Comment times are converted to UTC before they are stored
 * and are marked as UTC when they are read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using SharedWebAPI.Wisdom;
using BandwidthTests;
using DateTimeRange = Seldevel.Common.DateTimeRange;
using Seldevel.Model;
using Seldevel.Controller;
using Microsoft.Extensions.Logging;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        /// <summary>
        /// View and Ovid share values with existing members: View equals ViewOnly (1) and Confirm
        /// equals Edit (2), so they compare equal and convert to the same integer.
        /// </summary>
        public enum UserPermissionType
        {
            None, ViewOnly, Edit, Add,
            View = ViewOnly, Confirm = Edit
        };

        /// <summary>
        /// Maps the session's collector id to the ping server's collector ID and asks the runner
        /// for the default range that covers periodMinutes.
        /// </summary>
        private async Task<DateTimeRange> getDefaultTimeRangeAsync(string sessionId, int periodMinutes)
        {
            var webId = SessionIdHolder.FromSessionWebId(sessionId);
            var server = _selfHostedPingServerService.GetPingServer();
            var wisdomRunner = new WisdomTestRunner(server, _logger);
            return await wisdomRunner.GetDefaultTimeRange(server.GetCollectorIDBySessionID(webId.CollectorId), periodMinutes);
        }

        public async Task<WisdomInsight> GetWisdomInsightAsync(string sessionId, DateTime startTime, DateTime endTime, WisdomTestId[] testIds, bool includeDetails)
        {
            var webId = SessionIdHolder.FromSessionWebId(sessionId);
            var wisdomRunner = new WisdomTestRunner(_selfHostedPingServerService.GetPingServer(), _logger);
            var collectorId = _selfHostedPingServerService.GetPingServer().GetCollectorIDBySessionID(webId.CollectorId);

            var testTypes = wisdomRunner.GetAllTests(includeDetails);
            // A null or empty testIds leaves every test from GetAllTests in place; otherwise only
            // tests whose GetTestId matches one of the ids are kept.
            if (testIds?.Any() == true)
            {
                testTypes = testTypes.Where(t => testIds.Any(tid => tid == t.GetTestId()));
            }

            // Both bounds go through ToUniversalTime, so a DateTime of Local or Unspecified kind
            // is shifted from local time, while one already of Utc kind is unchanged.
            var dateTimeRange = new Seldevel.Common.DateTimeRange
            {
                Start = startTime.ToUniversalTime(),
                End = endTime.ToUniversalTime(),
            };

            // For each result the runner passes to the callback, the callback sends a progress
            // message to the wisdom group of this session's collector.
            return await wisdomRunner.RunTargetWisdomTests(collectorId, dateTimeRange, testTypes, includeDetails, testResult => _eventBroadcastingService.WisdomTestProgressUpdated(sessionId, testResult));
        }

        public async Task<CommentDTO> AddCommentAsync(CommentDTO newComment)
        {
            var webId = SessionIdHolder.FromSessionWebId(newComment.SessionWebId);
            var collector = await GetCollectorBySessionId(webId.CollectorId);
            var newCommentObj = new CommentRecord();
            // The comment text is stored through Text(), and GetCommentsAsync reads it back
            // through the same member.
            newCommentObj.Text(newComment.Text);
            newCommentObj.Date(newComment.When.ToUniversalTime());
            // New comments are always stored as not public.
            newCommentObj.IsPublic(false);

            var result = collector.UpdateComment(newCommentObj, CommentAction.Insert);
            // The id that the insert returns is written back into the same DTO that came in, and
            // that object is returned to the caller.
            newComment.Id = result.Id().ToString();
            return newComment;
        }

        public async Task DeleteCommentAsync(string sessionWebId, long commentId)
        {
            var webId = SessionIdHolder.FromSessionWebId(sessionWebId);
            var collector = await GetCollectorBySessionId(webId.CollectorId);
            // A delete sets only the Id on the record.
            var commentObj = new CommentRecord();
            commentObj.Id(commentId);
            collector.UpdateComment(commentObj, CommentAction.Delete);
        }

        public async Task<IEnumerable<CommentDTO>> GetCommentsAsync(DateTime startDate, DateTime endDate, string sessionWebId)
        {
            var webId = SessionIdHolder.FromSessionWebId(sessionWebId);
            // The date filter is half-open: a comment dated exactly at startDate is included and
            // one dated exactly at endDate is not. Results are sorted by date, oldest first.
            return (await GetCollectorBySessionId(webId.CollectorId)).GetComments()
                  .Where(cmt => cmt.Date() >= startDate.ToUniversalTime() && cmt.Date() < endDate.ToUniversalTime())
              .OrderBy(cmt => cmt.Date())
              .Select(cmt => new CommentDTO()
              {
                  Id = cmt.Id().ToString(),
                  Text = cmt.Text(),
                  Type = "",
                  When = DateTime.SpecifyKind(cmt.Date(), DateTimeKind.Utc),
                  ExtraAttributesJson = "",
                  SessionWebId = new SessionIdHolder(webId.CollectorId).ToSessionWebId(),
              });
        }

        public async Task UpdateCommentAsync(CommentDTO updatedComment)
        {
            var webId = SessionIdHolder.FromSessionWebId(updatedComment.SessionWebId);
            var collector = await GetCollectorBySessionId(webId.CollectorId);
            var comment = new CommentRecord();
            // A null Id throws before anything is sent, and a non-numeric Id makes Convert.ToInt64
            // throw a FormatException.
            comment.Id(Convert.ToInt64(updatedComment.Id ?? throw new Exception("No id")));
            comment.Text(updatedComment.Text);
            comment.IsPublic(false);
            comment.Date(updatedComment.When.ToUniversalTime());
            collector.UpdateComment(comment, CommentAction.Update);
        }
    }
}
