/*
 * Defines the MessagePack shape of a whole session: SessionData holds the session's settings, and
 * its lists hold HostData and CommentData, with each member bound to a fixed integer key. ToBytes
 * serializes a session. FromBytes turns bytes back into one and rejects input that fails to parse,
 * has another format tag or has no host list. SessionStore.WriteSession and ReadSession move the
 * same objects in and out of SQLite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MessagePack;

namespace Seldevel.Persistence
{
    /// <summary>
    /// A whole session: its settings, hosts with their samples, and comments. The store reads and
    /// writes it, and the session file (PP2) is its MessagePack form.
    /// </summary>
    [MessagePackObject]
    public class SessionData
    {
        /// <summary>
        /// Each new SessionData carries this tag through Format's initializer, and FromBytes
        /// accepts only an exact match.
        /// </summary>
        public const string FileFormat = "PP2/1";

        /// <summary>
        /// The integer keys decide where each value sits in the bytes, so renumbering or reusing a
        /// key changes how files written earlier are read.
        /// </summary>
        [Key(0)] public string Format { get; set; } = FileFormat;
        [Key(1)] public string SessionID { get; set; }
        [Key(2)] public string TargetName { get; set; }
        [Key(3)] public string TargetAddress { get; set; }
        [Key(4)] public string Description { get; set; }
        [Key(5)] public string ConfigID { get; set; }
        /// <summary>
        /// Tick values are DateTime and TimeSpan ticks of 100 nanoseconds; SessionStore turns
        /// StartTicks and EndTicks back into UTC DateTimes.
        /// </summary>
        [Key(6)] public long IntervalTicks { get; set; }
        [Key(7)] public long StartTicks { get; set; }
        [Key(8)] public long EndTicks { get; set; }
        [Key(9)] public int Mode { get; set; }
        [Key(10)] public int PersistenceMode { get; set; }
        [Key(11)] public string SentinelID { get; set; }
        [Key(12)] public long SquadID { get; set; }
        [Key(13)] public int MaxHops { get; set; }
        [Key(14)] public int LicenseMode { get; set; }
        [Key(15)] public List<HostData> Hosts { get; set; } = new List<HostData>();
        [Key(16)] public List<CommentData> Comments { get; set; } = new List<CommentData>();

        public byte[] ToBytes()
        {
            return MessagePackSerializer.Serialize(this);
        }

        public static SessionData FromBytes(byte[] data)
        {
            SessionData session;
            try
            {
                // A parse failure is rewrapped below, so callers need only catch
                // InvalidDataException.
                session = MessagePackSerializer.Deserialize<SessionData>(data);
            }
            catch (MessagePackSerializationException ex)
            {
                throw new InvalidDataException("Not a session file", ex);
            }

            // Bytes that parse yet lack the tag, or that leave Hosts null, are refused the same
            // way as unreadable ones.
            if (session == null || session.Format != FileFormat || session.Hosts == null)
                throw new InvalidDataException("Not a session file");
            return session;
        }
    }

    /// <summary>
    /// A host and its samples as parallel arrays of UTC ticks and latencies; a lost sample has a
    /// NaN latency.
    /// </summary>
    [MessagePackObject]
    public class HostData
    {
        [Key(0)] public int HostID { get; set; }
        [Key(1)] public int HopNumber { get; set; }
        [Key(2)] public string Address { get; set; }
        [Key(3)] public string DnsName { get; set; }
        [Key(4)] public string CustomName { get; set; }
        [Key(5)] public bool IsTarget { get; set; }
        [Key(6)] public Dictionary<string, string> CustomValues { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Times[i] and Latencies[i] form one sample, so both arrays must stay the same length;
        /// SessionStore.WriteSession reads Latencies by the indexes of Times.
        /// </summary>
        [Key(7)] public long[] Times { get; set; } = new long[0];
        [Key(8)] public float[] Latencies { get; set; } = new float[0];
    }

    [MessagePackObject]
    public class CommentData
    {
        /// <summary>
        /// SessionStore keys comments by session and this Id, so saving a comment with an Id
        /// already used replaces the earlier one.
        /// </summary>
        [Key(0)] public long Id { get; set; }
        [Key(1)] public long DateTicks { get; set; }
        [Key(2)] public string Text { get; set; }
        [Key(3)] public bool IsPublic { get; set; }
    }
}
