/*
 * Stores the comments in the web database under the collector id taken from a session web id. Each
 * write saves first and then broadcasts the comment's session, start time and action name, so
 * clients hear only of changes that were stored. Edits and deletes look a comment up by both its
 * id and its session. SessionComment hands out read-only views of the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelfHostedWebMigrations.Models;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using Seldevel.Model;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The sessions' comments, kept in the web program's database; every change is told to the
    /// clients registered for the session's comments.
    /// </summary>
    public class SelfHostedAuthService
    {
        readonly WebInterfaceContext _context;
        readonly SelfHostedEventBroadcastingService _broadcaster;

        public SelfHostedAuthService(WebInterfaceContext context, SelfHostedEventBroadcastingService broadcaster)
        {
            _context = context;
            _broadcaster = broadcaster;
        }

        /// <summary>
        /// Stores the comment under the session; a given time replaces its creation time.
        /// </summary>
        public async Task AppendSessionComment(string sessionWebId, Comment comment, DateTime? at)
        {
            // Only the collector id is kept, so every session web id with the same collector id
            // reads and changes the same comments.
            comment.SessionWebID = SessionIdHolder.FromSessionWebId(sessionWebId).CollectorId;
            // When no time is given, CreatedAt keeps whatever value the caller's comment already
            // held.
            if (at.HasValue)
                comment.CreatedAt = at.Value;
            _context.Comments.Add(comment);
            await _context.SaveChangesAsync();
            // Reached only when SaveChangesAsync did not throw, so a failed save broadcasts
            // nothing.
            Changed(comment, CommentAction.Insert);
        }

        public async Task DeleteSessionComment(string sessionWebId, long commentId)
        {
            // An unknown id, or an id belonging to another session, throws NotFoundException,
            // which Program answers with 404.
            var comment = await Find(sessionWebId, commentId);
            _context.Comments.Remove(comment);
            await _context.SaveChangesAsync();
            Changed(comment, CommentAction.Delete);
        }

        /// <summary>
        /// Changes the comment's kind, span and text; it is marked edited at the time given, or now.
        /// </summary>
        public async Task EditSessionComment(string sessionWebId, long commentId, string type, string role, DateTime startTime, DateTime endTime, string text, DateTime? at)
        {
            var comment = await Find(sessionWebId, commentId);
            comment.Type = type;
            comment.Role = role;
            comment.StartTime = startTime;
            comment.EndTime = endTime;
            comment.Text = text;
            // DateTime.Now is local time.
            comment.EditedAt = at ?? DateTime.Now;
            await _context.SaveChangesAsync();
            Changed(comment, CommentAction.Update);
        }

        public async Task<IEnumerable<SessionComment>> GetSessionComments(string sessionWebId)
        {
            var sessionId = SessionIdHolder.FromSessionWebId(sessionWebId).CollectorId;
            // The comments come back ordered by CommentID; a session with no comments gives an
            // empty list.
            var comments = await _context.Comments.Where(c => c.SessionWebID == sessionId).OrderBy(c => c.CommentID).ToListAsync();
            return comments.Select(c => new SessionComment(c)).ToList();
        }

        async Task<Comment> Find(string sessionWebId, long commentId)
        {
            var sessionId = SessionIdHolder.FromSessionWebId(sessionWebId).CollectorId;
            // Matching on the session as well means a valid comment id under a different session
            // counts as not found.
            var comment = await _context.Comments.FirstOrDefaultAsync(c => c.CommentID == commentId && c.SessionWebID == sessionId);
            if (comment == null)
                throw new NotFoundException("No comment " + commentId + " on session " + sessionWebId);
            return comment;
        }

        void Changed(Comment comment, CommentAction action)
        {
            // The holder is rebuilt from the stored collector id alone. The action is sent as its
            // enum name, for example "Insert".
            _broadcaster.CommentChanged(new SessionIdHolder(comment.SessionWebID), comment.StartTime, action.ToString());
        }
    }

    /// <summary>
    /// A stored comment as the data service reads it.
    /// </summary>
    public class SessionComment
    {
        /// <summary>
        /// Each property reads the entity live, so later changes to that entity show through the
        /// view.
        /// </summary>
        readonly Comment _comment;

        public SessionComment(Comment comment)
        {
            _comment = comment;
        }

        public long ID => _comment.CommentID;
        public DateTime CreatedAt => _comment.CreatedAt;
        public string CreatedBy => _comment.CreatedBy;
        public string DataPath => _comment.DataPath;
        public string Type => _comment.Type;
        public DateTime StartTime => _comment.StartTime;
        public DateTime EndTime => _comment.EndTime;
        public string Role => _comment.Role;
        public bool Locked => _comment.Locked;
        public string Text => _comment.Text;
        public DateTime? EditedAt => _comment.EditedAt;
    }
}
