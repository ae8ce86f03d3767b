// Stand-in for an SMTP server, on the SmtpServer package, which does the protocol's work.
// dotnet run --project stubs/SmtpStandIn -- PORT USER PASSWORD FOLDER
// listens on 127.0.0.1:PORT, offers STARTTLS with a self-signed certificate for localhost made at start,
// requires a login with USER and PASSWORD, and saves each message as a .eml file in FOLDER.
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;

Console.WriteLine("SMTP stand-in on 127.0.0.1:" + args[0] + ", saving mail in " + args[3]);
await SmtpStandIn.StandIn.Start(int.Parse(args[0]), args[1], args[2], args[3], CancellationToken.None);

namespace SmtpStandIn
{
    public static class StandIn
    {
        // Runs until cancellationToken is cancelled.
        public static Task Start(int port, string user, string password, string folder, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(folder);
            ISmtpServerOptions options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(endpoint => endpoint
                    .Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                    .AuthenticationRequired()
                    .Certificate(CreateCertificate()))
                .Build();
            ServiceProvider services = new ServiceProvider();
            services.Add(new DelegatingUserAuthenticator((u, p) => u == user && p == password));
            services.Add(new FolderMessageStore(folder));
            return new SmtpServer.SmtpServer(options, services).StartAsync(cancellationToken);
        }

        /// <summary>
        /// A real server's certificate chains to a trusted root, but this one is self-signed, so
        /// clients see RemoteCertificateChainErrors unless they accept it.
        /// </summary>
        static X509Certificate2 CreateCertificate()
        {
            using RSA key = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }

    // Saves each message with X-Sender and X-Receiver lines for its envelope, as a pickup folder does.
    class FolderMessageStore(string folder) : MessageStore
    {
        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            string envelope = "X-Sender: " + transaction.From.AsAddress() + "\r\n"
                + string.Concat(transaction.To.Select(to => "X-Receiver: " + to.AsAddress() + "\r\n"));
            string path = Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".eml");
            await File.WriteAllBytesAsync(path, Encoding.ASCII.GetBytes(envelope).Concat(buffer.ToArray()).ToArray(), cancellationToken);
            Console.WriteLine("Saved mail from " + transaction.From.AsAddress() + " as " + path);
            return SmtpResponse.Ok;
        }
    }
}
