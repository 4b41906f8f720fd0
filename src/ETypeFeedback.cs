/*
 * Kinds of feedback; their exact names are the accepted second command-line arguments.
 */
namespace FeedbackCollector
{
    public enum ETypeFeedback
    {
        Bug,
        Feature,
    }
}
