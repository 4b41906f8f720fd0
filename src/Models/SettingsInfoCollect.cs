/*
 * Tree node of collected settings. A node built with a parent links itself both ways, and
 * GetAllList flattens the subtree depth first.
 */
using FeedbackCollector.EnumTypes;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace FeedbackCollector.Models
{
    /// <summary>
    /// A node of the tree of collected settings
    /// </summary>
    public class SettingsInfoCollect
    {
        public SettingsInfoCollect()
        {
            ChildrenInfo = new List<SettingsInfoCollect>();
        }

        public SettingsInfoCollect(SettingsInfoCollect parent)
            : this()
        {
            ParentInfo = parent;
            // A node created with a parent is already in that parent's ChildrenInfo; a null parent
            // makes this line throw.
            parent.ChildrenInfo.Add(this);
        }

        public TypeSettings TypeSettings { get; set; }

        public TypeData TypeData { get; set; }

        public string Name { get; set; }

        public object Value { get; set; }

        public RegistryValueKind RegistryKeySubType { get; set; }

        public List<SettingsInfoCollect> ChildrenInfo { get; private set; }

        public SettingsInfoCollect ParentInfo { get; private set; }

        /// <summary>
        /// Every node below this one
        /// </summary>
        public List<SettingsInfoCollect> GetAllList()
        {
            // Pre-order, with each child just before its own descendants: for root with children A
            // (holding A1) and B, the result is A, A1, B, and the root itself is left out.
            return ChildrenInfo.SelectMany(c => new[] { c }.Concat(c.GetAllList())).ToList();
        }
    }
}
