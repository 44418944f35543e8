/*
 * Stores share links and their access history in the EF Core context and stamps new records with
 * details from the current request. Update, delete and history reads all start with the share-id
 * lookup, so an unknown id raises NotFoundException before anything is changed. The request
 * context is taken once at construction and later supplies the creating user and the client IP.
 */
using MagHubShared;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Repositories;
using SharedWebAPI;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AccountServices {
	public class LiveShareRepository : ILiveShareRepository {

		private readonly WebInterfaceContext webContext;
		private readonly HttpContext httpContext;

		public LiveShareRepository(WebInterfaceContext context, IHttpContextAccessor httpContextAccessor) {
			webContext = context;
			httpContext = httpContextAccessor.HttpContext;
		}

		public async Task<IEnumerable<LiveShareLink>> GetLinksBySummary(string summaryid) {
			var query = webContext.LiveShareLinks.Where(sid => sid.SummaryID == summaryid);
			return await query.ToListAsync();
		}

		public async Task<IEnumerable<LiveShareLink>> GetAllLinks() {
			return await webContext.LiveShareLinks.ToListAsync();
		}

		public async Task<LiveShareLink> FindLinkByShareId(string id) {
			var link = await webContext.LiveShareLinks.FirstOrDefaultAsync(lsl => lsl.ShareId == id);
			if (link == null)
				throw new NotFoundException("No LiveShare id " + id);

			return link;
		}

		/// <summary>
		/// Only these five fields are copied onto the tracked entity, so ShareId, SecurePW,
		/// CreationDate and CreatedByUser keep their stored values.
		/// </summary>
		public async Task<LiveShareLink> UpdateLink(string id, LiveShareLink newvalues) {
			var existing = await FindLinkByShareId(id);
	
			existing.Active = newvalues.Active;
			existing.Description = newvalues.Description;
			existing.Notes = newvalues.Notes;
			existing.ExpirationDate = newvalues.ExpirationDate;
			existing.SummaryID = newvalues.SummaryID;
            await webContext.SaveChangesAsync();

			return existing;
		}


		public async Task<LiveShareLink> CreateLink(LiveShareLink link) {
			// Any caller-supplied ShareId or SecurePW is overwritten: each comes from a fresh GUID
			// in base32, and the password keeps the first eight characters.
			link.ShareId = Guid.NewGuid().ToBase32();
            link.CreationDate = DateTime.Now;
			link.SecurePW = Guid.NewGuid().ToBase32().Substring(0, 8);
            // With no request context or no authenticated identity, CreatedByUser is left null
            // rather than failing.
            link.CreatedByUser = httpContext?.User?.Identity?.Name;

			await webContext.LiveShareLinks.AddAsync(link);
			await webContext.SaveChangesAsync();

			return link;
		}

		public async Task<LiveShareLink> DeleteLink(string id) {
			var existing = await FindLinkByShareId(id);
			webContext.LiveShareLinks.Remove(existing);
			await webContext.SaveChangesAsync();

			return existing;
		}

		public async Task<LiveShareHistory> AddHistory(LiveShareHistory history) {
			history.Date = DateTime.Now;
            history.IPAddress = httpContext.Connection.RemoteIpAddress.ToString();

			await webContext.AddAsync(history);
			await webContext.SaveChangesAsync();

			return history;
		}


		public async Task<IEnumerable<LiveShareHistory>> GetHistoryForLink(string id) {

			// History rows point at the link's DbId through LinkId, not at the public ShareId. The
			// filtered query is returned unexecuted and runs when enumerated.
			var linkSource = await FindLinkByShareId(id);

			return webContext.LiveShareHistory.Where(lsh => lsh.LinkId == linkSource.DbId);
		}

	}
}
