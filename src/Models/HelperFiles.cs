using FeedbackCollector.EnumTypes;
using FeedbackCollector.Interfaces;
using System;
using System.IO;
using System.Linq;

namespace FeedbackCollector.Models
{
    /// <summary>
    /// A file or folder to collect, and the file helpers of the collection
    /// </summary>
    public class HelperFiles
    {
        public HelperFiles(TypeFiles typeFiles, string value, string[] extensions)
        {
            TypeFiles = typeFiles;
            Value = value;
            Extensions = extensions;
        }

        public TypeFiles TypeFiles { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Extensions without dot; null for every file
        /// </summary>
        public string[] Extensions { get; set; }

        public static bool IsDirectoryExist(string path)
        {
            return Directory.Exists(path);
        }

        public static bool IsFileExist(string path)
        {
            return File.Exists(path);
        }

        public static string[] GetFilesPath(string path, bool withSubfolders, string[] extensions, IProgressProcess progressProcess)
        {
            return Directory.EnumerateFiles(path, "*",
                    withSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .TakeWhile(f => progressProcess == null || progressProcess.IsDoProgress())
                .Where(f => extensions == null || extensions.Contains(
                    Path.GetExtension(f).TrimStart('.'), StringComparer.OrdinalIgnoreCase))
                .ToArray();
        }

        /// <summary>
        /// The path with '\' between its parts, as on Windows
        /// </summary>
        public static string GetVirtualNamePathByPath(string path)
        {
            return path.Replace(Path.DirectorySeparatorChar, '\\');
        }
    }
}
