/*
 * Reads each setting from the application config's appSettings on every property access, so no
 * value is held in this class. A key missing from the config gives null for the string properties.
 */
using System.Configuration;

namespace FeedbackCollector
{
    /// <summary>
    /// Settings of the program's App.config
    /// </summary>
    static class FeedbackEnvironment
    {
        public static string MCMainWindowClass { get { return ConfigurationManager.AppSettings["MCMainWindowClass"]; } }
        /// <summary>
        /// int.Parse throws when the key is missing or is not a whole number, unlike the string
        /// properties, which just return null.
        /// </summary>
        public static int MCWaitTimeOut { get { return int.Parse(ConfigurationManager.AppSettings["MCWaitTimeOut"]); } }
        public static string MailPHPUrl { get { return ConfigurationManager.AppSettings["MailPHPUrl"]; } }
        /// <summary>
        /// Program appends the package's file name straight to this value to form the upload
        /// address, with nothing inserted between them.
        /// </summary>
        public static string FtpUrl { get { return ConfigurationManager.AppSettings["FtpUrl"]; } }
        public static string FtpLogin { get { return ConfigurationManager.AppSettings["FtpLogin"]; } }
        public static string FtpPassword { get { return ConfigurationManager.AppSettings["FtpPassword"]; } }
        public static string SmtpServer { get { return ConfigurationManager.AppSettings["SmtpServer"]; } }
        public static string MailFrom { get { return ConfigurationManager.AppSettings["MailFrom"]; } }
        public static string MailPassword { get { return ConfigurationManager.AppSettings["MailPassword"]; } }
        public static string SupportMail { get { return ConfigurationManager.AppSettings["SupportMail"]; } }
    }
}
