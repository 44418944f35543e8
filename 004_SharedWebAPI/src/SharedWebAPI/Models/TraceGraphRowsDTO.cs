using System;
using System.Collections.Generic;

namespace SharedWebAPI.Models {
    /// <summary>
    /// The rows of a trace grid, with the details of the list they belong to.
    /// </summary>
    public class TraceGraphRowsDTO {
        public TraceGraphRowDTO[] Rows { get; set; }
        public GridDetailsDTO Details { get; set; }
        public string UniqueID { get; set; }
        public int WarningSpeed { get; set; }
        public int BadSpeed { get; set; }
        public int GraphScale { get; set; }
    }

    /// <summary>
    /// One host's row: its column values by column name, and the trace it belongs to.
    /// </summary>
    public class TraceGraphRowDTO {
        public string ID { get; set; }
        public bool Editable { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime TraceStart { get; set; }
        public DateTime TraceEnd { get; set; }
        public double TraceInterval { get; set; }
        public bool IsRunning { get; set; }
        public string SentinelId { get; set; }
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A row the client asks for: the host's id and the time range of its values.
    /// </summary>
    public interface IRowUpdateRequest {
        string ID { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
    }

    public class GridDetailsDTO {
        public string ConfigurationID { get; set; }
        public bool Editable { get; set; }
    }
}
