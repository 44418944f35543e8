/*
 * Records one logged action on a live-share link: the link it belongs to, when it happened, the
 * caller's IP address and free log text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SharedWebAPI.Models {
    public class LiveShareHistory {
        [Key]
        public long DbId { get; set; }
        public long LinkId { get; set; }
        public virtual LiveShareLink Link { get; set; }
        public DateTime Date { get; set; }
        public string IPAddress { get; set; }
        public string Action { get; set; }
        public string LogText { get; set; }
    }
}
