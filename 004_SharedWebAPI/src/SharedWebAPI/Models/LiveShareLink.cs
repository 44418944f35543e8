/*
 * Describes a live-share link: its share id, stored password, description and notes, its lifetime
 * and the account and user who created it. Active is true on each new instance until something
 * clears it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SharedWebAPI.Models {
    public class LiveShareLink {
        [Key]
        public long DbId { get; set; }
        public string ShareId { get; set; }
        public string SecurePW { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public bool Active { get; set; } = true;
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Nullable, so a link can exist without any expiration date.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
        public string SummaryID { get; set; }
        public string TargetID { get; set; }
        public string Account { get; set; }
        public string CreatedByUser { get; set; }
    }
}
