/*
 * Sends feedback in one of two ways: directly over SMTP using TLS on port 587, or as URL-encoded
 * form fields POSTed to the configured web endpoint. SendMail builds an HTML message and logs in
 * with the text before '@' in the sender address. PostPHP escapes its four fields, sends them
 * through PostMethod and logs the reply. A PostPHP failure becomes a false return plus a status
 * message, while a SendMail failure is rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace FeedbackCollector
{
    class Mailer
    {
        /// <summary>
        /// The sender address is also the source of the SMTP login name, and the same password is
        /// used for that login.
        /// </summary>
        public static void SendMail(string smtpServer, string from,
            string password, string mailto, string caption, string message,
            string attachFile = null)
        {
            try
            {
                using (MailMessage mail = new MailMessage())
                using (SmtpClient client = new SmtpClient())
                {
                    mail.From = new MailAddress(from);
                    mail.To.Add(new MailAddress(mailto));
                    mail.Subject = caption;
                    mail.Body = message;
                    // The body is sent as HTML, so any markup in message is rendered by the
                    // receiving client rather than shown as text.
                    mail.IsBodyHtml = true;                

                    client.Host = smtpServer;
                    client.Port = 587;
                    client.EnableSsl = true;
                    client.Credentials =
                            new NetworkCredential(from.Split('@')[0], password);
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    client.Send(mail);
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose text is prefixed "Mail.Send: "; the
                // inner exception and its type are not attached.
                throw new Exception("Mail.Send: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the string as a UTF-8 form body using the process's default credentials and
        /// returns the live response, which the caller must dispose; HTTP error statuses surface
        /// from GetResponse as WebException.
        /// </summary>
        public static HttpWebResponse PostMethod(string postedData, string postUrl)
        {
            var req = (HttpWebRequest)WebRequest.Create(postUrl);
            req.Method = "POST";
            req.Credentials = CredentialCache.DefaultCredentials;

            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] postData = utf8.GetBytes(postedData);

            req.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be the byte count, not the character count: "é" is one char but
            // two UTF-8 bytes.
            req.ContentLength = postData.Length;

            using (Stream body = req.GetRequestStream())
            {
                body.Write(postData, 0, postData.Length);
                body.Close();
            }

            return (HttpWebResponse)req.GetResponse();
        }

        public static bool PostPHP(IStatusListener status,
            string username, string email, string subj, string message)
        {
            bool result = true;
            try
            {
                // Each value is escaped separately so '&' or '=' typed by the user cannot break
                // the field layout; "a&b" becomes "a%26b".
                string postedData = string.Format("name={0}&email={1}&subj={2}&mess={3}",
                    Uri.EscapeDataString(username), Uri.EscapeDataString(email),
                    Uri.EscapeDataString(subj), Uri.EscapeDataString(message));

                using (HttpWebResponse response = PostMethod(postedData,
                    FeedbackEnvironment.MailPHPUrl))
                {
                    if (response != null)
                    {
                        using (var reader = new StreamReader(response.GetResponseStream(), 
                            System.Text.Encoding.UTF8))
                        {
                            string respond = reader.ReadToEnd();
                            // The reply body is only logged. Success is decided solely by the
                            // absence of an exception, whatever text comes back.
                            Trace.TraceInformation(string.Format("PostPHP response: {0}", respond));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                // Reports the failure to the caller's status listener and still returns normally,
                // so the caller only sees false.
                status.UpdateState(Properties.Resources.StatusMsg_MailingFailed, true);

                Trace.TraceError(string.Format("Send mail failed with error: {0}", ex.ToString()));
            }
            return result;
        }
    }
}
