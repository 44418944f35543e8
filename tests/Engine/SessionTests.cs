/*
 * Tests session lifetime on a PingServer with real tracing of 127.0.0.1. A kept session is listed
 * with its sample count, read back by a new server on the same folder and deleted. Ad-hoc sessions
 * are never listed, and saved PP2 bytes load back as a new, unlisted session. Summaries report
 * host and collector changes through events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Requests;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Xunit;

namespace Tests.Engine
{
    public class SessionTests : EngineTestBase
    {
        [Fact]
        public void AKeptSessionIsListedLoadedAgainAndDeleted()
        {
            ICollector collector = Trace();
            collector.RenameHost(1, "home");
            CommentRecord comment = new CommentRecord();
            comment.Text("note");
            collector.UpdateComment(comment, CommentAction.Insert);
            WaitFor(() => collector.GetSampleCount() >= 3);
            // The count is read after Close, so it is the final figure the stored session must
            // match.
            collector.Close(false);
            long count = collector.GetSampleCount();

            ISessionSnapshot stored = Assert.Single(Server.GetStoredSessions());
            // The stored snapshot is no longer running and keeps the session id, count and target
            // address.
            Assert.Equal((collector.SessionID, count, false, "127.0.0.1"), (stored.SessionID, stored.SampleCount, stored.IsRunning, stored.TargetAddress));
            Assert.Equal(count, Server.GetSampleCount(collector.SessionID));

            // A new server on the same data folder reads the session back.
            Server.Dispose();
            // The reloaded session is paused and keeps the renamed host, the comment, the count
            // and the time of the last sample.
            using (PingServer again = new PingServer(Folder))
            {
                ICollector loaded = again.GetCollectorByID(again.LoadSession(collector.SessionID));
                Assert.Equal(CollectorStatus.Paused, loaded.GetStatus());
                Assert.Equal(count, loaded.GetSampleCount());
                Assert.Equal("home", loaded.TargetHost.PreferredName);
                Assert.Equal("note", loaded.GetComments().Single().Text());
                Assert.Equal(collector.GetDataTemporals().End, loaded.GetDataTemporals().End);

                // Deleting drops the session from the list and from the server, and loading it
                // again throws KeyNotFoundException.
                Assert.True(again.DeleteSession(collector.SessionID));
                Assert.Empty(again.GetStoredSessions());
                Assert.Null(again.GetCollectorByID(collector.SessionID));
                Assert.Throws<KeyNotFoundException>(() => again.LoadSession(collector.SessionID));
            }
        }

        [Fact]
        public async Task TheAdHocModeKeepsNothing()
        {
            // Tracing with persist off gives AdHoc mode, so only the kept session is listed.
            ICollector adHoc = Trace(persist: false);
            ICollector kept = Trace();
            WaitFor(() => kept.GetSampleCount() >= 2 && adHoc.GetSampleCount() >= 2);
            Assert.Equal(SessionPersistenceMode.AdHoc, await adHoc.GetPersistenceModeAsync());
            Assert.Equal(new[] { kept.SessionID }, Server.GetStoredSessions().Select(s => s.SessionID));

            // Switching the kept session to AdHoc removes it from the list. Switching back lists
            // it again, and after Pause the stored count matches.
            await kept.SetPersistenceMode(SessionPersistenceMode.AdHoc);
            adHoc.Close(false);
            Assert.Empty(Server.GetStoredSessions());

            await kept.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
            kept.Pause();
            Assert.Equal(kept.GetSampleCount(), Server.GetStoredSessions().Single().SampleCount);
        }

        [Fact]
        public async Task ASavedSessionLoadsBackAsANewSession()
        {
            ICollector collector = Trace();
            collector.SetCustomValue(1, "site", "lab");
            WaitFor(() => collector.GetSampleCount() >= 3);
            collector.Pause();

            // The saved bytes load under the id "imported" with the same hosts, samples and custom
            // value, yet the new session is not listed as stored.
            byte[] file = await Server.SavePP2(collector.CollectorID, DateTime.MinValue, default(DateTime), -1, default(Seldevel.Licensing.LicenseStatusMode));
            string id = Server.LoadPP2(file, null, -1, false, "imported", null, false);

            ICollector loaded = Server.GetCollectorByID(id);
            Assert.Equal("imported", id);
            Assert.Equal(collector.GetHosts().Select(h => (h.HostID, h.IPAddress)), loaded.GetHosts().Select(h => (h.HostID, h.IPAddress)));
            Assert.Equal(collector.GetSamples(1, DateTime.MinValue, DateTime.MaxValue), loaded.GetSamples(1, DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal("lab", loaded.TargetHost.CustomValues["site"]);
            Assert.DoesNotContain(Server.GetStoredSessions(), s => s.SessionID == id);

            // Passing 2 instead of -1 saves a file that loads with just 2 samples.
            byte[] latest = await Server.SavePP2(collector.CollectorID, DateTime.MinValue, default(DateTime), 2, default(Seldevel.Licensing.LicenseStatusMode));
            Assert.Equal(2, Server.GetCollectorByID(Server.LoadPP2(latest, null, -1, false, null, null, false)).GetSampleCount());
            // Bytes that are not a PP2 file throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Server.LoadPP2(new byte[] { 1, 2, 3 }, null, -1, false, null, null, false));
        }

        [Fact]
        public void TheSummaryFollowsHostsAndCollectors()
        {
            ICollector first = Trace();
            // Change events are collected in order so the whole sequence can be compared at the
            // end.
            ISummary summary = Server.CreateSummary("mine");
            List<(SummaryChangeType, string)> changes = new List<(SummaryChangeType, string)>();
            summary.ItemsChanged += c => changes.Add((c.Change, c.CollectorID));
            int configurations = 0;
            summary.ConfigurationChanged += e => configurations++;

            summary.AddHost(first.CollectorID, 1);
            // Adding the same host twice leaves one item, and the collector records the summary's
            // id.
            summary.AddHost(first.CollectorID, 1);
            Assert.Single(summary.Items);
            Assert.Equal(new[] { summary.SessionId }, first.DBSummaryIDs);
            // Pause, RemoveHost, AddHost and Close each add one event, in that order. Close ends
            // with HostRemoved and an empty summary.
            first.Pause();
            summary.RemoveHost(first.CollectorID, 1);
            first.SetConfiguration("config-b");
            summary.AddHost(first.CollectorID, first.TargetHost.HostID);
            first.SetConfiguration("config-c");
            // config-b comes while the summary holds none of the collector's hosts and config-c
            // after the host is back, and the test expects one event in all.
            Assert.Equal(1, configurations);
            first.Close(false);

            Assert.Equal(new[] { SummaryChangeType.HostAdded, SummaryChangeType.CollectorPaused, SummaryChangeType.HostRemoved, SummaryChangeType.HostAdded, SummaryChangeType.HostRemoved },
                changes.Select(c => c.Item1));
            Assert.Empty(summary.Items);

            ICollector running = Trace();
            // A summary that includes running collectors lists the running one and one created
            // later, but not the closed one.
            ISummary all = Server.CreateSummary("all", true);
            ICollector later = Trace();
            Assert.Equal(new[] { running.CollectorID, later.CollectorID }, all.Items.Select(i => i.CollectorID));
            Assert.True(all.IncludeRunning);
            int statuses = 0;
            all.CollectorStatusChanged += e => statuses++;
            // Pausing a listed collector raises one status event; closing the summary returns
            // true, and it can no longer be found.
            later.Pause();
            Assert.Equal(1, statuses);
            Assert.Equal(all.SessionId, Server.GetSummaries().Single(s => s.Name == "all").SessionId);
            Assert.True(Server.CloseSummary(all.SessionId));
            Assert.Null(Server.GetSummary(all.SessionId));
        }
    }
}
