/*
 * Sealed exception that carries only a message text.
 */
using System;

namespace FeedbackCollector
{
    public sealed class ProgressStoppedException : Exception
    {
        public ProgressStoppedException(string text)
            : base(text)
        {
        }
    }
}
