/*
 * Declares persistence contracts for sessions and squads. These include a mode for whether a
 * session is kept or discarded, update notices naming the affected session, and squad and
 * squad-session records keyed by database ids. Squad summaries with their entries and the session
 * states are declared here as well.
 */
using Remoting;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Seldevel.Persistence
{
    [Contract(1)]
    public enum SessionPersistenceMode
    {
        [Display(Name = "Kept")]
        PersistLocally,
        [Display(Name = "Will Discard")]
        AdHoc
    }

    [Contract(1)]
    public interface ISessionPersistenceUpdateArgs
    {
        [Member(1)]
        SessionPersistenceUpdateType UpdateType { get; set; }

        [Member(2)]
        string SessionID { get; set; }
    }

    [Contract(1)]
    public enum SessionPersistenceUpdateType
    {
        NewSessionPersisted,
        SessionDeleted
    }

    /// <summary>
    /// A squad session links a session id to its squad through SquadDbID and holds its own DbID
    /// separately.
    /// </summary>
    [Contract(1)]
    public interface ISquadSession
    {
        [Member(1)]
        int DbID { get; set; }

        [Member(2)]
        string SessionID { get; set; }

        [Member(3)]
        int SquadDbID { get; set; }

        [Member(4)]
        string ConfigID { get; set; }

        /// <summary>
        /// TraceInterval is a plain int, and the type states no unit for it.
        /// </summary>
        [Member(5)]
        int TraceInterval { get; set; }

        /// <summary>
        /// RunningState is an int, not SessionState, so nothing in the type ties it to that enum's
        /// values.
        /// </summary>
        [Member(6)]
        int RunningState { get; set; }

        [Member(7)]
        string SentinelID { get; set; }
    }

    /// <summary>
    /// Unlike the other records in this file, the summary and its entries carry no Member numbers.
    /// </summary>
    [Contract(1)]
    public interface ISquadSummary
    {
        int DbID { get; set; }
        Boolean IsAllTargets { get; set; }
        Guid Guid { get; set; }
        int SquadDbID { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Entries is a mutable List, so holders can change it in place as well as replace it.
        /// </summary>
        List<ISquadSummaryEntry> Entries { get; set; }
    }

    /// <summary>
    /// Each entry carries its summary id and also the squad id, which the summary itself holds.
    /// </summary>
    [Contract(1)]
    public interface ISquadSummaryEntry
    {
        int DbID { get; set; }
        int SummaryDbID { get; set; }
        int SquadDbID { get; set; }
        string SessionID { get; set; }
        int HostID { get; set; }
    }

    [Contract(1)]
    public interface ISquad
    {
        [Member(1)]
        int DbID { get; set; }

        [Member(2)]
        Guid Guid { get; set; }

        [Member(3)]
        DateTime CreatedTimestamp { get; set; }

        [Member(4)]
        string Description { get; set; }

        [Member(5)]
        bool IsCurrentlyRunning { get; set; }

        [Member(6)]
        bool IsNewlyCreated { get; set; }

        // Readonly Properties
        bool Deletable { get; }

        /// <summary>
        /// These three properties are getter-only and have no Member numbers, so callers cannot set
        /// them through this contract.
        /// </summary>
        bool HasDefaultDescription { get; }

        bool IsSentinelSquad { get; }
    }

    /// <summary>
    /// Only WillDelete has a display name; the values run in order from Active as 0 to Unknown as
    /// 4.
    /// </summary>
    [Contract(1)]
    public enum SessionState
    {
        Active,
        Pause,
        Archived,
        [Display(Name = "Will Delete")]
        WillDelete,
        Unknown
    }
}
