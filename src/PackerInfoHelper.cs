using System.Collections.Generic;

namespace FeedbackCollector
{
    /// <summary>
    /// A file or folder for ZipPacker, with the names skipped at each depth below the folder
    /// </summary>
    class PackerInfoHelper
    {
        public PackerInfoHelper(string path)
        {
            PathToPack = path;
        }

        public string PathToPack { get; set; }

        public Dictionary<int, string[]> PackIgnorable { get; set; }
    }
}
