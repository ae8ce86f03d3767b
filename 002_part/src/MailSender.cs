/*
 * Sends one SMTP message over SSL with the given credentials, an optional attachment, CC and BCC,
 * and reports the outcome through an out string instead of throwing. Each setup step has its own
 * try block that writes a prefixed error into that string, so a later failure replaces an earlier
 * one. Sending is attempted only while the string is still empty, and success sets it to "OK".
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Net;

namespace Mail_Sender
{
    /// <summary>
    /// With no generated class interface, COM clients reach this class only through IMailInterface,
    /// and MarshalByRefObject lets it be called by reference across application domain boundaries.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class MailSender : MarshalByRefObject, IMailInterface
    {
        #region IMailInterface Members
        public void SendEmail(string host, int port, string SendersAddress, string SendersPassword,
                                  string ReceiversAddress, string cc, string bcc, string subject, string body,
                                  string attachmentfile, out string Errmessage)
        {
            // An empty string means no error so far, and the check before Send relies on this.
            Errmessage = "";
            SmtpClient client = new SmtpClient();
            try
            {
                client.Host = host;
                client.Port = port;
                client.EnableSsl = true;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.Credentials = new NetworkCredential(SendersAddress, SendersPassword);
                client.Timeout = 10000;               
            }
            catch (Exception ex)
            {
                Errmessage = "SmtpClient Error:" + ex.Message;
            }

            using MailMessage mailMessage = new MailMessage(SendersAddress, ReceiversAddress, subject, body);

            try
            {
                if (attachmentfile != "")
                {
                    Attachment attachment = new Attachment(attachmentfile);
                    mailMessage.Attachments.Add(attachment);
                }
            }
            catch (Exception ex)
            {
                Errmessage = "Attachement Error:" + ex.Message;
            }

            try
            {
                if (cc != "")
                { mailMessage.CC.Add(cc); }
            }
            catch (Exception ex)
            {
                Errmessage = "CC Error:" + ex.Message;
            }

            try
            {
                if (bcc != "")
                { mailMessage.Bcc.Add(bcc); }
            }
            catch (Exception ex)
            {
                Errmessage = "BCC Error:" + ex.Message;
            }

            try
            {
                // Any earlier error skips the send and leaves that error as the result.
                if (Errmessage == "")
                {
                    client.Send(mailMessage);
                    Errmessage = "OK";
                }
            }
            catch (Exception ex)
            {
                Errmessage = "Send Error:" + ex.Message;
            }
        }
        #endregion
    }
}
