using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mail_Sender;
using SmtpStandIn;
using Xunit;

// Each test starts the SMTP stand-in on a free port of this machine, saving mail in a fresh folder.
public class MailSenderTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly CancellationTokenSource stop = new CancellationTokenSource();
    readonly int port;

    public MailSenderTests()
    {
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // Not awaited: the server keeps running in the background until Dispose cancels stop.
        StandIn.Start(port, "sender@localhost", "secret", folder, stop.Token);
    }

    public void Dispose() => stop.Cancel();

    [Fact]
    public void SendEmailDeliversTheMailWithCcBccAndAttachment()
    {
        // The attachment sits in the mail folder, but the "*.eml" filter below keeps it out of the
        // Single() count.
        string attachment = Path.Combine(folder, "minutes.txt");
        File.WriteAllText(attachment, "Minutes of the meeting");
        new MailSender().SendEmail("localhost", port, "sender@localhost", "secret", "to@localhost", "cc@localhost", "bcc@localhost",
            "Minutes", "See the attachment.", attachment, out string errmessage);
        Assert.Equal("OK", errmessage);
        string mail = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
        Assert.Contains("X-Receiver: bcc@localhost\r\n", mail);
        Assert.Contains("\r\nTo: to@localhost\r\nCc: cc@localhost\r\n", mail);
        Assert.Contains("\r\nSubject: Minutes\r\n", mail);
        Assert.Contains("name=minutes.txt", mail);
        Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(attachment)), mail);
        // Opening with FileShare.None throws if SendEmail still holds the attachment open, so this
        // checks that the file was released.
        using (new FileStream(attachment, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public void SendEmailReportsAnAttachmentOrSendErrorAndSendsNothing()
    {
        new MailSender().SendEmail("localhost", port, "sender@localhost", "secret", "to@localhost", "", "", "Minutes", "Body",
            Path.Combine(folder, "missing.txt"), out string errmessage);
        Assert.StartsWith("Attachement Error:", errmessage);
        new MailSender().SendEmail("localhost", port, "sender@localhost", "wrong", "to@localhost", "", "", "Minutes", "Body", "", out errmessage);
        Assert.StartsWith("Send Error:", errmessage);
        // Both failed calls stored no mail.
        Assert.Empty(Directory.GetFiles(folder, "*.eml"));
    }
}
