/*
 * Receives state lines and progress; canStop marks the updates at which a requested stop may
 * interrupt the work.
 */
namespace FeedbackCollector
{
    public interface IStatusListener
    {
        void UpdateState(string state, bool canStop);

        void UpdateStateProgress(string progress, bool canStop);

        void UpdateStateProgress(long done, long total);
    }
}
