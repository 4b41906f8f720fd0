/*
 * Holds the user's feedback form choices and answers whether anything needs collecting.
 * NeedCollectData is true for any workspace, instrument, indicator, signal or custom resolution
 * option, and AreThereAnythingToCollect adds logs to that. Screenshot, dumps, upload, tick data
 * and log backup count toward neither.
 */
namespace FeedbackCollector
{
    public class FeedbackCollectorParams
    {
        public string path;

        public string UserName;
        public string UserMail;
        public string Description;

        public bool bUpload;
        public bool bScreenshot;
        public bool bLogs;
        public bool bLogsBackup;
        public bool bDumps;
        public bool bWsp;

        public bool bInstruments;
        public bool bInstrumentsWithTickData;
        public bool bIndicators;
        public bool bSignals;
        public bool bCustomResolutions;

        public ETypeFeedback FeedbackType;

        /// <summary>
        /// Throws for any feedback type other than Bug or Feature, through GetFeedbackTypeName.
        /// </summary>
        public string FeedbackTypeName
        {
            get { return GetFeedbackTypeName(FeedbackType); }
        }


        /// <summary>
        /// Parameter order differs from field order: bLogsBackup comes last, after
        /// bCustomResolutions.
        /// </summary>
        public FeedbackCollectorParams(
            string path,
            ETypeFeedback FeedbackType, string UserName, string UserMail, string Description,
            bool bUpload, bool bScreenshot, bool bLogs, bool bDumps, bool bWsp,
            bool bInstruments, bool bInstrumentsWithTickData, bool bIndicators, bool bSignals, bool bCustomResolutions, bool bLogsBackup)
        {
            this.path = path;

            this.FeedbackType = FeedbackType;
            this.UserName = UserName;
            this.UserMail = UserMail;
            this.Description = Description;

            this.bUpload = bUpload;
            this.bScreenshot = bScreenshot;
            this.bLogs = bLogs;
            this.bDumps = bDumps;
            this.bWsp = bWsp;
            this.bInstruments = bInstruments;
            this.bInstrumentsWithTickData = bInstrumentsWithTickData;
            this.bIndicators = bIndicators;
            this.bSignals = bSignals;
            this.bCustomResolutions = bCustomResolutions;
            this.bLogsBackup = bLogsBackup;

        }

        public bool NeedCollectData()
        {
            return
                bWsp || bInstruments || bIndicators || bSignals || bCustomResolutions;
        }

        public bool AreThereAnythingToCollect()
        {
            return NeedCollectData() || bLogs;
        }

        /// <summary>
        /// Lists only the flags and the type name, leaving out path, user name, mail, description
        /// and bLogsBackup. It throws whenever FeedbackTypeName does.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "bUpload={0},bScreenshot={1},bLogs={2},bDumps={3},bWsp={4},bInstruments={5},bInstrumentsWithTickData={6},bIndicators={7},bSignals={8},FeedbackType={9},bCustomResolutions={10}",
                bUpload, bScreenshot, bLogs, bDumps, bWsp, bInstruments, bInstrumentsWithTickData, bIndicators, bSignals, FeedbackTypeName, bCustomResolutions);
        }


        /// <summary>
        /// Returns the localized resource text for Bug or Feature and throws a plain Exception for
        /// any other value.
        /// </summary>
        public static string GetFeedbackTypeName(ETypeFeedback type)
        {
            switch (type)
            {
                case ETypeFeedback.Bug:
                    return Properties.Resources.EFeedback_Bug;

                case ETypeFeedback.Feature:
                    return Properties.Resources.EFeedback_Feature;

                default:
                    throw new System.Exception("Feedback type name unknown");
            }
        }

    }

}
