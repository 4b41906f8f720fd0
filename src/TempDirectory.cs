/*
 * Creates a uniquely named scratch folder in the temp path with a Logs child for callers to fill.
 * The whole scratch tree is deleted on Dispose or, if that never ran, in the finalizer, and
 * failures are only traced.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace FeedbackCollector
{
    class TempDirectory : IDisposable
    {
        private string rootTempDir;
        private string tempDir;
        public TempDirectory()
        {
            var appTempDir = "mc_" + Path.GetRandomFileName();
            this.rootTempDir = Path.Combine(Path.GetTempPath(), appTempDir);
            // TempDir exposes only Logs, but cleanup removes its parent, so anything placed beside
            // Logs is deleted too.
            this.tempDir = Path.Combine(rootTempDir, "Logs");
            Directory.CreateDirectory(tempDir);
        }

        ~TempDirectory()
        {
            if (Directory.Exists(this.rootTempDir))
            {
                delete_copies_impl(this.rootTempDir);
            }
        }

        public string TempDir { get { return this.tempDir; }}

        public void Dispose()
        {
            if (Directory.Exists(rootTempDir))
            {
                delete_copies_impl(rootTempDir);
            }
        }

        private static void delete_copies_impl(string tempDir)
        {
            try
            {
                var rootDir = new DirectoryInfo(tempDir);
                delete_internal_files(rootDir);
            }
            catch (Exception err)
            {
                Trace.TraceError(err.ToString());
            }
        }

        private static void delete_internal_files(DirectoryInfo dir)
        {
            // Files are removed first and subfolders are emptied before dir.Delete(), which
            // refuses a non-empty folder; a file that cannot be deleted ends the walk and leaves
            // the rest in place.
            foreach(var file in dir.GetFiles()) {
                file.Delete();
            }

            foreach(var directory in dir.GetDirectories()) {
                delete_internal_files(directory);
            }
            dir.Delete();
        }
    }
}
