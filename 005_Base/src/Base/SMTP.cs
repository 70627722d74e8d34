namespace Base
{
    using MailKit;
    using MailKit.Net.Smtp;
    using MailKit.Security;
    using MimeKit;
    using MimeKit.Encodings;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Threading;

    public class SMTP
    {
        public static string mailSender = null;
        private static string smtpServer = null;
        private static string smtpUser = null;
        private static string smtpPassword = null;
        private static int smtpPort = 0x1d1;
        private static bool smtpSSL = true;
        private static bool smtpCheckCertificate = true;

        public static void Reset()
        {
            BrandingBase base2 = ServerSelector.CreateCustomStringsProvider();
            mailSender = base2.mailSender;
            smtpServer = base2.smtpServer;
            smtpUser = base2.smtpUser;
            smtpPassword = base2.smtpPassword;
            smtpPort = base2.smtpPort;
            smtpSSL = base2.smtpSSL;
            smtpCheckCertificate = base2.smtpCheckCertificate;
        }

        private static bool sendMail(string from, string to, string completeListOfReceivers, string subject, string message, List<LinkedResource> linkedResources, string attachmentFileNames, string host, string user, string password, int port, bool ssl, bool checkCertificate, bool isBodyHtml)
        {
            bool flag = true;
            try
            {
                CancellationToken token;
                CancellationToken cancellationToken;
                MimeMessage message2 = new MimeMessage();
                message2.From.Add(MimeKit.MailboxAddress.Parse(from));
                message2.To.Add(MimeKit.MailboxAddress.Parse(to));
                message2.Subject = subject;
                BodyBuilder builder = new BodyBuilder {
                    TextBody = message
                };
                if (!string.IsNullOrEmpty(attachmentFileNames))
                {
                    char[] separator = new char[] { ';' };
                    foreach (string str in attachmentFileNames.Split(separator, StringSplitOptions.RemoveEmptyEntries))
                    {
                        token = new CancellationToken();
                        builder.Attachments.Add(str.Trim(), token);
                    }
                    foreach (MimeEntity entity in builder.Attachments)
                    {
                        Parameter parameter;
                        if (entity.ContentDisposition.Parameters.TryGetValue("filename", out parameter))
                        {
                            parameter.EncodingMethod = ParameterEncodingMethod.Rfc2047;
                        }
                    }
                }
                if (isBodyHtml)
                {
                    builder.HtmlBody = message;
                    foreach (LinkedResource resource in linkedResources.Where(r => r != null))
                    {
                        string contentId = resource.ContentId;
                        Stream contentStream = resource.ContentStream;
                        token = new CancellationToken();
                        builder.LinkedResources.Add(contentId, contentStream, token);
                    }
                }
                message2.Body = builder.ToMessageBody();
                using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
                {
                    string str2 = host;
                    if (host != null)
                    {
                        str2 = host.Trim();
                    }
                    if (!checkCertificate)
                    {
                        client.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(SMTP.MySslCertificateValidationCallback);
                    }
                    if (port == 0x24b)
                    {
                        cancellationToken = new CancellationToken();
                        client.Connect(str2, port, SecureSocketOptions.StartTls, cancellationToken);
                    }
                    else if (port == 0x1d1)
                    {
                        cancellationToken = new CancellationToken();
                        client.Connect(str2, port, SecureSocketOptions.SslOnConnect, cancellationToken);
                    }
                    else
                    {
                        cancellationToken = new CancellationToken();
                        client.Connect(str2, port, ssl, cancellationToken);
                    }
                    string str3 = user;
                    if (user != null)
                    {
                        str3 = user.Trim();
                    }
                    else
                    {
                        str3 = string.Empty;
                    }
                    string str4 = password;
                    if (password == null)
                    {
                        str4 = string.Empty;
                    }
                    bool flag2 = !string.IsNullOrWhiteSpace(str3) || !string.IsNullOrWhiteSpace(str4);
                    if (!client.Capabilities.HasFlag(MailKit.Net.Smtp.SmtpCapabilities.Authentication))
                    {
                        flag2 = false;
                    }
                    if (flag2)
                    {
                        cancellationToken = new CancellationToken();
                        client.Authenticate(str3, str4, cancellationToken);
                    }
                    token = new CancellationToken();
                    client.Send(message2, token);
                    cancellationToken = new CancellationToken();
                    client.Disconnect(true, cancellationToken);
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(0x3e8, "Mailserver: " + host + " liefert allgemeinen Fehler (s. nächsten Logeintrag) für Nachricht an " + to, false);
                TextLog.AddMessage(exception, false);
                flag = false;
            }
            return flag;
        }

        private static bool sendMail_OldSchool(string from, string to, string subject, string message, List<LinkedResource> linkedResources, string attachmentFileNames, string host, string user, string password, int port, bool isBodyHtml)
        {
            MailMessage message2 = null;
            bool flag = true;
            try
            {
                message2 = new MailMessage();
                message2.To.Add(to);
                message2.From = new MailAddress(from);
                message2.IsBodyHtml = isBodyHtml;
                message2.Subject = subject;
                message2.Body = message;
                if (!string.IsNullOrEmpty(attachmentFileNames))
                {
                    char[] separator = new char[] { ';' };
                    foreach (string str in attachmentFileNames.Split(separator, StringSplitOptions.RemoveEmptyEntries))
                    {
                        try
                        {
                            System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(str.Trim());
                            message2.Attachments.Add(attachment);
                        }
                        catch (Exception exception)
                        {
                            TextLog.AddMessage(0x3e7, "Mail-Attachment-Fehler: " + exception.Message, false);
                        }
                    }
                }
                if (isBodyHtml)
                {
                    AlternateView item = AlternateView.CreateAlternateViewFromString(message, null, "text/html");
                    if (linkedResources != null)
                    {
                        foreach (LinkedResource resource in linkedResources)
                        {
                            item.LinkedResources.Add(resource);
                        }
                    }
                    message2.AlternateViews.Add(item);
                }
                using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(host, port) { Credentials = new NetworkCredential(user, password), EnableSsl = smtpSSL })
                {
                    client.Send(message2);
                }
            }
            catch (System.Net.Mail.SmtpException exception2)
            {
                if (exception2.StatusCode == System.Net.Mail.SmtpStatusCode.GeneralFailure)
                {
                    TextLog.AddMessage(0x3e8, "Mailserver: " + host + " ist nicht erreichbar für Nachricht an " + to, false);
                }
                else
                {
                    TextLog.AddMessage(0x3e8, string.Concat(new object[] { "Mailserver ", host, " liefert Fehlermeldung: ", exception2.StatusCode.ToString(), " für Nachricht an ", to }), false);
                }
                flag = false;
            }
            catch (Exception exception3)
            {
                TextLog.AddMessage(0x3e8, "Mailserver: " + host + " liefert allgemeinen Fehler (s. nächsten Logeintrag) für Nachricht an " + to, false);
                TextLog.AddMessage(exception3, false);
                flag = false;
            }
            if (message2 != null)
            {
                message2.Dispose();
            }
            return flag;
        }

        public static bool sendHtmlMail(string receiversSeparatedBySemikolon, string subject, string message, LinkedResource linkedResource, string attachmentFileNames)
        {
            return sendHtmlMail(null, receiversSeparatedBySemikolon, subject, message, new List<LinkedResource> { linkedResource }, attachmentFileNames);
        }

        public static bool sendHtmlMail(string from, string receiversSeparatedBySemikolon, string subject, string message, LinkedResource linkedResource, string attachmentFileNames)
        {
            return sendHtmlMail(from, receiversSeparatedBySemikolon, subject, message, new List<LinkedResource> { linkedResource }, attachmentFileNames);
        }

        public static bool sendHtmlMail(string from, string receiversSeparatedBySemikolon, string subject, string message, List<LinkedResource> linkedResources, string attachmentFileNames)
        {
            bool flag = true;
            try
            {
                string host = mailSender;
                if (!string.IsNullOrWhiteSpace(from))
                {
                    host = from;
                }
                char[] separator = new char[] { ';' };
                foreach (string str2 in receiversSeparatedBySemikolon.Split(separator).Distinct<string>())
                {
                    if (!string.IsNullOrEmpty(str2))
                    {
                        flag &= sendMail(host, str2, receiversSeparatedBySemikolon, subject, message, linkedResources, attachmentFileNames, smtpServer, smtpUser, smtpPassword, smtpPort, smtpSSL, smtpCheckCertificate, true);
                    }
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(0x3e8, "(sendMail) " + exception.Message, false);
            }
            return flag;
        }

        public static bool sendTextMail(string receiversSeparatedBySemikolon, string subject, string message, string attachmentFileNames = null)
        {
            bool flag = true;
            try
            {
                char[] separator = new char[] { ';' };
                foreach (string str in receiversSeparatedBySemikolon.Split(separator).Distinct<string>())
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        flag &= sendMail(mailSender, str, receiversSeparatedBySemikolon, subject, message, null, attachmentFileNames, smtpServer, smtpUser, smtpPassword, smtpPort, smtpSSL, smtpCheckCertificate, false);
                    }
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(0x3e8, "(sendMail) " + exception.Message, false);
            }
            return flag;
        }

        public static void setCustom(string sender, string server, string user, string password, int port, bool ssl, bool checkCertificate)
        {
            mailSender = sender;
            smtpServer = server;
            smtpUser = user;
            smtpPassword = password;
            smtpPort = port;
            smtpSSL = ssl;
            smtpCheckCertificate = checkCertificate;
        }

        private static bool MySslCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        public enum ServerType
        {
            integrated,
            custom
        }
    }
}
