/*
 * Lets a long collection ask whether to go on and report the item it is currently handling.
 */
#region Using Directives
using System.Collections.Concurrent;
#endregion

namespace FeedbackCollector.Interfaces
{
  /// <summary>
  /// For processing progress
  /// </summary>
  public interface IProgressProcess
  {
    bool IsDoProgress();

    string Message { get; set; }
  }
}
