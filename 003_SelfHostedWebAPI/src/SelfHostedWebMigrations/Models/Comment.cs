using System;
using System.ComponentModel.DataAnnotations;

namespace SelfHostedWebMigrations.Models
{
    /// <summary>
    /// A comment on a span of a session's data, kept in the web program's database under the
    /// session it belongs to; CreatedBy is the id of the user who wrote it.
    /// </summary>
    public class Comment
    {
        [Key]
        public long CommentID { get; set; }
        public string SessionWebID { get; set; }
        public string DataPath { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? EditedAt { get; set; }
        public string CreatedBy { get; set; }
        public string Role { get; set; }
        public string Type { get; set; }
        public bool Locked { get; set; }
        public string Text { get; set; }
    }
}
