/*
 * Reads the user name, id and licence from an installed component and serves them through static
 * properties. The first property access creates the single instance, whose constructor fills all
 * three fields with one GetAuthInfo call, and later accesses return those cached values.
 */
using FeedbackCom.interop;
using System;
namespace FeedbackCollector
{
     
    class AuthInfo
    {
        private static AuthInfo m_instance;
        private string m_MCUserName;
        private string m_MCId;
        private string m_MCLicence;

        private AuthInfo()
        {
            FeedbackCom.interop.IFeedbackUtils utils = new FeedbackCom.interop.CFeedbackUtils();
            utils.GetAuthInfo(out m_MCUserName, out m_MCId, out m_MCLicence);
        }

        private static AuthInfo Instance 
        {
            get 
            {
                if(m_instance == null) 
                {
                    m_instance = new AuthInfo();
                }
                
                return m_instance;
            }
        }

        public static String MCUserName {
            get { return Instance.m_MCUserName; }
        }
        
        public static String MCId {
            get { return Instance.m_MCId; }
        }
        
        public static String MCLicence {
            get { return Instance.m_MCLicence; }
        }
        
        
    }
}
