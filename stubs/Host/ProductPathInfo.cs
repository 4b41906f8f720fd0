/*
 * Stand-in for the host application's path component, which is not on these machines.
 * Every path lies under one data folder: the environment variable HOST_DATA_PATH, or else
 * TradingHost in the user's application data folder.
 */
using System;
using System.IO;

namespace ProductPathInfo
{
    public static class ProductPathInfo
    {
        public static string ProductName { get { return "TradingHost"; } }

        public static string ProductApplicationDataPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("HOST_DATA_PATH") ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);
            }
        }

        public static string HotKeysFilePath { get { return InData("HotKeys.xml"); } }
        public static string TradingCenterATMPath { get { return InData("TradingCenter"); } }
        public static string DataCollectSettingsFilePath { get { return InData("DataCollectSettings.xml"); } }
        public static string RobustnessDataPath { get { return InData("Robustness"); } }
        public static string CASDataPath { get { return InData("CAS"); } }
        public static string ASCIIExportSchedulerPath { get { return InData("ASCIIExportScheduler.xml"); } }
        public static string PortfolioGDBFilePath { get { return InData("Portfolio.gdb"); } }
        public static string UnicodeDictionaryFilePath { get { return InData("UnicodeDictionary.dat"); } }

        private static string InData(string name)
        {
            return Path.Combine(ProductApplicationDataPath, name);
        }
    }
}
