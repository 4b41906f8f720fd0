/*
 * Command-line entry point that checks the arguments, builds a feedback package from the host's
 * logs and a data backup, and can upload it and notify support. Main ties Ctrl+C to
 * ConsoleStatus.Stop, so the next stoppable status update throws ProgressStoppedException, which
 * Run maps to exit code 3. Upload runs only after the package exists, and the support notice only
 * after the upload succeeds. Exit codes are 0 for success, 1 for nothing to collect or any other
 * failure, 2 for bad arguments and 3 for a user stop.
 */
using FeedbackCollector.Interfaces;
using FeedbackCollector.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace FeedbackCollector
{
    public static class Program
    {
        private const string Usage =
            "Usage: FeedbackCollector.exe PACKAGE Bug|Feature NAME MAIL DESCRIPTION [FLAG...]\n" +
            "FLAG: Logs Wsp Instruments InstrumentsWithTickData Indicators Signals CustomResolutions Upload";

        /// <summary>
        /// Exact, case-sensitive words accepted after the fifth argument; any other word makes Run
        /// print the usage and return 2.
        /// </summary>
        private static readonly string[] Flags =
        {
            "Logs", "Wsp", "Instruments", "InstrumentsWithTickData", "Indicators", "Signals", "CustomResolutions", "Upload"
        };

        public static int Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            var status = new ConsoleStatus();
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling keeps the process alive, so the work ends at its next stoppable
                // update and the using blocks still remove the temporary folders.
                e.Cancel = true;
                status.Stop();
            };
            return Run(args, status);
        }

        public static int Run(string[] args, ConsoleStatus status)
        {
            // Skip yields an empty list when there are fewer than five arguments; the length test
            // below rejects that case anyway.
            var flags = args.Skip(5).ToList();
            // Length is tested first, so args[1] is not read on a short array; IsDefined on a
            // string is case-sensitive, so "bug" gives exit code 2.
            if (args.Length < 5 || !Enum.IsDefined(typeof(ETypeFeedback), args[1]) || flags.Except(Flags).Any())
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // GetFullPath resolves a relative package path against the current directory, so the
            // printed path and the upload file name come from an absolute path.
            var p = new FeedbackCollectorParams(Path.GetFullPath(args[0]),
                (ETypeFeedback)Enum.Parse(typeof(ETypeFeedback), args[1]), args[2], args[3], args[4],
                flags.Contains("Upload"), false, flags.Contains("Logs"), false, flags.Contains("Wsp"),
                flags.Contains("Instruments"), flags.Contains("InstrumentsWithTickData"), flags.Contains("Indicators"),
                flags.Contains("Signals"), flags.Contains("CustomResolutions"), false);
            // With no flags at all this returns 1 before any package file is written, as the start
            // test checks.
            if (!p.AreThereAnythingToCollect())
            {
                Console.Error.WriteLine("There is nothing to collect: give Logs or a data FLAG");
                return 1;
            }

            try
            {
                CreatePackage(p, status);
                Console.WriteLine("Package: " + p.path);
                if (p.bUpload)
                {
                    Send(p, status);
                }
                return 0;
            }
            catch (ProgressStoppedException ex)
            {
                Console.WriteLine(ex.Message);
                return 3;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Failed: " + ex.Message);
                return 1;
            }
        }

        private static void CreatePackage(FeedbackCollectorParams p, ConsoleStatus status)
        {
            // Both temporary folders are disposed when the block ends, including when packing
            // throws or is stopped.
            using (var copies = new TempDirectory())
            using (var backup = new TempDirectory())
            {
                var pathsToPack = new List<PackerInfoHelper>();
                if (p.bLogs)
                {
                    pathsToPack.Add(new PackerInfoHelper(ProductPathInfo.ProductPathInfo.ProductApplicationDataPath));
                }
                if (p.NeedCollectData())
                {
                    // dataPath ends in a separator; the DoBackup test likewise passes a folder
                    // ending in '/' and appends file names to it.
                    var dataPath = Path.Combine(backup.TempDir, "DataBackup") + Path.DirectorySeparatorChar;
                    DataCollector.DoBackup(status, dataPath, p.bWsp, p.bInstruments, p.bInstrumentsWithTickData,
                        p.bIndicators, p.bSignals);
                    ISettings settings = new Settings_MCFiles("Files");
                    string error;
                    settings.CollectAndSave(dataPath, null, status, out error);
                    // The whole backup temp folder is packed, so the backup shows up under a
                    // DataBackup folder in the archive, as the start test expects.
                    pathsToPack.Add(new PackerInfoHelper(backup.TempDir));
                }
                ZipPacker.CreatePackage(status, p.path, pathsToPack.ToArray(), copies.TempDir);
            }
        }

        private static void Send(FeedbackCollectorParams p, ConsoleStatus status)
        {
            var fileName = Path.GetFileName(p.path);
            var ftpAddress = FeedbackEnvironment.FtpUrl + fileName;
            status.UpdateState("Uploading to " + ftpAddress, true);
            try
            {
                Uploader.FtpUpload(status, p.path, ftpAddress, FeedbackEnvironment.FtpLogin, FeedbackEnvironment.FtpPassword);
            }
            catch (ProgressStoppedException)
            {
                // On a stop, the partial file under its temporary name is deleted and the stop
                // rethrown, so Run returns 3 and no notice is sent.
                Uploader.FtpDelete(status, ftpAddress + Uploader.TemporarySuffix, FeedbackEnvironment.FtpLogin, FeedbackEnvironment.FtpPassword);
                throw;
            }

            var subject = string.Format("{0} from {1}", p.FeedbackTypeName, p.UserName);
            // The parameters object is formatted into the notice through its ToString.
            var message = string.Format(
                "<p>{0}</p><p>Name: {1}<br/>E-mail: {2}<br/>User: {3}<br/>Id: {4}<br/>Licence: {5}<br/>Parameters: {6}<br/>File: {7}</p>",
                p.Description, p.UserName, p.UserMail, AuthInfo.MCUserName, AuthInfo.MCId, AuthInfo.MCLicence, p, fileName);
            status.UpdateState("Sending the notice to support...", true);
            // The mail form is tried first; SMTP is used only when PostPHP returns false, and an
            // exception from SendMail reaches Run as exit code 1.
            if (Mailer.PostPHP(status, p.UserName, p.UserMail, subject, message))
            {
                Console.WriteLine("Notice sent through the mail form");
            }
            else
            {
                Mailer.SendMail(FeedbackEnvironment.SmtpServer, FeedbackEnvironment.MailFrom, FeedbackEnvironment.MailPassword,
                    FeedbackEnvironment.SupportMail, subject, message);
                Console.WriteLine("Notice sent by mail to " + FeedbackEnvironment.SupportMail);
            }
        }
    }
}
