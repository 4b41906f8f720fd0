/*
 * Contract for one kind of settings collection. Collect returns a SettingsInfoCollect tree built
 * from user settings, with a progress process that can halt it. CollectAndSave takes a target path
 * and returns success, with the reason in error.
 */
using FeedbackCollector.EnumTypes;
using FeedbackCollector.Models;
using System.Collections.Generic;

namespace FeedbackCollector.Interfaces
{
    public interface ISettings
    {
        TypeSettings TypeSettings { get; set; }

        string Name { get; set; }

        int Order { get; set; }

        SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess ProgressProcess);

        bool CollectAndSave(string path, List<SettingsInfoCollect> userSettings, IProgressProcess ProgressProcess, out string error);
    }
}
