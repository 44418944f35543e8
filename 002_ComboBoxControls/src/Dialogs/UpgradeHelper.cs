/*
 * Asks the user whether to move an old data file in the data folder to its new name, and carries
 * out the move. PromptMigrationAsync shows the alert only when the old file exists and the new one
 * does not. Choices other than Skip prompt again unless the move succeeded, and each new prompt
 * rechecks both files first. TryMoveDatabase retries the move several times before reporting the
 * failure.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using AppKit;
using ComboBoxControls;
using AppServices;
using Foundation;
using Resources;
using PingPlotter.Mac;


namespace Dialogs
{
    public class UpgradeHelper
    {
        public const string HelpUrl = "http://support.example/kb/125";

        /// <summary>
        /// Old and new file paths, rebuilt from PathProvider.DataFolder on each access.
        /// </summary>
        static string path => Path.Combine(PathProvider.DataFolder, Strings.Dd);
        static string newPath => Path.Combine(PathProvider.DataFolder, Strings.DE);


        public static async Task<bool> PromptMigrationAsync()
        {
            // The prompt appears only while the old file exists and the new one does not;
            // otherwise the method returns false.
            if (File.Exists(path) && !File.Exists(newPath))
            {
                var tokenSource = new CancellationTokenSource();
                var which = await AlertService.ShowAsync<PromptChoice>(
                    null,
                    tokenSource,
                    NSAlertStyle.Informational,
                    AppHost.AppName,
                    Strings.Hf,
                    new[] {
                        AlertButton<PromptChoice>.Create(Strings.gb, PromptChoice.Move),
                        AlertButton<PromptChoice>.Create(Strings.K, PromptChoice.Skip),
                        AlertButton<PromptChoice>.Create(Strings.HG, PromptChoice.ReportError),
                        AlertButton<PromptChoice>.Create(Strings.Hg, PromptChoice.OpenHelp)
                    }
                );

                switch (which)
                {
                    case PromptChoice.Move:
                        {
                            bool moved = await TryMoveDatabase();
                            // Success returns false, the same result as when no migration was
                            // needed.
                            if (moved)
                                return false;

                            // After a failed move the user is asked again; the recursive call
                            // rechecks the files first.
                            return await PromptMigrationAsync();
                        }
                    case PromptChoice.Skip: return true;
                    case PromptChoice.ReportError:
                        {
                            try
                            {
                                // Cancelling the report is swallowed, so the user still gets the
                                // prompt again.
                                await ErrorReporter.ReportAsync(ExceptionWrapper.Wrap(new OldDatabaseSupportException()), Strings.M);
                            }
                            catch (OperationCanceledException) { }

                            return await PromptMigrationAsync();
                        }

                    case PromptChoice.OpenHelp:
                        // The new prompt is started before the help page opens; the result
                        // returned is the user's next choice.
                        var task = PromptMigrationAsync();
                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(Strings.HH));
                        return await task;
                }
                // Reached only for a value outside the four choices.
                return true;
            }
            return false;
        }

        static async Task<bool> TryMoveDatabase()
        {
            Exception lastError = null;
            int retries = 0;
            // Up to five attempts, about 200 ms apart: for example, a file that stays locked for
            // half a second is moved on about the fourth try.
            while (retries < 5)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Move(path, newPath);
                        return true;
                    }
                    // An old file that is already gone counts as success.
                    return true;
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    await DelayHelper.DelayAsync(TimeSpan.FromMilliseconds(200));
                }

                retries++;
            }

            // After five failures the last error is wrapped and reported; any failure while
            // reporting is ignored and false is returned.
            try
            {
                await ExceptionWrapper.ReportAsync(new Exception(Strings.Hh, lastError));
            }
            catch { }

            return false;
        }

        private enum PromptChoice
        {
            Move,
            Skip,
            ReportError,
            OpenHelp
        }
    }
}
