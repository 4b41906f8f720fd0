using FeedbackCollector.Interfaces;
using System;

namespace FeedbackCollector
{
    /// <summary>
    /// Prints the states and progress of the run. Once Stop is called (Ctrl+C), the progress is
    /// no longer done and a stoppable update throws ProgressStoppedException.
    /// </summary>
    public class ConsoleStatus : IStatusListener, IProgressProcess
    {
        private volatile bool stopped;

        public string Message { get; set; }

        public void Stop()
        {
            stopped = true;
        }

        public bool IsDoProgress()
        {
            return !stopped;
        }

        public void UpdateState(string state, bool canStop)
        {
            Print(state, canStop);
        }

        public void UpdateStateProgress(string progress, bool canStop)
        {
            Print("  " + progress, canStop);
        }

        public virtual void UpdateStateProgress(long done, long total)
        {
            Print(string.Format("  {0} of {1} bytes", done, total), true);
        }

        private void Print(string text, bool canStop)
        {
            Console.WriteLine(text);
            if (canStop && stopped)
            {
                throw new ProgressStoppedException("Stopped by the user");
            }
        }
    }
}
