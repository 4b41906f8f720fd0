/*
 * Uploads a local file over FTP with FtpWebRequest, first under a temporary name and then renaming
 * it into place, and can also delete a remote file. Each operation is a separate request with
 * KeepAlive off and the given login. Upload and rename errors are traced and then passed on to the
 * caller, while deletion only traces them. Progress and completion go to the status listener.
 */
using System;
using System.IO;
using System.Net;

namespace FeedbackCollector
{
    internal static class Uploader
    {
        /// <summary>
        /// Suffix of the name that FtpUpload uploads to before it renames the file
        /// </summary>
        public const string TemporarySuffix = ".upload";

        /// <summary>
        /// Example: a target ending in report.zip is written as report.zip.upload and then renamed
        /// to report.zip, so the final name appears only once all data has been sent. If the upload
        /// or the rename throws, the completion message is not reported.
        /// </summary>
        public static void FtpUpload(IStatusListener status, string filename, string ftpAddress, string login, string password)
        {
            // upload to temporary file
            string tempFtpLogFile = ftpAddress + TemporarySuffix;
            FtpUploadImpl(status, filename, tempFtpLogFile, login, password);
            // move to permanent file
            FtpRename(tempFtpLogFile, ftpAddress, login, password);
            status.UpdateStateProgress(string.Format(Properties.Resources.StatusMsg_FtpUploadingComplete, Path.GetFileName(filename)), true);
        }

        /// <summary>
        /// Streams the file into the request in chunks and reports progress along the way. The
        /// transfer finishes only when the request stream closes, which is where the server's reply
        /// can fail.
        /// </summary>
        public static void FtpUploadImpl(IStatusListener status, string filename, string ftpAddress, string login, string password)
        {
            FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(ftpAddress);
            ftp.Credentials = new NetworkCredential(login, password);
            ftp.Method = WebRequestMethods.Ftp.UploadFile;

            ftp.KeepAlive = false;
            ftp.UseBinary = true;

            // Chunk buffer of 262,144 bytes.
            byte[] buffer = new byte[0x40000];

            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    using (Stream requestStream = ftp.GetRequestStream())
                    {
                        long count = fs.Length;
                        long readed = 0;
                        long frame = 1;
                        // Progress is reported whenever the byte count passes the next thousandth
                        // of the file, at most once per chunk. For a 10,000,000-byte file
                        // frameSize is 10,000, so the first 262,144-byte chunk passes it and frame
                        // moves from 1 to 2.
                        long frameSize = count / 1000;

                        // Read can return fewer bytes near the end, and readed counts only the
                        // bytes actually written.
                        while (readed < fs.Length)
                        {
                            int rd = reader.Read(buffer, 0, buffer.Length);
                            requestStream.Write(buffer, 0, rd);
                            readed += rd;
                            if (readed > frame * frameSize)
                            {
                                frame++;
                                status.UpdateStateProgress(readed, count);
                            }
                        }
                        // can lead WebException
                        System.Diagnostics.Trace.TraceInformation("FtpUpload data copying complete");
                        try
                        {
                            requestStream.Close();
                            System.Diagnostics.Trace.TraceInformation("FtpUpload request stream closed");
                        }
                        catch (WebException ex)
                        {
                            // The response, when present, holds the FTP status text and code,
                            // which are traced before the rethrow.
                            FtpWebResponse response = ex.Response as FtpWebResponse;
                            if (response != null)
                            {
                                System.Diagnostics.Trace.TraceInformation(string.Format("WebException: FtpUpload stream close failed with response: StatusDescription: '{0}', StatusCode: '{1}', ExitMessage: '{2}'", response.StatusDescription, response.StatusCode, response.ExitMessage));
                            }
                            System.Diagnostics.Trace.TraceError(ex.ToString());
                            throw;
                        }
                        catch (Exception x)
                        {
                            System.Diagnostics.Trace.TraceError(x.ToString());
                            throw;
                        }
                        System.Diagnostics.Trace.TraceInformation("FtpUpload streams disposing...");
                    }
                }
            }
            System.Diagnostics.Trace.TraceInformation("FtpUpload exit");
        }

        /// <summary>
        /// Never throws: any failure, including a server refusal raised by GetResponse, is only
        /// traced.
        /// </summary>
        public static void FtpDelete(IStatusListener status, string ftpAddress, string login, string password)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation("Ftp deleting...");
                status.UpdateState(Properties.Resources.StatusMsg_FtpDeleting, false);
                status.UpdateStateProgress(ftpAddress, false);
                // FTP request
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(ftpAddress);
                ftp.Credentials = new NetworkCredential(login, password);
                ftp.KeepAlive = false;
                ftp.Method = WebRequestMethods.Ftp.DeleteFile;

                string result = getStatusDescription(ftp);
                System.Diagnostics.Trace.TraceInformation(string.Format("FtpDelete {0}, StatusDescription = {1}", ftpAddress, result));
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.TraceError(x.ToString());
            }
        }

        static private void FtpRename(string ftpAddress, string newftpAddress, string login, string password)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation("Ftp renaming...");
                FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(ftpAddress);
                ftp.Credentials = new NetworkCredential(login, password);
                ftp.KeepAlive = false;
                ftp.Method = WebRequestMethods.Ftp.Rename;
                // RenameTo takes only the file name, so the file stays in the same remote folder.
                // The rethrow below makes FtpUpload fail instead of reporting completion.
                ftp.RenameTo = Path.GetFileName(newftpAddress);
                string result = getStatusDescription(ftp);
                System.Diagnostics.Trace.TraceInformation(string.Format("FtpRename from {0} to {1}, StatusDescription = {2}", ftpAddress, newftpAddress, result));
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.TraceError(x.ToString());
                throw;
            }
        }

        /// <summary>
        /// GetResponse sends the request and waits for the server reply; the response is disposed,
        /// and only its status line is kept.
        /// </summary>
        static private string getStatusDescription(FtpWebRequest request)
        {
            System.Diagnostics.Trace.TraceInformation("getStatusDescription");
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                return response.StatusDescription;
            }
        }
        
    }
}
