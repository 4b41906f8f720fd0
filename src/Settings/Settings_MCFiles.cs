/*
 * Finds a fixed list of product settings files and folders that exist on disk and collects them as
 * one settings category. Collect then copies them into a chosen folder. Collect checks each known
 * location and adds it as a file or directory entry. It passes the list to
 * SettingsManager.InfoCollect and keeps the result only if it contains at least one file.
 * CollectAndSave runs Collect and copies every file item. A file that came from a directory entry
 * goes into a subfolder named after that directory. Any exception stops the copy and is returned
 * as text.
 */
using FeedbackCollector.EnumTypes;
using FeedbackCollector.Models;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace FeedbackCollector.Settings
{
    public class Settings_MCFiles : SettingsBase
    {
        /// <summary>
        /// The category type is always MCFiles; only the name varies.
        /// </summary>
        public Settings_MCFiles(string name)
            : base(TypeSettings.MCFiles, name)
        {
            
        }

        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, Interfaces.IProgressProcess progressProcess)
        {
            // Entries are added in the order checked below, and that order is what InfoCollect
            // receives.
            var helperInfo = new List<HelperFiles>();

            // MC files
            if (File.Exists(ProductPathInfo.ProductPathInfo.HotKeysFilePath))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.File, ProductPathInfo.ProductPathInfo.HotKeysFilePath, null));
            }

            // This location is tested with File.Exists, so it is picked up only when
            // "atm_strategies" is a file, not a folder.
            var tmp = Path.Combine(ProductPathInfo.ProductPathInfo.TradingCenterATMPath, "atm_strategies");
            if (File.Exists(tmp))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.File, tmp, null));
            }

            if (File.Exists(ProductPathInfo.ProductPathInfo.DataCollectSettingsFilePath))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.File, ProductPathInfo.ProductPathInfo.DataCollectSettingsFilePath, null));
            }

            if (Directory.Exists(ProductPathInfo.ProductPathInfo.RobustnessDataPath))
            {
                // The robustness and CAS directory entries pass a one-element array holding
                // "json"; the documents folder below passes null.
                helperInfo.Add(new HelperFiles(
                    TypeFiles.Path, ProductPathInfo.ProductPathInfo.RobustnessDataPath, new string[] { "json" }));
            }

            if (Directory.Exists(ProductPathInfo.ProductPathInfo.CASDataPath))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.Path, ProductPathInfo.ProductPathInfo.CASDataPath, new string[] { "json" }));
            }

            tmp = Path.Combine(
                ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, "RobustnessUserCriterions.json");
            if (File.Exists(tmp))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.File, tmp, null));
            }

            if (File.Exists(ProductPathInfo.ProductPathInfo.ASCIIExportSchedulerPath))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.File, ProductPathInfo.ProductPathInfo.ASCIIExportSchedulerPath, null));
            }

            if (File.Exists(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.File, ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath, null));
            }

            if (File.Exists(ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath))
            {
                helperInfo.Add(new HelperFiles(
                    TypeFiles.File, ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath, null));
            }

            // Personal resolves to the current user's documents folder.
            var tradingTechnologiesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "TradingTechnologies");

            if (Directory.Exists(tradingTechnologiesPath))
            {
                helperInfo.Add(new HelperFiles(
                   TypeFiles.Path, tradingTechnologiesPath, null));
            }

            var res = Models.SettingsManager.InfoCollect(null,
                helperInfo, this.TypeSettings, null, null, progressProcess);

            // A result holding only folder entries, or nothing, becomes null. CollectAndSave then
            // copies nothing and still returns true.
            if (res.GetAllList().Any(s => s.TypeData == TypeData.File))
                return res;

            return null;
        }

        public override bool CollectAndSave(string path, 
            List<SettingsInfoCollect> userSettings, Interfaces.IProgressProcess ProgressProcess, out string error)
        {
            var collectRes = true;
            try
            {
                error = string.Empty;
                var res = Collect(userSettings, ProgressProcess);
                if (res != null)
                {
                    string destinationPath = null;
                    var allList = res.GetAllList();
                    foreach (var el in allList)
                    {
                        // Folder items themselves are not copied; only file items are.
                        if (el.TypeData == TypeData.File)
                        {
                            // Reset for each file so one file's subfolder does not carry over to
                            // the next.
                            destinationPath = path;
                            if (el.ParentInfo != null && el.ParentInfo.TypeData == TypeData.PathFiles)
                            {
                                // Example: a parent named "C:\Data\CAS\" splits into "C:", "Data",
                                // "CAS", "". The last non-blank part is "CAS", so the file goes to
                                // path\CAS.
                                var split = el.ParentInfo.Name.Split('\\');
                                var parentDir = split.Where(s =>
                                    !string.IsNullOrWhiteSpace(s)).LastOrDefault();
                                if (!string.IsNullOrWhiteSpace(parentDir))
                                {
                                    destinationPath =
                                        Path.Combine(destinationPath, parentDir);
                                }
                            }
                            
                            if (!Directory.Exists(destinationPath))
                            {
                                // CreateDirectory also creates any missing parent folders of the
                                // destination.
                                Directory.CreateDirectory(destinationPath);
                            }

                            // The source path is the item's value. Overwrite is true, so a second
                            // file with the same name in the same destination replaces the first.
                            File.Copy(el.Value.ToString(), 
                                Path.Combine(destinationPath,
                                Path.GetFileName(el.Value.ToString())), true);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                // The first failure ends the loop. Files copied before it stay in place.
                error = ex.Message;

                Trace.TraceError(
                    string.Format("Copy file settings exception:\n{0}", error));
                collectRes =  false;
            }
            return collectRes;
        }
    }
}
