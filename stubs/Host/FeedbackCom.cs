/*
 * Stand-in for the host application's feedback COM component, which is not on these machines.
 * It writes what it is asked to export into the given files, and GetAuthInfo gives the OS user's
 * name with no id and no licence.
 */
using System;
using System.IO;
using System.Linq;

namespace FeedbackCom.interop
{
    public interface IFeedbackUtils
    {
        void GetAuthInfo(out string userName, out string id, out string licence);
        void ExportStudies(string fileName, string[] studyNames);
        void ExportInstruments(string fileName, uint[] instruments, uint[] cfs, bool withData, bool withTickData);
        void ExportSymbolMapping(string path);
    }

    public class CFeedbackUtils : IFeedbackUtils
    {
        public void GetAuthInfo(out string userName, out string id, out string licence)
        {
            userName = Environment.UserName;
            id = string.Empty;
            licence = string.Empty;
        }

        public void ExportStudies(string fileName, string[] studyNames)
        {
            Write(fileName, studyNames);
        }

        public void ExportInstruments(string fileName, uint[] instruments, uint[] cfs, bool withData, bool withTickData)
        {
            Write(fileName, instruments.Select(i => "instrument " + i)
                .Concat(cfs.Select(c => "cf " + c))
                .Concat(new[] { "data " + withData, "tick data " + withTickData }));
        }

        public void ExportSymbolMapping(string path)
        {
            Write(Path.Combine(path, "SymbolMapping.txt"), new string[0]);
        }

        private static void Write(string fileName, System.Collections.Generic.IEnumerable<string> lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllLines(fileName, lines);
        }
    }
}
