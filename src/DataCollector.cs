/*
 * Asks each running MultiCharts or MultiCharts64 process started from this application's folder to
 * back up its open workspaces into a per-process subfolder of the target path, then gathers the
 * study names and instrument ids left in that subfolder. The request goes out as a posted window
 * message that carries backup flags. Completion is awaited on a named event built from the window
 * class and the process id. The merged sets then feed the study export, the instrument export and,
 * when requested, the symbol mapping export. Each step reports to the status listener, and a
 * failing step does not stop the later ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Runtime.InteropServices;
using System.Threading;

using System.Diagnostics;
using System.Windows.Forms;

using System.Text;

namespace FeedbackCollector
{
    public class DataCollector
    {
        /// <summary>
        /// Posts the message to the window's queue without waiting for it to be handled; false
        /// means the posting itself failed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, MCMessages uMsg, MCBackupFlags wParam, int lParam);

        /// <summary>
        /// Window message ids; ids from WM_USER upward are application-defined.
        /// </summary>
        public enum MCMessages
        {
            WM_USER = 0x400,
            WM_BACKUP_WSP = 0x6A7,
        }

        /// <summary>
        /// Bit flags sent as the wParam of WM_BACKUP_WSP to say what the backup includes; values
        /// combine by OR.
        /// </summary>
        [Flags]
        public enum MCBackupFlags : uint
        {
            MCBU_NULL			= 0,
	        MCBU_WSP			= 1,
	        MCBU_INSTRUMENTS	= 2,
	        MCBU_INDICATORS		= 4,
	        MCBU_SIGNALS		= 8,
        }

        /// <summary>
        /// Precondition: _path ends with a directory separator, because subfolder and file names
        /// are appended to it by plain concatenation. Any existing folder at _path is deleted
        /// first. bInstrumentsWithTickData only reaches the instrument export, not the flags sent
        /// to the processes.
        /// </summary>
        public static void DoBackup(IStatusListener status, string _path, bool bWspWithInstruments, bool bInstrumentsWithData, 
            bool bInstrumentsWithTickData, bool bIndicators, bool bSignals)
        {
            MCBackupFlags flags = MCBackupFlags.MCBU_NULL;
            if (bWspWithInstruments)
            {
                flags = flags | MCBackupFlags.MCBU_WSP;
            }
            // Either option sets MCBU_INSTRUMENTS; for example bWspWithInstruments with
            // bIndicators gives 1 | 2 | 4 = 7.
            if (bWspWithInstruments || bInstrumentsWithData)
            {
                flags = flags | MCBackupFlags.MCBU_INSTRUMENTS;
            }
            if (bIndicators)
            {
                flags = flags | MCBackupFlags.MCBU_INDICATORS;
            }
            if (bSignals)
            {
                flags = flags | MCBackupFlags.MCBU_SIGNALS;
            }

            FeedbackCom.interop.IFeedbackUtils fbUtils = new FeedbackCom.interop.CFeedbackUtils();

            // remove old data
            if (Directory.Exists(_path))
                Directory.Delete(_path, true);

            var processes = Process.GetProcessesByName("MultiCharts").Concat(
                Process.GetProcessesByName("MultiCharts64"));

            // The sets merge entries reported by several processes, so a study or instrument
            // listed twice is exported once.
            HashSet<string> studyNamesSet = new HashSet<string>();
            HashSet<uint> instrumentsSet = new HashSet<uint>();
            HashSet<uint> cfsSet = new HashSet<uint>();

            status.UpdateStateProgress(Properties.Resources.StatusMsg_ExportingWsp, true);

            foreach (Process MCprocess in processes)
            {
                try
                {
                    // Only processes whose executable path contains this application's startup
                    // folder are asked. Reading MainModule can throw for a process this one cannot
                    // inspect, and the catches below absorb that.
                    if (MCprocess.MainModule.FileName.Contains(Application.StartupPath))
                    {
                        Directory.CreateDirectory(_path);
                        Directory.CreateDirectory(_path + MCprocess.Id + "\\");
                        status.UpdateStateProgress(
                            String.Format("Exporting open workspaces... (from {0} - {1})",
                                ProductPathInfo.ProductPathInfo.ProductName,
                                MCprocess.Id), true);
                        IntPtr handle = WndSearcher.SearchForWindow(FeedbackEnvironment.MCMainWindowClass, MCprocess.Id);
                        var eventName = FeedbackEnvironment.MCMainWindowClass + MCprocess.Id;
                        // Opens or creates the named event that WaitOne waits on below; AutoReset
                        // clears it again after one successful wait.
                        EventWaitHandle wh = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);

                        if (PostMessage(handle, MCMessages.WM_BACKUP_WSP, flags, MCprocess.Id))
                        {
                            // A timeout only reports a status line; the result files below are
                            // still read in whatever state they are in.
                            if (!wh.WaitOne(FeedbackEnvironment.MCWaitTimeOut))
                            {
                                status.UpdateStateProgress(string.Format("Process {0} (ID={1}) timeout expired", MCprocess.MainModule.FileName, MCprocess.Id), true);
                            }
                        }
                        else
                        {
                            status.UpdateStateProgress(string.Format("Process {0} (ID={1}) not respond", MCprocess.MainModule.FileName, MCprocess.Id), true);
                        }
                        wh.Close();
                        
                        // studies
                        if (File.Exists(_path + MCprocess.Id + "\\studies.txt"))
                        {
                            // A file missing from the per-process folder is skipped. Lines are
                            // read as ASCII, and each line is one study name.
                            string[] studyNames = File.ReadAllLines(_path + MCprocess.Id + "\\studies.txt", Encoding.ASCII);
                            studyNamesSet.UnionWith(studyNames);
                        }

                        // instruments
                        if (File.Exists(_path + MCprocess.Id + "\\instruments.txt"))
                        {
                            string[] instrumentsStrings = File.ReadAllLines(_path + MCprocess.Id + "\\instruments.txt", System.Text.Encoding.ASCII);
                            // Each line must parse as an unsigned 32-bit id. A blank or
                            // non-numeric line throws inside UnionWith, which ends the reading for
                            // this process in the catches below.
                            var instrumentsId = from val in instrumentsStrings.AsQueryable() select Convert.ToUInt32(val);
                            instrumentsSet.UnionWith(instrumentsId);
                        }
                        //cfs added as instrument
                        if (File.Exists(_path + MCprocess.Id + "\\cfs.txt"))
                        {
                            string[] cfsStrings = File.ReadAllLines(_path + MCprocess.Id + "\\cfs.txt", System.Text.Encoding.ASCII);
                            // Parsed like the instrument ids and passed to the instrument export
                            // alongside them.
                            var cfsId = from val in cfsStrings.AsQueryable() select Convert.ToUInt32(val);
                            cfsSet.UnionWith(cfsId);
                        }
                    }
                }
                catch (NotSupportedException ex)
                {
                    // Errors are only traced, so the loop goes on with the next process.
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
                catch (InvalidOperationException ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            }
            // export study scripts
            status.UpdateStateProgress(Properties.Resources.StatusMsg_ExportingStudies, true);
            try
            {
                // Runs even with an empty study list; a failure is reported and the instrument
                // export still runs.
                StudyExporter.Export(_path, studyNamesSet.ToList(), fbUtils);
            }
            catch (Exception)
            {
                status.UpdateStateProgress(Properties.Resources.StatusMsg_ExportingStudiesFailed, true);
            }
            // export instruments
            status.UpdateStateProgress(Properties.Resources.StatusMsg_ExportingInstruments, true);
            try
            {
                // When no instrument id was collected, the cfs ids are not exported either.
                if(instrumentsSet.Count > 0)//not do it if no instruments found
                    fbUtils.ExportInstruments(_path + "instruments.qmd", instrumentsSet.ToArray(), cfsSet.ToArray(),
                        bInstrumentsWithData, bInstrumentsWithTickData);
            }
            catch (Exception)
            {
                status.UpdateStateProgress(Properties.Resources.StatusMsg_ExportingInstrumentsFailed, true);
            }
            // Symbol mapping is exported only with workspaces, never for bInstrumentsWithData
            // alone.
            if (bWspWithInstruments)
            {
                // export symbol mapping
                status.UpdateStateProgress(Properties.Resources.StatusMsg_ExportingSymbolMapping, true);
                try
                {
                    fbUtils.ExportSymbolMapping(_path);
                }
                catch (Exception)
                {
                    status.UpdateStateProgress(Properties.Resources.StatusMsg_ExportingSymbolMappingFailed, true);
                }
            }
        }
    }
}
