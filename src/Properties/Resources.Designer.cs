namespace FeedbackCollector.Properties
{
    /// <summary>
    /// Strongly typed access to the strings of Resources.resx
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("FeedbackCollector.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string EFeedback_Bug
        {
            get { return ResourceManager.GetString("EFeedback_Bug"); }
        }

        internal static string EFeedback_Feature
        {
            get { return ResourceManager.GetString("EFeedback_Feature"); }
        }

        internal static string StatusMsg_ExportingWsp
        {
            get { return ResourceManager.GetString("StatusMsg_ExportingWsp"); }
        }

        internal static string StatusMsg_ExportingStudies
        {
            get { return ResourceManager.GetString("StatusMsg_ExportingStudies"); }
        }

        internal static string StatusMsg_ExportingStudiesFailed
        {
            get { return ResourceManager.GetString("StatusMsg_ExportingStudiesFailed"); }
        }

        internal static string StatusMsg_ExportingInstruments
        {
            get { return ResourceManager.GetString("StatusMsg_ExportingInstruments"); }
        }

        internal static string StatusMsg_ExportingInstrumentsFailed
        {
            get { return ResourceManager.GetString("StatusMsg_ExportingInstrumentsFailed"); }
        }

        internal static string StatusMsg_ExportingSymbolMapping
        {
            get { return ResourceManager.GetString("StatusMsg_ExportingSymbolMapping"); }
        }

        internal static string StatusMsg_ExportingSymbolMappingFailed
        {
            get { return ResourceManager.GetString("StatusMsg_ExportingSymbolMappingFailed"); }
        }

        internal static string StatusMsg_FtpDeleting
        {
            get { return ResourceManager.GetString("StatusMsg_FtpDeleting"); }
        }

        internal static string StatusMsg_FtpUploadingComplete
        {
            get { return ResourceManager.GetString("StatusMsg_FtpUploadingComplete"); }
        }

        internal static string StatusMsg_MailingFailed
        {
            get { return ResourceManager.GetString("StatusMsg_MailingFailed"); }
        }

        internal static string StatusMsg_PackCopying
        {
            get { return ResourceManager.GetString("StatusMsg_PackCopying"); }
        }

        internal static string StatusMsg_PackCopyingProgress
        {
            get { return ResourceManager.GetString("StatusMsg_PackCopyingProgress"); }
        }

        internal static string StatusMsg_PackCreateGZip
        {
            get { return ResourceManager.GetString("StatusMsg_PackCreateGZip"); }
        }

        internal static string StatusMsg_PackCreateTar
        {
            get { return ResourceManager.GetString("StatusMsg_PackCreateTar"); }
        }

        internal static string StatusMsg_PackCreateTarProgress
        {
            get { return ResourceManager.GetString("StatusMsg_PackCreateTarProgress"); }
        }
    }
}
