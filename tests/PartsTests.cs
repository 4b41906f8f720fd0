/*
 * Tests of the pieces under the command: the packer's skipping by name and depth, registry
 * collection with stop lists and a progress stop, and which backup flags export the symbol
 * mapping. The registry test builds its own key under HKEY_CURRENT_USER and deletes it before
 * asserting.
 */
using FeedbackCollector.EnumTypes;
using FeedbackCollector.Interfaces;
using FeedbackCollector.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UDBR;
using Xunit;

namespace FeedbackCollector.Tests
{
    public class PartsTests
    {
        [Fact]
        public void PackerSkipsIgnorableNamesAtTheirDepthAndOnlyTheTopCache()
        {
            var source = Helpers.NewFolder();
            foreach (var file in new[] { "a.log", "b.log", "Cache/c.log", "sub/a.log", "sub/b.log", "sub/Cache/c.log", "skip/d.log" })
            {
                Helpers.Write(Path.Combine(source, file), file);
            }
            var package = Path.Combine(Helpers.NewFolder(), "p.tar.gz");
            // Depth 0 is the source folder itself: a.log and skip are dropped there and b.log one
            // level down, so b.log survives at the top and sub/a.log below, as the expected list
            // shows.
            var ignorable = new Dictionary<int, string[]> { { 0, new[] { "a.log", "skip" } }, { 1, new[] { "b.log" } } };

            using (var copies = new TempDirectory())
            {
                ZipPacker.CreatePackage(new ConsoleStatus(), package,
                    new[] { new PackerInfoHelper(source) { PackIgnorable = ignorable } }, copies.TempDir);
            }

            // The top-level Cache/c.log is missing although no rule names it, while
            // sub/Cache/c.log is kept; entries are sorted ordinally so the order inside the
            // archive does not matter.
            Assert.Equal(new[] { "Logs/b.log", "Logs/sub/Cache/c.log", "Logs/sub/a.log" }, Helpers.Entries(package).OrderBy(e => e, StringComparer.Ordinal));
        }

        [Fact]
        public void RegistryKeysAreCollectedLessTheStoppedOnes()
        {
            var name = @"Software\FeedbackCollectorTests";
            // With false, deleting a missing key does not throw, so leftovers of an interrupted
            // run are cleared first.
            Registry.CurrentUser.DeleteSubKeyTree(name, false);
            using (var key = Registry.CurrentUser.CreateSubKey(name))
            {
                key.SetValue("Text", "value");
                key.SetValue("Number", 7, RegistryValueKind.DWord);
                key.SetValue("Secret", "hidden");
                key.CreateSubKey("Sub").SetValue("Inner", "inner");
                key.CreateSubKey("Private").SetValue("Other", "other");
            }
            var path = @"HKEY_CURRENT_USER\" + name;

            // The stop lists are lower case while the names are Secret and Private, so the test
            // expects matching that ignores case.
            var info = SettingsManager.InfoCollect(
                new List<HelperRegistry> { new HelperRegistry { RegKey = path, StopNames = new[] { "secret" }, StopKeys = new[] { "private" } } },
                null, TypeSettings.MCFiles);
            var stopAtSub = new StopAtSubKey();
            var stopped = SettingsManager.InfoCollect(
                new List<HelperRegistry> { new HelperRegistry { RegKey = path } },
                null, TypeSettings.MCFiles, null, null, stopAtSub);
            Registry.CurrentUser.DeleteSubKeyTree(name);

            var all = info.GetAllList();
            // Mono's registry gives key names in lower case
            Assert.Equal(new[] { path, path + @"\Sub" },
                all.Where(n => n.TypeData == TypeData.RegistryPath).Select(n => (string)n.Value), StringComparer.OrdinalIgnoreCase);
            // ToDictionary throws on a repeated name, so this also checks each value is collected
            // once.
            var values = all.Where(n => n.TypeData == TypeData.RegistryKey).ToDictionary(n => n.Name);
            Assert.Equal(new[] { "Inner", "Number", "Text" }, values.Keys.OrderBy(k => k));
            Assert.Equal(7, values["Number"].Value);
            // The DWord value comes back as a boxed int 7 with its kind kept in
            // RegistryKeySubType.
            Assert.Equal(RegistryValueKind.DWord, values["Number"].RegistryKeySubType);
            // Inner's parent must be the very node for the Sub key, which checks the nesting and
            // not only the contents.
            Assert.Same(values["Inner"].ParentInfo, all.Single(n => n.TypeData == TypeData.RegistryPath && n.Value.ToString().EndsWith("sub", StringComparison.OrdinalIgnoreCase)));
            // a stop while the collection enters a subkey also stops the collection inside it
            Assert.DoesNotContain(stopped.GetAllList(), n => n.Name == "Inner");
        }

        /// <summary>
        /// Stops for good the first time Message is set to Sub in any case; the or-assignment keeps
        /// later values from clearing it, and Message reads back null.
        /// </summary>
        private class StopAtSubKey : IProgressProcess
        {
            private bool stopped;

            public bool IsDoProgress()
            {
                return !stopped;
            }

            public string Message
            {
                get { return null; }
                set { stopped |= string.Equals(value, "Sub", StringComparison.OrdinalIgnoreCase); }
            }
        }

        [Fact]
        public void SymbolMappingIsExportedOnlyWithWorkspaces()
        {
            var withWsp = Helpers.NewFolder() + "/backup/";
            var withoutWsp = Helpers.NewFolder() + "/backup/";

            // Only the first backup has workspaces on; the second turns on instruments, indicators
            // and signals and leaves tick data off.
            DataCollector.DoBackup(new ConsoleStatus(), withWsp, true, false, false, false, false);
            DataCollector.DoBackup(new ConsoleStatus(), withoutWsp, false, true, false, true, true);

            Assert.True(File.Exists(withWsp + "SymbolMapping.txt"));
            Assert.False(File.Exists(withoutWsp + "SymbolMapping.txt"));
            Assert.True(File.Exists(withoutWsp + "studies.pla"));
        }
    }
}
