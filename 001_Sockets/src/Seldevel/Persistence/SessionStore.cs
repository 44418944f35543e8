/*
 * Keeps sessions in a SQLite file in the data folder, using four tables that each carry the
 * SessionID: Sessions, Hosts, Samples and Comments. The constructor opens one connection that
 * every method shares, and each public method takes _Lock, so calls from several threads run one
 * at a time. SaveSession, SaveHost, AddSamples and the comment methods change a session piece by
 * piece. WriteSession replaces a whole SessionData, ReadSession rebuilds one, and GetSessions
 * builds list snapshots. Private helpers bind named parameters, turning null into SQL NULL, and
 * run each statement either inside a given transaction or on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Seldevel.Model;

namespace Seldevel.Persistence
{
    /// <summary>
    /// The kept sessions in a SQLite file of the data folder: one row per session, host, sample
    /// (a lost sample has a NULL latency) and comment.
    /// </summary>
    public class SessionStore : IDisposable
    {
        public const string FileName = "sessions.db";

        /// <summary>
        /// Every statement runs on this one connection, which is why each public method locks _Lock
        /// before using it.
        /// </summary>
        readonly SqliteConnection _Connection;
        readonly object _Lock = new object();

        public SessionStore(string dataFolder)
        {
            // CreateDirectory does nothing when the folder already exists, and opening the
            // connection creates the database file if it is missing.
            Directory.CreateDirectory(dataFolder);
            _Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(dataFolder, FileName) }.ToString());
            _Connection.Open();
            // IF NOT EXISTS lets this run at every start without touching existing tables or rows.
            // No table has a foreign key, so removing a session means deleting from each table.
            // Samples has no primary key, so inserting the same sample twice stores it twice; the
            // index matches the per-session lookups ordered by host and time.
            Execute(null, @"CREATE TABLE IF NOT EXISTS Sessions (SessionID TEXT PRIMARY KEY, TargetName TEXT, TargetAddress TEXT,
                Description TEXT, ConfigID TEXT, IntervalTicks INTEGER, StartTicks INTEGER, EndTicks INTEGER, Mode INTEGER,
                SentinelID TEXT, SquadID INTEGER, MaxHops INTEGER);
                CREATE TABLE IF NOT EXISTS Hosts (SessionID TEXT, HostID INTEGER, HopNumber INTEGER, Address TEXT, DnsName TEXT,
                CustomName TEXT, IsTarget INTEGER, CustomValues TEXT, PRIMARY KEY (SessionID, HostID));
                CREATE TABLE IF NOT EXISTS Samples (SessionID TEXT, HostID INTEGER, TimeTicks INTEGER, Latency REAL);
                CREATE INDEX IF NOT EXISTS SamplesBySession ON Samples (SessionID, HostID, TimeTicks);
                CREATE TABLE IF NOT EXISTS Comments (SessionID TEXT, CommentID INTEGER, DateTicks INTEGER, Text TEXT,
                IsPublic INTEGER, PRIMARY KEY (SessionID, CommentID));");
        }

        /// <summary>
        /// INSERT OR REPLACE overwrites an existing row with the same SessionID, EndTicks included,
        /// and leaves that session's hosts, samples and comments as they are.
        /// </summary>
        public void SaveSession(SessionData session)
        {
            lock (_Lock)
                SaveSessionRow(null, session);
        }

        /// <summary>
        /// Replaces any host row with the same session and HostID; the host's Times and Latencies
        /// are not written here, only by AddSamples or WriteSession.
        /// </summary>
        public void SaveHost(string sessionID, HostData host)
        {
            lock (_Lock)
                SaveHostRow(null, sessionID, host);
        }

        /// <summary>
        /// Adds one round's samples and moves the session's end time to the round.
        /// </summary>
        public void AddSamples(string sessionID, DateTime time, IEnumerable<KeyValuePair<int, Sample>> samples)
        {
            lock (_Lock)
            {
                using (SqliteTransaction transaction = _Connection.BeginTransaction())
                {
                    // Each pair is a HostID and its sample; a lost sample is stored with a NULL
                    // latency, whatever its Latency holds.
                    foreach (KeyValuePair<int, Sample> sample in samples)
                        InsertSample(transaction, sessionID, sample.Key, sample.Value.Time.Ticks, sample.Value.Lost ? (float?)null : sample.Value.Latency);
                    // The EndTicks < @end guard only ever moves the end forward: with a stored end
                    // of 500, a round at 400 leaves it at 500 and a round at 600 sets 600. When no
                    // session row exists, nothing changes.
                    Execute(transaction, "UPDATE Sessions SET EndTicks = @end WHERE SessionID = @session AND EndTicks < @end",
                        ("@end", time.Ticks), ("@session", sessionID));
                    // The samples and the end time commit together; an exception before Commit
                    // disposes the transaction uncommitted, which rolls all of it back.
                    transaction.Commit();
                }
            }
        }

        public void SaveComment(string sessionID, CommentData comment)
        {
            lock (_Lock)
                SaveCommentRow(null, sessionID, comment);
        }

        /// <summary>
        /// Deleting an unknown comment ID changes no row and raises no error.
        /// </summary>
        public void DeleteComment(string sessionID, long commentID)
        {
            lock (_Lock)
                Execute(null, "DELETE FROM Comments WHERE SessionID = @session AND CommentID = @id", ("@session", sessionID), ("@id", commentID));
        }

        /// <summary>
        /// The result is true only when a Sessions row was removed, since rows keeps just the count
        /// from the last table in the loop.
        /// </summary>
        public bool DeleteSession(string sessionID)
        {
            lock (_Lock)
            {
                using (SqliteTransaction transaction = _Connection.BeginTransaction())
                {
                    int rows = 0;
                    // Sessions comes last so that its delete count becomes the result; all four
                    // deletes commit or roll back together.
                    foreach (string table in new[] { "Samples", "Hosts", "Comments", "Sessions" })
                        rows = Execute(transaction, "DELETE FROM " + table + " WHERE SessionID = @session", ("@session", sessionID));
                    transaction.Commit();
                    return rows > 0;
                }
            }
        }

        /// <summary>
        /// Writes a whole session, replacing what the store held for it.
        /// </summary>
        public void WriteSession(SessionData session)
        {
            // Clearing first keeps hosts, samples and comments that the new data lacks from
            // surviving, and keeps already stored samples from being inserted a second time.
            DeleteSession(session.SessionID);
            lock (_Lock)
            {
                using (SqliteTransaction transaction = _Connection.BeginTransaction())
                {
                    // Only the Sessions columns are kept: Format, PersistenceMode and LicenseMode
                    // are not stored, and ReadSession gives PersistenceMode back as
                    // PersistLocally.
                    SaveSessionRow(transaction, session);
                    foreach (HostData host in session.Hosts)
                    {
                        SaveHostRow(transaction, session.SessionID, host);
                        // Latencies is read at the indexes of Times, so it must be at least as
                        // long; a NaN latency becomes a NULL row, the store's form of a lost
                        // sample.
                        for (int i = 0; i < host.Times.Length; i++)
                            InsertSample(transaction, session.SessionID, host.HostID, host.Times[i], float.IsNaN(host.Latencies[i]) ? (float?)null : host.Latencies[i]);
                    }
                    foreach (CommentData comment in session.Comments)
                        SaveCommentRow(transaction, session.SessionID, comment);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The whole stored session, or null when the store has no such session.
        /// </summary>
        public SessionData ReadSession(string sessionID)
        {
            lock (_Lock)
            {
                // The session row is read first, so an unknown ID returns null before the sample,
                // host and comment queries run.
                SessionData session = ReadSessions("WHERE SessionID = @session", sessionID).FirstOrDefault();
                if (session == null)
                    return null;

                // Groups samples by HostID, and the ORDER BY keeps each host's times ascending;
                // for example, rows (2,10), (5,10) and (2,20) give host 2 times [10,20] and host 5
                // times [10].
                Dictionary<int, (List<long> times, List<float> latencies)> samples = new Dictionary<int, (List<long>, List<float>)>();
                using (SqliteDataReader reader = Query("SELECT HostID, TimeTicks, Latency FROM Samples WHERE SessionID = @session ORDER BY HostID, TimeTicks", ("@session", sessionID)))
                {
                    while (reader.Read())
                    {
                        int hostID = reader.GetInt32(0);
                        if (!samples.TryGetValue(hostID, out var lists))
                            samples[hostID] = lists = (new List<long>(), new List<float>());
                        lists.times.Add(reader.GetInt64(1));
                        // NULL becomes NaN again, the in-memory mark for a lost sample.
                        lists.latencies.Add(reader.IsDBNull(2) ? float.NaN : reader.GetFloat(2));
                    }
                }

                using (SqliteDataReader reader = Query("SELECT HostID, HopNumber, Address, DnsName, CustomName, IsTarget, CustomValues FROM Hosts WHERE SessionID = @session ORDER BY HostID", ("@session", sessionID)))
                {
                    while (reader.Read())
                    {
                        // SaveHostRow always writes a JSON object to CustomValues, an empty one
                        // for null, which GetString and the deserializer read back here.
                        HostData host = new HostData
                        {
                            HostID = reader.GetInt32(0),
                            HopNumber = reader.GetInt32(1),
                            Address = reader.IsDBNull(2) ? null : reader.GetString(2),
                            DnsName = reader.IsDBNull(3) ? null : reader.GetString(3),
                            CustomName = reader.IsDBNull(4) ? null : reader.GetString(4),
                            IsTarget = reader.GetInt32(5) != 0,
                            CustomValues = JsonSerializer.Deserialize<Dictionary<string, string>>(reader.GetString(6))
                        };
                        // Only hosts that have a row take sample lists, so samples whose HostID
                        // has no host row are left out; a host with no samples keeps its empty
                        // arrays.
                        if (samples.TryGetValue(host.HostID, out var lists))
                        {
                            host.Times = lists.times.ToArray();
                            host.Latencies = lists.latencies.ToArray();
                        }
                        session.Hosts.Add(host);
                    }
                }

                // Comments come back ordered by their IDs, whatever order they were saved in.
                using (SqliteDataReader reader = Query("SELECT CommentID, DateTicks, Text, IsPublic FROM Comments WHERE SessionID = @session ORDER BY CommentID", ("@session", sessionID)))
                {
                    while (reader.Read())
                        session.Comments.Add(new CommentData { Id = reader.GetInt64(0), DateTicks = reader.GetInt64(1), Text = reader.IsDBNull(2) ? null : reader.GetString(2), IsPublic = reader.GetInt32(3) != 0 });
                }

                return session;
            }
        }

        /// <summary>
        /// Every stored session with its sample and host counts; IsRunning is left for the server.
        /// </summary>
        public List<SessionSnapshot> GetSessions()
        {
            lock (_Lock)
            {
                // An empty filter makes ReadSessions return every session ordered by StartTicks;
                // the null ID is still bound to @session but goes unused.
                List<SessionSnapshot> snapshots = ReadSessions("", null).Select(s => new SessionSnapshot
                {
                    SessionID = s.SessionID,
                    TargetName = s.TargetName,
                    TargetAddress = s.TargetAddress,
                    Description = s.Description,
                    ConfigID = s.ConfigID,
                    StartTime = new DateTime(s.StartTicks, DateTimeKind.Utc),
                    EndTime = new DateTime(s.EndTicks, DateTimeKind.Utc),
                    TraceInterval = TimeSpan.FromTicks(s.IntervalTicks),
                    PersistenceMode = SessionPersistenceMode.PersistLocally,
                    SentinelID = s.SentinelID,
                    SquadID = s.SquadID
                }).ToList();

                foreach (SessionSnapshot snapshot in snapshots)
                {
                    // Two more queries run per session, counting its sample rows and its host
                    // rows.
                    snapshot.SampleCount = CountSamples(snapshot.SessionID);
                    snapshot.HostCount = Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Hosts WHERE SessionID = @session", ("@session", snapshot.SessionID)));
                }
                return snapshots;
            }
        }

        /// <summary>
        /// The number of samples stored for a session, -1 when the store has no such session.
        /// </summary>
        public long GetSampleCount(string sessionID)
        {
            lock (_Lock)
            {
                // The Sessions row is checked separately, so a known session without samples gives
                // 0 while an unknown one gives -1.
                if (Convert.ToInt64(Scalar("SELECT COUNT(*) FROM Sessions WHERE SessionID = @session", ("@session", sessionID))) == 0)
                    return -1;
                return CountSamples(sessionID);
            }
        }

        public void Dispose()
        {
            // Taking the lock lets a call already holding it finish before the connection closes.
            lock (_Lock)
                _Connection.Dispose();
        }

        long CountSamples(string sessionID)
        {
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM Samples WHERE SessionID = @session", ("@session", sessionID)));
        }

        List<SessionData> ReadSessions(string where, string sessionID)
        {
            List<SessionData> sessions = new List<SessionData>();
            using (SqliteDataReader reader = Query("SELECT SessionID, TargetName, TargetAddress, Description, ConfigID, IntervalTicks, StartTicks, EndTicks, Mode, SentinelID, SquadID, MaxHops FROM Sessions " + where + " ORDER BY StartTicks", ("@session", sessionID)))
            {
                while (reader.Read())
                {
                    sessions.Add(new SessionData
                    {
                        SessionID = reader.GetString(0),
                        TargetName = reader.IsDBNull(1) ? null : reader.GetString(1),
                        TargetAddress = reader.IsDBNull(2) ? null : reader.GetString(2),
                        Description = reader.IsDBNull(3) ? null : reader.GetString(3),
                        ConfigID = reader.IsDBNull(4) ? null : reader.GetString(4),
                        IntervalTicks = reader.GetInt64(5),
                        StartTicks = reader.GetInt64(6),
                        EndTicks = reader.GetInt64(7),
                        Mode = reader.GetInt32(8),
                        SentinelID = reader.IsDBNull(9) ? null : reader.GetString(9),
                        SquadID = reader.GetInt64(10),
                        MaxHops = reader.GetInt32(11),
                        PersistenceMode = (int)SessionPersistenceMode.PersistLocally
                    });
                }
            }
            return sessions;
        }

        /// <summary>
        /// A null transaction makes this statement run and commit on its own.
        /// </summary>
        void SaveSessionRow(SqliteTransaction transaction, SessionData s)
        {
            // Only these twelve columns are written; the host and comment lists are saved through
            // their own rows.
            Execute(transaction, @"INSERT OR REPLACE INTO Sessions (SessionID, TargetName, TargetAddress, Description, ConfigID, IntervalTicks,
                StartTicks, EndTicks, Mode, SentinelID, SquadID, MaxHops) VALUES (@session, @target, @address, @description, @config,
                @interval, @start, @end, @mode, @sentinel, @squad, @maxHops)",
                ("@session", s.SessionID), ("@target", s.TargetName), ("@address", s.TargetAddress), ("@description", s.Description),
                ("@config", s.ConfigID), ("@interval", s.IntervalTicks), ("@start", s.StartTicks), ("@end", s.EndTicks), ("@mode", s.Mode),
                ("@sentinel", s.SentinelID), ("@squad", s.SquadID), ("@maxHops", s.MaxHops));
        }

        void SaveHostRow(SqliteTransaction transaction, string sessionID, HostData h)
        {
            // CustomValues is stored as JSON text, with a null dictionary written as an empty
            // object, so ReadSession always finds a string.
            Execute(transaction, @"INSERT OR REPLACE INTO Hosts (SessionID, HostID, HopNumber, Address, DnsName, CustomName, IsTarget, CustomValues)
                VALUES (@session, @host, @hop, @address, @dns, @custom, @target, @values)",
                ("@session", sessionID), ("@host", h.HostID), ("@hop", h.HopNumber), ("@address", h.Address), ("@dns", h.DnsName),
                ("@custom", h.CustomName), ("@target", h.IsTarget ? 1 : 0), ("@values", JsonSerializer.Serialize(h.CustomValues ?? new Dictionary<string, string>())));
        }

        void SaveCommentRow(SqliteTransaction transaction, string sessionID, CommentData c)
        {
            Execute(transaction, "INSERT OR REPLACE INTO Comments (SessionID, CommentID, DateTicks, Text, IsPublic) VALUES (@session, @id, @date, @text, @public)",
                ("@session", sessionID), ("@id", c.Id), ("@date", c.DateTicks), ("@text", c.Text), ("@public", c.IsPublic ? 1 : 0));
        }

        void InsertSample(SqliteTransaction transaction, string sessionID, int hostID, long ticks, float? latency)
        {
            // A plain INSERT: calling it twice for the same sample leaves two rows.
            Execute(transaction, "INSERT INTO Samples (SessionID, HostID, TimeTicks, Latency) VALUES (@session, @host, @time, @latency)",
                ("@session", sessionID), ("@host", hostID), ("@time", ticks), ("@latency", latency));
        }

        /// <summary>
        /// Binds each named value, sending null as DBNull.Value so SQL NULL is stored; a float?
        /// with no value reaches here as null.
        /// </summary>
        SqliteCommand Command(SqliteTransaction transaction, string sql, (string name, object value)[] parameters)
        {
            SqliteCommand command = _Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            foreach ((string name, object value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Returns the number of rows the statement changed, which DeleteSession uses for its
        /// result.
        /// </summary>
        int Execute(SqliteTransaction transaction, string sql, params (string, object)[] parameters)
        {
            using (SqliteCommand command = Command(transaction, sql, parameters))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row; SQLite gives COUNT(*) as a 64-bit integer,
        /// which callers convert.
        /// </summary>
        object Scalar(string sql, params (string, object)[] parameters)
        {
            using (SqliteCommand command = Command(null, sql, parameters))
                return command.ExecuteScalar();
        }

        /// <summary>
        /// The caller owns the returned reader and disposes it in a using block; it always runs
        /// outside any transaction.
        /// </summary>
        SqliteDataReader Query(string sql, params (string, object)[] parameters)
        {
            SqliteCommand command = Command(null, sql, parameters);
            return command.ExecuteReader(System.Data.CommandBehavior.Default);
        }
    }
}
