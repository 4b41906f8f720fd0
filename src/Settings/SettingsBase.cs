/*
 * Provides the default behavior for one category of collected settings. It holds the category
 * type, a display name and an order value. The base Collect returns null and CollectAndSave
 * reports failure with an empty error. A category therefore yields nothing unless a subclass
 * overrides both.
 */
using FeedbackCollector.EnumTypes;
using FeedbackCollector.Interfaces;
using FeedbackCollector.Models;
using System.Collections.Generic;


namespace FeedbackCollector.Settings
{
    public class SettingsBase : ISettings
    {
        private string _name;
        private int _order;

        public TypeSettings TypeSettings
        {
            get; set;
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
            }
        }

        /// <summary>
        /// Order is not set here and stays 0 until assigned.
        /// </summary>
        public SettingsBase(TypeSettings typeSettings, string name)
        {
            Name = name;
            TypeSettings = typeSettings;
        }

        /// <summary>
        /// Collect all settings files
        /// </summary>
        /// <returns></returns>
        public virtual SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess ProgressProcess)
        {
            // Null means there is nothing collected for this category.
            return null;
        }

        /// <summary>
        /// Collect and copy 
        /// </summary>
        /// <param name="path">Destination path for copying</param>
        /// <param name="userSettings"></param>
        /// <returns></returns>
        public virtual bool CollectAndSave(string path, List<SettingsInfoCollect> userSettings, IProgressProcess ProgressProcess, out string error)
        {
            // The error is empty even though false is returned, so callers cannot tell this
            // default apart from a silent failure.
            error = string.Empty;
            return false;
        }
    }
}
