/*
 * Finds a top-level window by class name and owning process id through user32's EnumWindows. The
 * callback reads each window's process id and class name, keeps the first match in a captured
 * local and returns false, which ends the enumeration. The delegate is used only during this
 * synchronous call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FeedbackCollector
{
    static class WndSearcher
    {
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        /// <summary>
        /// Top-level window of the process with the class name, IntPtr.Zero when there is none
        /// </summary>
        public static IntPtr SearchForWindow(string className, int processId)
        {
            IntPtr found = IntPtr.Zero;
            EnumWindows((hWnd, lParam) =>
            {
                int windowProcessId;
                GetWindowThreadProcessId(hWnd, out windowProcessId);
                // The buffer holds at most 255 characters plus the terminator, so a longer class
                // name comes back cut short and cannot match.
                var name = new StringBuilder(256);
                GetClassName(hWnd, name, name.Capacity);
                if (windowProcessId == processId && name.ToString() == className)
                {
                    found = hWnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            // Stays IntPtr.Zero when no window matched.
            return found;
        }
    }
}
