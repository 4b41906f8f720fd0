/*
 * Copies a set of files and folders into one staging folder, then turns that folder into a single
 * gzip-compressed tar file. CreatePackage copies each source through DirectoryCopy or FileCopy,
 * then calls CreateTarGzip, which has CreateTar build a plain tar in its own TempDirectory and
 * streams it through GZipStream into the requested file. Copy failures and per-entry tar failures
 * are logged and skipped, so the archive holds whatever could be read. Other packing failures are
 * rethrown, and status and progress text go to the IStatusListener throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;

using ICSharpCode.SharpZipLib.Tar;
using System.Linq;

namespace FeedbackCollector
{
    static class ZipPacker
    {
        /// <summary>
        /// Name of a folder skipped only directly inside each source directory (level 0); deeper
        /// folders with this name are still copied.
        /// </summary>
        private static string exclude_logs_path = "Cache";

        /**
         * resulting archive fille consists of CommonLogs directory and data directories
         * structure of archive follows:
         *      Logs
         *          CommonLogs
         *          DataBackup
         *          ...
         */
        public static void CreatePackage(
            IStatusListener status, string fileName,
            PackerInfoHelper[] pathsToPack, string tempCopies)
        {
            try
            {
                status.UpdateState(string.Format(Properties.Resources.StatusMsg_PackCopying, tempCopies), true);

                // Sources are copied in array order into the same staging folder, so a later file
                // whose name is already there is not copied (see FileCopy); paths that are neither
                // an existing folder nor a file are skipped silently.
                foreach (var pathToPack in pathsToPack)
                {
                    status.UpdateStateProgress(string.Format(Properties.Resources.StatusMsg_PackCopyingProgress, pathToPack.PathToPack), true);

                    if (Directory.Exists(pathToPack.PathToPack))
                    {
                        // Level 0 is the depth that PackIgnorable keys and the Cache exclusion
                        // measure from; the folder's contents land directly in tempCopies, not
                        // under a folder named after the source.
                        DirectoryCopy(pathToPack, tempCopies, true, 0);
                    }
                    else if (File.Exists(pathToPack.PathToPack))
                    {
                        FileCopy(pathToPack, tempCopies);
                    }
                }
                CreateTarGzip(status, tempCopies, fileName);
            }
            catch (ProgressStoppedException err)
            {
                throw err;
            }
            catch (Exception err)
            {
                Trace.TraceError(err.ToString());
                throw err;
            }
        }

        private static string CreateTar(
            IStatusListener status, string directoryToCompress, string destPath, string tarFile)
        {
            // full path to output file
            string tar_file_path = Path.Combine(destPath, tarFile);

            // create output tar stream
            status.UpdateState(string.Format(Properties.Resources.StatusMsg_PackCreateTar, tar_file_path), true);

            using (Stream fout = new FileStream(tar_file_path, FileMode.OpenOrCreate))
            using (TarArchive tarOutputStream = TarArchive.CreateOutputTarArchive(fout))
            {
                // get full path to new parent directory
                // all resulting files and directories should
                // be placed within new parent directory
                directoryToCompress = Directory.GetParent(directoryToCompress).FullName;

                // remove last letter + slash from full path string
                // so, removeAt value is a length of resulting relative path
                int removeAt = directoryToCompress.Length + 1;

                // save current folder
                string oldFolder = Directory.GetCurrentDirectory();

                // change current folder
                // The relative entry paths built below only resolve against this folder, so the
                // process-wide current directory is switched here and switched back after the
                // loop.
                Directory.SetCurrentDirectory(directoryToCompress);
                try
                {
                    // get names all files and subfolders names
                    // collected names contain full path
                    List<string> packingFiles = get_files(directoryToCompress);

                    int count = packingFiles.Count;

                    int i = 0;
                    // add each file to internal archive
                    foreach (string file in packingFiles)
                    {
                        Trace.TraceInformation(file);

                        // strip full path to new relative path
                        // Logs/Something, where Logs is a parent directory name for all elements
                        try
                        {
                            // removeAt is the parent's length plus the separator, so the path keeps
                            // the staging folder's own name as its first element: with parent
                            // C:\Temp\mc_x (12 characters), removeAt is 13, and
                            // C:\Temp\mc_x\Logs\a.log becomes Logs\a.log.
                            string inTarArchivePath = file.Substring(removeAt);
                            TarEntry entry = TarEntry.CreateEntryFromFile(inTarArchivePath);

                            // write the header to the underlying stream
                            // in non verbose mode information about adding files indfo is logged
                            tarOutputStream.WriteEntry(entry, false);
                        }
                        catch (Exception err)
                        {
                            // A file that fails is logged and left out of the archive, but the counter
                            // still advances so that progress reaches count.
                            Trace.TraceError(err.ToString());
                        }

                        i++;
                        status.UpdateStateProgress(string.Format(Properties.Resources.StatusMsg_PackCreateTarProgress, i, count), true);
                    }
                }
                finally
                {
                    // restore save folder
                    Directory.SetCurrentDirectory(oldFolder);
                }
            }

            return tar_file_path;
        }

        /// <summary>
        /// Returns the full paths of every file below the folder, depth first, with each folder's
        /// own files ahead of those in its subfolders; folders themselves are not listed, so empty
        /// ones never reach the archive.
        /// </summary>
        private static List<string> get_files(string directoryToCompress)
        {
            var files = new List<string>(Directory.GetFiles(directoryToCompress));
            var dirs = Directory.GetDirectories(directoryToCompress);

            // here recursive call
            foreach (var d in dirs)
            {
                files.AddRange(get_files(d));
            }

            return files;
        }

        private static void CreateTarGzip(IStatusListener status, string sourceDir, string resultFile)
        {
            // for all copies
            using(TempDirectory tdir = new TempDirectory())
            {
                try
                {
                    // The tar lives in a separate scratch folder that the using block deletes
                    // after the gzip file is written; CreateTar has closed its stream by the time
                    // it returns, so the length read next is final.
                    var tarFilePath = CreateTar(status, sourceDir, tdir.TempDir, "common.tar");

                    // open tar archive, create new gzipped version
                    Stream fout;
                    FileStream fin;

                    long length = new FileInfo(tarFilePath).Length;
                    long copyCount = 0;

                    int copyPercent = 1;
                    // p is one percent of the tar size and copyPercent is the next step to pass.
                    // For a 1,000,000-byte tar, p is 10,000, so reports fire once more than 10,000
                    // bytes are copied, then past 20,000, and so on, roughly one per percent.
                    // Under 100 bytes p is 0, and every chunk reports.
                    long p = length / 100;

                    status.UpdateState(Properties.Resources.StatusMsg_PackCreateGZip, true);

                    // create output zipped stream
                    using (fout = new FileStream(resultFile, FileMode.Create))
                    // create gzip stream
                    using (GZipStream gzipOutputStream = new GZipStream(fout, CompressionMode.Compress))
                    // input tar stream
                    using (fin = new FileStream(tarFilePath, FileMode.Open))
                    {
                        var buffer = new byte[4096];
                        var bytesRead = 0;
                        while ((bytesRead = fin.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            gzipOutputStream.Write(buffer, 0, bytesRead);
                            copyCount += bytesRead;

                            if (copyCount > (copyPercent * p))
                            {
                                copyPercent++;
                                status.UpdateStateProgress(
                                    copyCount, length);
                            }
                        }
                    }                    
                }
                catch (ProgressStoppedException err)
                {
                    // As in CreatePackage, ProgressStoppedException passes through unlogged while
                    // anything else is logged and rethrown; the scratch tar is removed either way.
                    throw err;
                }
                catch (Exception err)
                {
                    Trace.TraceError(err.ToString());
                    throw err;
                }
            }
        }

        // copy into new folder
        private static void DirectoryCopy(
            PackerInfoHelper sourceDirName, string destDirName,
            bool copySubDirs, int level)
        {
            try
            {
                // Get the subdirectories for the specified directory.
                DirectoryInfo dir = new DirectoryInfo(sourceDirName.PathToPack);
                DirectoryInfo[] dirs = dir.GetDirectories();

                if (!dir.Exists)
                {
                    throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName.PathToPack);
                }

                // If the destination directory doesn't exist, create it. 
                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    // A file is skipped only when PackIgnorable has an entry for this exact depth
                    // that names it; with no map, or no entry for the depth, every file is copied.
                    if (sourceDirName.PackIgnorable == null || !sourceDirName.PackIgnorable.ContainsKey(level) ||
                        !sourceDirName.PackIgnorable[level].Contains(file.Name))
                    {
                        FileCopy(new PackerInfoHelper(file.FullName) { PackIgnorable = sourceDirName.PackIgnorable }, destDirName);
                    }
                }

                // If copying subdirectories, copy them and their contents to new location. 
                if (copySubDirs)
                {
                    string temppath=string.Empty;
                    foreach (DirectoryInfo subdir in dirs)
                    {
                        if (level == 0 && subdir.Name == exclude_logs_path)
                        {
                            continue;
                        }

                        if (sourceDirName.PackIgnorable == null ||!sourceDirName.PackIgnorable.ContainsKey(level) ||
                            !sourceDirName.PackIgnorable[level].Contains(subdir.Name))
                        {
                            temppath = Path.Combine(destDirName, subdir.Name);
                            // Each subfolder is copied under a same-named folder with the level
                            // raised by one, and the child shares the parent's PackIgnorable map,
                            // so depth keys stay measured from the source root given to
                            // CreatePackage.
                            DirectoryCopy(
                                new PackerInfoHelper(subdir.FullName) { PackIgnorable = sourceDirName.PackIgnorable },
                                temppath, copySubDirs, level + 1);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure, including a missing source, ends this folder's copy where it
                // happened and keeps what was already copied; it is only logged, and the caller
                // carries on.
                Trace.TraceError(err.ToString());
            }
        }

        private static void FileCopy(PackerInfoHelper path, string destDirName)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(path.PathToPack);
                string destFileName = Path.Combine(destDirName, fileInfo.Name);
                // Overwrite is false, so a name already present in destDirName makes CopyTo throw;
                // that is logged, and the earlier copy is kept.
                fileInfo.CopyTo(destFileName, false);
            }
            catch (Exception err)
            {
                Trace.TraceError(err.ToString());
            }
        }
    }
}
