/*
 * Builds a tree of SettingsInfoCollect nodes that describes registry values and files for one
 * settings type. InfoCollect creates an Info root and sends each registry entry to
 * CollectRegistryKey (one named value) or CollectRegistryPath (a whole key, walked recursively),
 * and each file entry to CollectFilesPath (a directory) or CollectFile (one file). A node created
 * with a parent becomes that parent's child, and failure paths undo this by removing the node from
 * parent.ChildrenInfo. Stop lists filter keys, value names and value kinds through CompareStopKey.
 * An optional IProgressProcess is polled for each item, can cancel the walk and receives the
 * current item as its Message.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using UDBR;
using FeedbackCollector.Interfaces;
using System.Management;
using System.Diagnostics.Contracts;

#endregion

using Path = System.IO.Path;


namespace FeedbackCollector.Models
{
    public class SettingsManager
    {
        /// <summary>
        /// Compares a stop-list entry x with a candidate name y, ignoring case. A plain entry
        /// matches any name that contains it, while an entry carrying "==" matches only the whole
        /// name once "==" is removed. For example "cache" stops both "Cache" and "MyCache", but
        /// "==cache" stops only "Cache". Callers pass this comparer to Enumerable.Contains, which
        /// calls Equals(element, value), so the stop entry arrives as x.
        /// </summary>
        class CompareStopKey : IEqualityComparer<string>
        {
            #region IEqualityComparer<string> Members

            public bool Equals(string x, string y)
            {
                // A null on either side never matches.
                if (x != null && y != null)
                {
                    var isExact = x.Contains("==");
                    if (isExact == false)
                    {
                        return y.ToLowerInvariant().Contains(x.ToLowerInvariant());
                    }

                    return x.ToLowerInvariant().Replace("==", "") == y.ToLowerInvariant();
                }


                return false;
            }

            public int GetHashCode(string obj)
            {
                return obj.GetHashCode();
            }

            #endregion
        }

        private int _selectedBaseType;
        private int _selectedSubType;
        private string _mainStepMessage;
        private string _subStepMessage;
        /// <summary>
        /// Only the constructor sets this; the static collectors take their own progress argument
        /// instead.
        /// </summary>
        private IProgressProcess ProgressProcess { get; set; }




        /// <summary>
        /// Both counts start at 1, while the selected indexes start at 0.
        /// </summary>
        private int _countBaseType = 1;

        public int CountBaseType
        {
            get { return this._countBaseType; }
            set { this._countBaseType = value; }
        }



        public int SelectedBaseType
        {
            get { return this._selectedBaseType; }
            set { this._selectedBaseType = value; }
        }

        private int _countSubType = 1;

        public int CountSubType
        {
            get { return this._countSubType; }
            set { this._countSubType = value; }
        }

        public  int SelectedSubType
        {
            get { return this._selectedSubType; }
            set { this._selectedSubType = value; }
        }

        public  string MainStepMessage
        {
            get { return this._mainStepMessage; }
            set { this._mainStepMessage = value; }
        }

        public string SubStepMessage
        {
            get { return this._subStepMessage; }
            set { this._subStepMessage = value; }
        }

        public static string ProcessTitle = @"BraraVex";

        public SettingsManager(IProgressProcess progressProcess)
        {

            ProgressProcess = progressProcess;
        }

        /// <summary>
        /// Returns the Info root for typeSettings, with additionalInfo as its Value, and every
        /// collected node hangs beneath it. A null list is skipped, so when both lists are null the
        /// root comes back with no children. lRegStop goes only to key walks, and progressProcess
        /// goes only to key walks and directory scans.
        /// </summary>
        public static SettingsInfoCollect InfoCollect(List<HelperRegistry> lRegs, List<HelperFiles> lFiles, EnumTypes.TypeSettings typeSettings, IEnumerable<HelperRegistry> lRegStop = null, string additionalInfo = null, IProgressProcess progressProcess = null)
        {
            SettingsInfoCollect result = new SettingsInfoCollect()
            {
                TypeSettings = typeSettings,
                TypeData = EnumTypes.TypeData.Info,
                Value = additionalInfo
            };



            if (lRegs != null)
            {
                foreach (var hrItem in lRegs)
                {
                    #region Registry

                    // An entry with a blank RegKey is ignored. A non-blank RegName picks one
                    // value; otherwise the whole key and its subkeys are walked with the entry's
                    // own stop lists plus the shared lRegStop.
                    if (hrItem.RegKey != null && hrItem.RegKey.Trim() != string.Empty)
                    {
                        if (string.IsNullOrWhiteSpace(hrItem.RegName) == false)
                        {
                            CollectRegistryKey(result, hrItem, hrItem.StopNames, hrItem.StopKinds);
                        }
                        else
                        {
                            CollectRegistryPath(result, hrItem.RegKey, hrItem.StopKeys, hrItem.StopKeyNames, hrItem.StopNames, hrItem.StopKinds, lRegStop, null, progressProcess);
                        }
                    }

                    #endregion
                }
            }

            if (lFiles != null)
            {
                foreach (var hfItem in lFiles)
                {
                    #region Files

                    if (hfItem.Value != null && hfItem.Value.Trim() != string.Empty)
                    {
                        // Any TypeFiles other than File is treated as a directory, scanned with
                        // the entry's extension filter.
                        if (hfItem.TypeFiles != EnumTypes.TypeFiles.File)
                        {
                            CollectFilesPath(result, hfItem.Value, hfItem.Extensions, progressProcess);
                        }
                        else
                        {
                            CollectFile(result, hfItem.Value);
                        }

                      
                    }

                    #endregion
                }
            }



            return result;
        }



        /// <summary>
        /// Adds one RegistryKey node under parent that holds the value's name, data and kind. It
        /// adds nothing if the name matches stopNames or the kind is in stopKinds. When no value
        /// can be obtained, only an error is traced and parent gets no child.
        /// </summary>
        public static void CollectRegistryKey(SettingsInfoCollect parent, HelperRegistry hrItem, string[] stopNames, RegistryValueKind[] stopKinds)
        {
            if (parent != null)
            {
                if (stopNames != null)
                {
                    // Names are matched with CompareStopKey, so the stop entry "temp" also stops a
                    // value named "TempDir".
                    if (stopNames.Select(s => s.ToLowerInvariant()).Contains(hrItem.RegName.ToLowerInvariant(), new CompareStopKey()))
                        return;
                }

                // The kind is fetched even when RegValue is already known, because it serves both
                // as the stopKinds filter and as the node's RegistryKeySubType.
                var registryKeySubType = HelperRegistry.GetNameValueKindByPath(hrItem.RegKey, hrItem.RegName);

                if (stopKinds != null && stopKinds.Contains(registryKeySubType))
                    return;



                if (string.IsNullOrWhiteSpace(hrItem.RegKey) || string.IsNullOrWhiteSpace(hrItem.RegName))
                    return;

                // Only a null RegValue is read from the registry, and the result is written back
                // into hrItem, so the caller's entry keeps it.
                if (hrItem.RegValue == null)
                {
                    hrItem.RegValue = HelperRegistry.GetNameValueByPath(hrItem.RegKey, hrItem.RegName);
                }


                if (hrItem.RegValue != null)
                {
                    // Constructing the node with parent attaches it, so nothing more is done with
                    // result.
                    var result = new SettingsInfoCollect(parent)
                                   {
                                     TypeSettings = parent.TypeSettings,
                                     TypeData = EnumTypes.TypeData.RegistryKey,
                                     Name = hrItem.RegName,
                                     Value = hrItem.RegValue,
                                     RegistryKeySubType = registryKeySubType
                                   };
                }
                else
                {
                    var sError =
                        String.Format(@"({0})  Impossible to get access to registry key value '{1}', in '{2}'",
                            parent.TypeSettings, hrItem.RegKey, hrItem.RegName);
                    Trace.TraceError(sError);
                }
            }
        }

        /// <summary>
        /// Walks the registry key at path depth first, adding a RegistryPath node under parent, its
        /// values as RegistryKey children and each subkey as a nested RegistryPath node. stopKeys
        /// drop a key together with its subtree, stopKeyNames only skip a key's values, and
        /// stopNames and stopKinds filter single values. lRegStop entries whose RegKey names this
        /// path add further rules. Entries with IsStopThisOnly false reach every deeper call, while
        /// IsStopThisOnly entries apply at this key only, except that their key names also reach
        /// the direct subkeys through tempStopKeyNames.
        /// </summary>
        public static void CollectRegistryPath(SettingsInfoCollect parent,
            string path, string[] stopKeys, string[] stopKeyNames, string[] stopNames, RegistryValueKind[] stopKinds, IEnumerable<HelperRegistry> lRegStop = null, string[] tempStopKeyNames = null, IProgressProcess progressProcess = null)
        {

            // Nulls become empty arrays so the Union and Concat calls below never meet a null.
            if (stopKeys == null)
                stopKeys = new string[] { };

            if (stopKeyNames == null)
                stopKeyNames = new string[] { };

            if (stopNames == null)
                stopNames = new string[] { };

            if (stopKinds == null)
                stopKinds = new RegistryValueKind[] { };

            if (tempStopKeyNames == null)
                tempStopKeyNames = new string[] { };

            // These rules apply to this key alone, and they stay empty when lRegStop has nothing
            // for path.
            var subStopKeys = new string[] { };
            var subStopKeyNames = new string[] { };
            var subStopNames = new string[] { };
            var subStopKinds = new RegistryValueKind[] { };

            if (lRegStop != null)
            {
                if (lRegStop.Any())
                {
                    // Stop entries are matched by full path, ignoring case, so they apply only to
                    // the key their RegKey names exactly.
                    var subtreeStops = lRegStop.Where(r => r.RegKey.ToLowerInvariant() == path.ToLowerInvariant() && r.IsStopThisOnly == false);

                    var thisOnlyStops = lRegStop.Where(r => r.RegKey.ToLowerInvariant() == path.ToLowerInvariant() && r.IsStopThisOnly);

                    if (thisOnlyStops.Any())
                    {
                        subStopKeys = thisOnlyStops.Where(r => r.StopKeys != null).SelectMany(r => r.StopKeys).Distinct().ToArray();
                        subStopKeyNames = thisOnlyStops.Where(r => r.StopKeyNames != null).SelectMany(r => r.StopKeyNames).Distinct().ToArray();
                        subStopNames = thisOnlyStops.Where(r => r.StopNames != null).SelectMany(r => r.StopNames).Distinct().ToArray();
                        subStopKinds = thisOnlyStops.Where(r => r.StopKinds != null).SelectMany(r => r.StopKinds).Distinct().ToArray();
                    }
                    
                    // These rules are merged into the parameters themselves, so they travel down
                    // the recursion and cover the whole subtree below path.
                    if (subtreeStops.Any())
                    {
                        stopKeys = stopKeys.Union(subtreeStops.Where(r => r.StopKeys != null).SelectMany(r => r.StopKeys)).Distinct().ToArray();
                        stopKeyNames = stopKeyNames.Union(subtreeStops.Where(r => r.StopKeyNames != null).SelectMany(r => r.StopKeyNames)).Distinct().ToArray();
                        stopNames = stopNames.Union(subtreeStops.Where(r => r.StopNames != null).SelectMany(r => r.StopNames)).Distinct().ToArray();
                        stopKinds = stopKinds.Union(subtreeStops.Where(r => r.StopKinds != null).SelectMany(r => r.StopKinds)).Distinct().ToArray();
                    }

                    
                }
            }

            if (parent != null)
            {

                // A key whose last path segment matches a stop key gets no node, and neither does
                // anything beneath it. For example, path "Software\App\Cache" with the stop key
                // "cache" returns here.
                if (stopKeys.Union(subStopKeys).Select(s => s.ToLowerInvariant()).Contains((path.Split('\\')).Last().ToLowerInvariant(), new CompareStopKey()))
                    return;

                // The node is attached to parent now, and the error branches below detach it
                // again.
                var siRegPath = new SettingsInfoCollect(parent)
                {
                    TypeSettings = parent.TypeSettings,
                    TypeData = EnumTypes.TypeData.RegistryPath,
                    Value = path
                };


                string sError;

                // Key-name stops skip only the reading of values, and the subkeys are still
                // walked. tempStopKeyNames brings the caller's this-only key names down one level.
                if (stopKeyNames.Union(subStopKeyNames).Union(tempStopKeyNames).Select(s => s.ToLowerInvariant()).Contains((path.Split('\\')).Last().ToLowerInvariant(), new CompareStopKey()) == false)
                {
                    #region GetAllValuesByPath

                    var listRegs = HelperRegistry.GetAllValuesByPath(path, out sError);


                    // A null list with an error detaches the node and skips the subkeys, while a
                    // null list with no error text falls through to the subkey walk.
                    if (listRegs != null)
                    {
                        foreach (var hr in listRegs)
                        {

                            // Cancelling here leaves only the value loop; the subkey loop below
                            // checks again and returns.
                            if (progressProcess != null)
                            {
                                if (progressProcess.IsDoProgress() == false)
                                {
                                    break;
                                }
                                progressProcess.Message = hr.RegKey;
                            }

                            // This-only name and kind stops are added for this key's values but
                            // are not passed down.
                            CollectRegistryKey(siRegPath, hr, stopNames.Concat(subStopNames).ToArray(), stopKinds.Concat(subStopKinds).ToArray());
                        }
                    }
                    else if (string.IsNullOrWhiteSpace(sError) == false)
                    {
                        Trace.TraceError(sError);
                        parent.ChildrenInfo.Remove(siRegPath);
                        return;
                    }

                    #endregion
                }

                #region GetAllSubPathsByPath

                // sError is reused here. A null subkey list with an error detaches the node even
                // when values were already added to it.
                var subKeys = HelperRegistry.GetAllSubPathsByPath(path, out sError);

                if (subKeys != null)
                {
                    for (int i = 0; i < subKeys.Length; i++)
                    {
                        var subKeyName = subKeys[i];

                        // An empty name would only add a trailing backslash to the child path.
                        if (subKeyName.Length == 0)
                        {
                            continue;
                        }

                        if (subKeyName.Length == 1 && char.IsSymbol(subKeyName[0]) == false && char.IsLetterOrDigit(subKeyName[0]) == false)
                        {
                            //cannot open key '*', wrong symbol.
                            continue;
                        }

                        if (progressProcess != null)
                        {
                            if (progressProcess.IsDoProgress() == false)
                            {
                                // Cancelling returns at once, and the nodes built so far stay in
                                // the tree.
                                return;
                            }
                            progressProcess.Message = subKeyName;
                        }

                        // Stopped subkeys are filtered before recursing, so they are never opened.
                        if (stopKeys.Union(subStopKeys).Select(s => s.ToLowerInvariant()).Contains(subKeyName.ToLowerInvariant(), new CompareStopKey()) == false)
                        {
                            // The stop parameters already include this level's subtree rules. The
                            // child works out its own rules from lRegStop for its own path and
                            // receives this level's this-only key names as tempStopKeyNames.
                            CollectRegistryPath(siRegPath, path + @"\" + subKeyName, stopKeys, stopKeyNames, stopNames, stopKinds, lRegStop, subStopKeyNames, progressProcess);
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(sError) == false)
                {
                    Trace.TraceError(sError);
                    parent.ChildrenInfo.Remove(siRegPath);
                }

                #endregion
            }
        }

        /// <summary>
        /// Adds a PathFiles node for an existing directory and a File child for each path that
        /// GetFilesPath returns for the given extensions. A missing directory only traces an error.
        /// </summary>
        public static void CollectFilesPath(SettingsInfoCollect parent, string path, string[] extensions, IProgressProcess progressProcess)
        {
            if (parent != null)
            {

                if (HelperFiles.IsDirectoryExist(path))
                {
                    var siFilesPath = new SettingsInfoCollect(parent)
                    {
                        TypeSettings = parent.TypeSettings,
                        TypeData = EnumTypes.TypeData.PathFiles,
                        Value = path,
                        Name = HelperFiles.GetVirtualNamePathByPath(path),
                    };

                    string[] files = null;

                    // If listing throws, the exception is traced, the node is removed and files
                    // stays null, so the loop below is skipped.
                    try
                    {
                        files = HelperFiles.GetFilesPath(path, true, extensions, progressProcess);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                        parent.ChildrenInfo.Remove(siFilesPath);
                    }

                    if (files != null)
                    {
                        foreach (var filePath in files)
                        {
                            if (progressProcess != null)
                            {
                                if (progressProcess.IsDoProgress() == false)
                                {
                                    return;
                                }
                                progressProcess.Message = filePath;
                            }
                            // siFilesPath is already a PathFiles node, so CollectFile puts the
                            // file directly under it without making another folder node.
                            CollectFile(siFilesPath, filePath);
                        }

                        return;
                    }
                }
                else
                {
                    var sError = string.Format(@"({0}) Path not found: '{1}'", parent.TypeSettings, path);
                    Trace.TraceError(sError);
                }
            }
        }

        /// <summary>
        /// Adds a File node for an existing file that is not hidden; hidden files are skipped
        /// without any trace. A missing file traces an error, and exceptions raised while reading
        /// its attributes or building the nodes are traced and swallowed.
        /// </summary>
        public static void CollectFile(SettingsInfoCollect parent, string fileName)
        {
            if (parent != null)
            {
                if (HelperFiles.IsFileExist(fileName))
                {
                    try
                    {
                        var fileInfo = new FileInfo(fileName);


                        if ((fileInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            // When parent is not a folder node, such as the Info root for a
                            // single-file entry, a PathFiles node for the file's directory is made
                            // first, so the file always sits under a folder node. Each such call
                            // makes its own folder node, so two single files from one directory
                            // get two separate folder nodes.
                            if (parent.TypeData != EnumTypes.TypeData.PathFiles)
                            {
                                parent = new SettingsInfoCollect(parent)
                                {
                                    TypeSettings = parent.TypeSettings,
                                    TypeData = EnumTypes.TypeData.PathFiles,
                                    Value = System.IO.Path.GetDirectoryName(fileName),
                                    Name = HelperFiles.GetVirtualNamePathByPath(System.IO.Path.GetDirectoryName(fileName)),
                                };
                            }


                            var result = new SettingsInfoCollect(parent)
                                {
                                    TypeSettings = parent.TypeSettings,
                                    TypeData = EnumTypes.TypeData.File,
                                    Value = fileName,
                                    Name = HelperFiles.GetVirtualNamePathByPath(fileName),
                                };
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }

                   
                }
                else
                {
                    var sError = string.Format(@"({0}) File '{1}' not found", parent.TypeSettings, fileName);
                    Trace.TraceError(sError);
                }
            }
        }
    }
}
