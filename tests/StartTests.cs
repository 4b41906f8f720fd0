/*
 * End-to-end tests of Program.Run, in process and in a separate AppDomain with an edited config.
 * Each test gets its own data folder holding app.log and its own package path, which is also in
 * the description, so uploads and mails are found by that path or its file name. The test FTP
 * server writes under STUB_DIR's ftp folder and mails land in mailbox/new.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FeedbackCollector.Tests
{
    public class StartTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets fresh folders.
        /// </summary>
        private readonly string data = Helpers.NewFolder();
        private readonly string package;

        public StartTests()
        {
            // Process-wide, so it must be set before Run reads the data path.
            Environment.SetEnvironmentVariable("HOST_DATA_PATH", data);
            package = Path.Combine(Helpers.NewFolder(), "feedback_" + Guid.NewGuid().ToString("N") + ".tar.gz");
            Helpers.Write(Path.Combine(data, "app.log"), "log");
        }

        private int Run(params string[] flags)
        {
            // Five fixed arguments followed by the flags; the description carries the package path
            // so FindMail finds only this test's mail.
            return Program.Run(new[] { package, "Bug", "Tester", "tester@localhost", "description " + package }
                .Concat(flags).ToArray(), new ConsoleStatus());
        }

        private static string FindMail(string text)
        {
            // FirstOrDefault gives null when no mail contains the text, which the failure tests
            // assert.
            return Directory.GetFiles(Path.Combine(Helpers.StubDir, "mailbox", "new"))
                .Select(File.ReadAllText).FirstOrDefault(m => m.Contains(text));
        }

        [Fact]
        public void LogsAndWorkspacesArePacked()
        {
            Helpers.Write(Path.Combine(data, "Cache", "cache.log"), "cache");
            Helpers.Write(Path.Combine(data, "Robustness", "result.json"), "{}");
            Helpers.Write(Path.Combine(data, "Robustness", "notes.txt"), "notes");
            Helpers.Write(Path.Combine(data, "HotKeys.xml"), "<keys/>");

            Assert.Equal(0, Run("Logs", "Wsp"));

            var entries = Helpers.Entries(package);
            Assert.Contains("Logs/app.log", entries);
            Assert.Contains("Logs/Robustness/notes.txt", entries);
            // Cache directly under the data folder is left out of the logs.
            Assert.DoesNotContain(entries, e => e.StartsWith("Logs/Cache/"));
            Assert.Contains("Logs/DataBackup/Robustness/result.json", entries);
            // The backup takes result.json from Robustness but not notes.txt, while the logs keep
            // notes.txt.
            Assert.DoesNotContain("Logs/DataBackup/Robustness/notes.txt", entries);
            // HotKeys.xml is backed up under a folder named after the data folder.
            Assert.Contains("Logs/DataBackup/" + Path.GetFileName(data) + "/HotKeys.xml", entries);
            Assert.Contains("Logs/DataBackup/studies.pla", entries);
        }

        [Fact]
        public void NothingToCollectAndWrongArgumentsAreRefused()
        {
            // No flags gives 1, an unknown feedback kind and an unknown flag give 2, and none of
            // the three writes the package.
            Assert.Equal(1, Run());
            Assert.Equal(2, Program.Run(new[] { package, "Crash", "Tester", "tester@localhost", "d", "Logs" }, new ConsoleStatus()));
            Assert.Equal(2, Run("Logs", "Screenshot"));
            Assert.False(File.Exists(package));
        }

        [Fact]
        public void UploadPutsThePackageOnFtpAndMailsThroughTheForm()
        {
            Assert.Equal(0, Run("Logs", "Upload"));

            var name = Path.GetFileName(package);
            Assert.True(File.Exists(Path.Combine(Helpers.StubDir, "ftp", name)));
            // A finished upload leaves only the final name, not the temporary .upload one.
            Assert.False(File.Exists(Path.Combine(Helpers.StubDir, "ftp", name + ".upload")));
            var mail = FindMail("description " + package);
            Assert.Contains("From: Tester <tester@localhost>", mail);
            Assert.Contains("File: " + name, mail);
        }

        private int RunWithSetting(string setting, string value)
        {
            var exe = typeof(Program).Assembly.Location;
            var config = Path.Combine(Helpers.NewFolder(), "FeedbackCollector.exe.config");
            // Inserts the given text before the old value instead of replacing it, e.g.
            // value="abc" becomes value="wrongabc".
            File.WriteAllText(config, File.ReadAllText(exe + ".config")
                .Replace(string.Format("key=\"{0}\" value=\"", setting), string.Format("key=\"{0}\" value=\"{1}", setting, value)));
            // A new AppDomain reads the edited config file, so ConfigurationManager sees the
            // changed setting; ExecuteAssembly returns Main's exit code, and the domain is
            // unloaded even on failure.
            var domain = AppDomain.CreateDomain("start", null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe), ConfigurationFile = config });
            try
            {
                return domain.ExecuteAssembly(exe, new[] { package, "Feature", "Tester", "tester@localhost", "description " + package, "Logs", "Upload" });
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void WithoutTheMailFormTheNoticeGoesBySmtp()
        {
            // Nothing listens on port 1, so PostPHP returns false and the notice goes by SMTP from
            // MailFrom.
            Assert.Equal(0, RunWithSetting("MailPHPUrl", "http://localhost:1/"));

            var mail = FindMail("description " + package);
            Assert.Contains("From: feedback@localhost", mail);
            Assert.Contains("File: " + Path.GetFileName(package), mail);
        }

        [Fact]
        public void FailedUploadFails()
        {
            // A changed FTP password makes the upload fail with 1, and no notice is sent.
            Assert.Equal(1, RunWithSetting("FtpPassword", "wrong"));
            Assert.Null(FindMail("description " + package));

            // the stand-in server refuses a file over 4 MiB once its data is in
            WriteBigLog(5 << 20);
            // A 5 MiB log of random bytes barely compresses, so the package exceeds the server's
            // limit and the upload fails.
            Assert.Equal(1, Run("Logs", "Upload"));
            Assert.Null(FindMail("description " + package));
            // The wildcard covers both the final and the temporary upload name.
            Assert.Empty(Directory.GetFiles(Path.Combine(Helpers.StubDir, "ftp"), Path.GetFileName(package) + "*"));
        }

        private void WriteBigLog(int size)
        {
            var bytes = new byte[size];
            // The fixed seed gives the same bytes on every run.
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(data, "big.log"), bytes);
        }

        /// <summary>
        /// Stops once the temporary upload file exists on the FTP folder; byte progress is a
        /// stoppable update, so the base call then throws ProgressStoppedException.
        /// </summary>
        private class StopDuringUpload : ConsoleStatus
        {
            public string TemporaryFile;

            public override void UpdateStateProgress(long done, long total)
            {
                if (File.Exists(TemporaryFile))
                {
                    Stop();
                }
                base.UpdateStateProgress(done, total);
            }
        }

        [Fact]
        public void StopDuringUploadLeavesNoFileOnFtp()
        {
            WriteBigLog(1 << 20);
            var uploaded = Path.Combine(Helpers.StubDir, "ftp", Path.GetFileName(package));
            var status = new StopDuringUpload { TemporaryFile = uploaded + ".upload" };

            // A user stop makes Run return 3.
            Assert.Equal(3, Program.Run(new[] { package, "Bug", "Tester", "tester@localhost", "d", "Logs", "Upload" }, status));

            Assert.False(status.IsDoProgress());
            Assert.False(File.Exists(uploaded));
            Assert.False(File.Exists(status.TemporaryFile));
        }
    }
}
