// Does the host program's part: sends one mail with the values from the command line and prints Errmessage.
// dotnet run --project 002_part/example -- HOST PORT SENDER PASSWORD RECEIVER CC BCC SUBJECT BODY ATTACHMENT
using System;
using System.Net;
using System.Net.Security;

// The SMTP stand-in's certificate for localhost is self-signed: accept that one only, and check every other.
ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
    errors == SslPolicyErrors.None || (args[0] == "localhost" && errors == SslPolicyErrors.RemoteCertificateChainErrors);
// All ten arguments are required: fewer throw IndexOutOfRangeException, and a PORT that is not a
// number throws FormatException from int.Parse.
new Mail_Sender.MailSender().SendEmail(args[0], int.Parse(args[1]), args[2], args[3], args[4], args[5], args[6],
    args[7], args[8], args[9], out string errmessage);
Console.WriteLine(errmessage);
