using System;
using Seldevel.Controller;
using Seldevel.Persistence;
using SelfHostedWebAPI.Services;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// A request for one grid row: the host's web id (session id, separator, host id) and the time
    /// span of its statistics.
    /// </summary>
    public class TargetHostDTO : IRowUpdateRequest
    {
        /// <summary>
        /// The target's host id in every session.
        /// </summary>
        const int TargetHostID = 1;

        public TargetHostDTO()
        {
        }

        public TargetHostDTO(ISummaryItem item, DateTime start, DateTime end)
        {
            ID = new SessionIdHolder(item.CollectorID, item.HostID).ToSessionWebId();
            Start = start;
            End = end;
        }

        public TargetHostDTO(ICollector target, int hostId, DateTime start, DateTime end)
        {
            ID = new SessionIdHolder(target.CollectorID, hostId).ToSessionWebId();
            Start = start;
            End = end;
        }

        public TargetHostDTO(ISessionSnapshot session)
        {
            ID = new SessionIdHolder(session.SessionID, TargetHostID).ToSessionWebId();
            Start = session.StartTime;
            End = session.EndTime;
        }

        public string ID { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
