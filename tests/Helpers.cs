/*
 * Helpers shared by the tests: unique temporary folders, writing a file along with its folders,
 * and listing the entry names of a gzip-compressed tar package. STUB_DIR names the folder where
 * the test FTP and mail servers leave their output.
 */
using ICSharpCode.SharpZipLib.Tar;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

// The start reads HOST_DATA_PATH, which is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FeedbackCollector.Tests
{
    static class Helpers
    {
        public static string StubDir
        {
            // Falls back to a fixed folder when STUB_DIR is unset.
            get { return Environment.GetEnvironmentVariable("STUB_DIR") ?? "/tmp/feedback-stubs"; }
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets a folder no
            // other test uses.
            var path = Path.Combine(Path.GetTempPath(), "fct_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static List<string> Entries(string tarGz)
        {
            var names = new List<string>();
            using (var tar = new TarInputStream(new GZipStream(File.OpenRead(tarGz), CompressionMode.Decompress), Encoding.UTF8))
            {
                TarEntry entry;
                while ((entry = tar.GetNextEntry()) != null)
                {
                    // Names are read as UTF-8 and returned in archive order, so callers sort them
                    // or use Contains.
                    names.Add(entry.Name);
                }
            }
            return names;
        }
    }
}
