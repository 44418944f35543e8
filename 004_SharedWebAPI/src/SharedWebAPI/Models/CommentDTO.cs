using System;
using System.Text.Json.Serialization;

namespace SharedWebAPI.Models {
    /// <summary>
    /// A comment on a session. Id, SessionWebId and When are the same values as CommentID,
    /// SessionWebID and CreatedAt under the names the trace's own comment path uses; they are left
    /// out of JSON so each value travels once.
    /// </summary>
    public class CommentDTO {
        public long CommentID { get; set; }
        public string User { get; set; }
        public string SessionWebID { get; set; }
        public string DataPath { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Locked { get; set; }
        public string Role { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? EditedAt { get; set; }
        public string ExtraAttributesJson { get; set; }

        [JsonIgnore]
        public string Id { get => CommentID.ToString(); set => CommentID = Convert.ToInt64(value); }

        [JsonIgnore]
        public string SessionWebId { get => SessionWebID; set => SessionWebID = value; }

        [JsonIgnore]
        public DateTime When { get => CreatedAt; set => CreatedAt = value; }
    }
}
