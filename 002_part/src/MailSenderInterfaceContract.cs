/*
 * Declares the mail-sending contract that MailSender implements, with the result returned through
 * Errmessage.
 */
namespace Mail_Sender
{
    public interface IMailInterface
    {
        void SendEmail(string host, int port, string SendersAddress, string SendersPassword,
                                  string ReceiversAddress, string cc, string bcc, string subject, string body,
                                  string attachmentfile, out string Errmessage);
    }
}
