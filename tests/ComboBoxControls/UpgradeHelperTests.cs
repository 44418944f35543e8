/*
 * Tests the prompt that offers to move an old database file to its new name inside a temporary
 * data folder. A handler on AlertService.Shown records each alert message and answers it with the
 * next queued choice, so the queued strings decide the path through the dialog. Help opens a page
 * and asks again, and a report writes an error report and asks again. A failed move is retried,
 * reported and asked again. With nothing to move, no question is asked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using AppKit;
using AppServices;
using Dialogs;
using Resources;
using Xunit;

namespace Tests.ComboBoxControls
{
    [Collection("ComboBoxControls")]
    public class UpgradeHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder; Dispose deletes
        /// it and unhooks the handler so later tests in the collection get no stale answers.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("upgrade").FullName;
        readonly Queue<string> answers = new Queue<string>();
        readonly List<string> asked = new List<string>();
        readonly Action<OpenAlert> answer;

        public UpgradeHelperTests()
        {
            PathProvider.DataFolder = folder;
            answer = alert =>
            {
                asked.Add(alert.Message);
                // Dequeue throws when the prompt asks more often than answers were queued, so an
                // extra question fails the test.
                alert.Answer(answers.Dequeue());
            };
            AlertService.Shown += answer;
        }

        public void Dispose()
        {
            AlertService.Shown -= answer;
            Directory.Delete(folder, true);
        }

        string OldPath => Path.Combine(folder, Strings.Dd);
        string NewPath => Path.Combine(folder, Strings.DE);

        /// <summary>
        /// The old file is written first so the helper has something to offer.
        /// </summary>
        Task<bool> Prompt(params string[] choices)
        {
            File.WriteAllText(OldPath, "old");
            foreach (var choice in choices)
                answers.Enqueue(choice);
            return UpgradeHelper.PromptMigrationAsync();
        }

        [Fact]
        public async Task HelpOpensPageAndAsksAgainThenMoveMovesFile()
        {
            // The first answer opens the HH page and leads to a second question; the second answer
            // moves the file, and the call returns false.
            Assert.False(await Prompt(Strings.Hg, Strings.gb));

            Assert.Equal(2, asked.Count);
            Assert.Contains(Strings.HH, NSWorkspace.SharedWorkspace.OpenedUrls);
            Assert.False(File.Exists(OldPath));
            Assert.Equal("old", File.ReadAllText(NewPath));
        }

        [Fact]
        public async Task ReportWritesReportAndAsksAgainThenSkipKeepsFile()
        {
            // The report answer leaves an error report naming the exception type; the skip answer
            // keeps the old file, and the call returns true.
            Assert.True(await Prompt(Strings.HG, Strings.K));

            Assert.Equal(2, asked.Count);
            Assert.Contains("OldDatabaseSupportException", File.ReadAllText(Assert.Single(Directory.GetFiles(ErrorReporter.Folder))));
            Assert.True(File.Exists(OldPath));
        }

        [Fact]
        public async Task FailedMoveIsRetriedReportedAndAskedAgain()
        {
            // A directory at the new path makes the move fail; the test expects at least 900 ms of
            // retrying before the Hh text is reported and the question comes again.
            Directory.CreateDirectory(NewPath);
            var watch = Stopwatch.StartNew();

            Assert.True(await Prompt(Strings.gb, Strings.K));

            Assert.True(watch.ElapsedMilliseconds >= 900);
            Assert.Equal(2, asked.Count);
            Assert.Contains(Strings.Hh, File.ReadAllText(Assert.Single(Directory.GetFiles(ErrorReporter.Folder))));
            Assert.True(File.Exists(OldPath));
        }

        [Fact]
        public async Task NothingToMoveReturnsFalseWithoutAsking()
        {
            // With no old file the call returns false; with only the new file present it also
            // returns false, and no alert was shown either time.
            Assert.False(await UpgradeHelper.PromptMigrationAsync());
            File.WriteAllText(NewPath, "new");
            Assert.False(await Prompt());
            Assert.Empty(asked);
        }
    }
}
