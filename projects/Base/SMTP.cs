/*
 * Sends plain-text and HTML e-mail through MailKit using one set of SMTP settings held in static
 * fields. Reset loads those settings from the branding provider and setCustom overwrites them. One
 * of them should run before a send, since the defaults leave server and sender null. The public
 * send methods split a semicolon-separated receiver list, drop duplicates and blanks, and pass
 * each address separately to sendMail, which builds the MIME message, connects, authenticates when
 * it can and sends. Failures are logged rather than thrown, and the public methods return false
 * when any sendMail call fails.
 */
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
        /// <summary>
        /// Settings read by every public send; they start with these defaults (port 465 with SSL,
        /// certificate checking on) and are replaced all together by Reset or setCustom.
        /// </summary>
        public static string mailSender = null;
        private static string smtpServer = null;
        private static string smtpUser = null;
        private static string smtpPassword = null;
        private static int smtpPort = 465;
        private static bool smtpSSL = true;
        private static bool smtpCheckCertificate = true;

        /// <summary>
        /// Copies every SMTP setting from the provider returned by
        /// ServerSelector.CreateCustomStringsProvider, discarding any values set earlier through
        /// setCustom.
        /// </summary>
        public static void Reset()
        {
            BrandingBase branding = ServerSelector.CreateCustomStringsProvider();
            mailSender = branding.mailSender;
            smtpServer = branding.smtpServer;
            smtpUser = branding.smtpUser;
            smtpPassword = branding.smtpPassword;
            smtpPort = branding.smtpPort;
            smtpSSL = branding.smtpSSL;
            smtpCheckCertificate = branding.smtpCheckCertificate;
        }

        /// <summary>
        /// Sends one message to a single address and reports success. Every exception from
        /// building, connecting, authenticating or sending is caught, logged with the host and
        /// receiver, and turned into false, so callers can go on with the next receiver.
        /// </summary>
        private static bool sendMail(string from, string to, string completeListOfReceivers, string subject, string message, List<LinkedResource> linkedResources, string attachmentFileNames, string host, string user, string password, int port, bool ssl, bool checkCertificate, bool isBodyHtml)
        {
            bool success = true;
            try
            {
                MimeMessage mimeMessage = new MimeMessage();
                // MailboxAddress.Parse throws on a malformed or empty address; that lands in the
                // catch below and fails only this receiver.
                mimeMessage.From.Add(MimeKit.MailboxAddress.Parse(from));
                mimeMessage.To.Add(MimeKit.MailboxAddress.Parse(to));
                mimeMessage.Subject = subject;
                // The plain-text part is always set from the message, so an HTML mail carries the
                // same string as both its text and its HTML alternative.
                BodyBuilder builder = new BodyBuilder {
                    TextBody = message
                };
                if (!string.IsNullOrEmpty(attachmentFileNames))
                {
                    // Attachment names are separated by semicolons and trimmed, e.g. "a.pdf;
                    // b.txt;" yields "a.pdf" and "b.txt". Each file is opened here, so a missing
                    // file throws and fails the whole send.
                    foreach (string attachmentFileName in attachmentFileNames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        builder.Attachments.Add(attachmentFileName.Trim());
                    }
                    // The filename parameter of each attachment is switched to RFC 2047
                    // encoded-word form instead of MimeKit's default, which changes how non-ASCII
                    // file names are written in the header.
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
                    // The single-resource overloads wrap their argument in a list even when it is
                    // null, so null entries are skipped here. The list itself must not be null for
                    // HTML mail.
                    foreach (LinkedResource resource in linkedResources.Where(r => r != null))
                    {
                        builder.LinkedResources.Add(resource.ContentId, resource.ContentStream);
                    }
                }
                // ToMessageBody combines whatever parts were set above: the text alone, or text
                // and HTML as alternatives with the linked resources related to the HTML, with
                // attachments alongside.
                mimeMessage.Body = builder.ToMessageBody();
                using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
                {
                    // Only surrounding whitespace is removed; a null host is passed on unchanged
                    // and makes Connect throw.
                    string trimmedHost = host;
                    if (host != null)
                    {
                        trimmedHost = host.Trim();
                    }
                    if (!checkCertificate)
                    {
                        client.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(SMTP.AcceptAnyCertificate);
                    }
                    // The two standard submission ports pick their TLS mode directly, whatever the
                    // ssl flag says: 587 upgrades with STARTTLS and 465 starts with TLS. On any
                    // other port, e.g. 25 with ssl false, the flag chooses between TLS on connect
                    // and STARTTLS when the server offers it.
                    if (port == 587)
                    {
                        client.Connect(trimmedHost, port, SecureSocketOptions.StartTls);
                    }
                    else if (port == 465)
                    {
                        client.Connect(trimmedHost, port, SecureSocketOptions.SslOnConnect);
                    }
                    else
                    {
                        client.Connect(trimmedHost, port, ssl);
                    }
                    // A null user or password becomes an empty string, so the checks below and
                    // Authenticate never see null.
                    string trimmedUser = user;
                    if (user != null)
                    {
                        trimmedUser = user.Trim();
                    }
                    else
                    {
                        trimmedUser = string.Empty;
                    }
                    string passwordOrEmpty = password;
                    if (password == null)
                    {
                        passwordOrEmpty = string.Empty;
                    }
                    // Authentication is attempted when either value has visible characters, e.g. a
                    // user name with an empty password still authenticates.
                    bool authenticate = !string.IsNullOrWhiteSpace(trimmedUser) || !string.IsNullOrWhiteSpace(passwordOrEmpty);
                    // Capabilities are only known after Connect, so this check must follow it. A
                    // server that does not advertise AUTH is used without logging in, even when
                    // credentials are set.
                    if (!client.Capabilities.HasFlag(MailKit.Net.Smtp.SmtpCapabilities.Authentication))
                    {
                        authenticate = false;
                    }
                    if (authenticate)
                    {
                        client.Authenticate(trimmedUser, passwordOrEmpty);
                    }
                    client.Send(mimeMessage);
                    // Disconnect(true) sends QUIT before the using block disposes the client.
                    client.Disconnect(true);
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(1000, "Mailserver: " + host + " liefert allgemeinen Fehler (s. nächsten Logeintrag) für Nachricht an " + to, false);
                TextLog.AddMessage(exception, false);
                success = false;
            }
            return success;
        }

        private static bool sendMail_OldSchool(string from, string to, string subject, string message, List<LinkedResource> linkedResources, string attachmentFileNames, string host, string user, string password, int port, bool isBodyHtml)
        {
            MailMessage mailMessage = null;
            bool success = true;
            try
            {
                mailMessage = new MailMessage();
                mailMessage.To.Add(to);
                mailMessage.From = new MailAddress(from);
                mailMessage.IsBodyHtml = isBodyHtml;
                mailMessage.Subject = subject;
                mailMessage.Body = message;
                if (!string.IsNullOrEmpty(attachmentFileNames))
                {
                    foreach (string attachmentFileName in attachmentFileNames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        try
                        {
                            System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(attachmentFileName.Trim());
                            mailMessage.Attachments.Add(attachment);
                        }
                        catch (Exception exception)
                        {
                            TextLog.AddMessage(999, "Mail-Attachment-Fehler: " + exception.Message, false);
                        }
                    }
                }
                if (isBodyHtml)
                {
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(message, null, "text/html");
                    if (linkedResources != null)
                    {
                        foreach (LinkedResource resource in linkedResources)
                        {
                            htmlView.LinkedResources.Add(resource);
                        }
                    }
                    mailMessage.AlternateViews.Add(htmlView);
                }
                using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(host, port) { Credentials = new NetworkCredential(user, password), EnableSsl = smtpSSL })
                {
                    client.Send(mailMessage);
                }
            }
            catch (System.Net.Mail.SmtpException smtpException)
            {
                if (smtpException.StatusCode == System.Net.Mail.SmtpStatusCode.GeneralFailure)
                {
                    TextLog.AddMessage(1000, "Mailserver: " + host + " ist nicht erreichbar für Nachricht an " + to, false);
                }
                else
                {
                    TextLog.AddMessage(1000, string.Concat(new object[] { "Mailserver ", host, " liefert Fehlermeldung: ", smtpException.StatusCode.ToString(), " für Nachricht an ", to }), false);
                }
                success = false;
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(1000, "Mailserver: " + host + " liefert allgemeinen Fehler (s. nächsten Logeintrag) für Nachricht an " + to, false);
                TextLog.AddMessage(exception, false);
                success = false;
            }
            if (mailMessage != null)
            {
                mailMessage.Dispose();
            }
            return success;
        }

        /// <summary>
        /// Sends from the configured sender. The single resource is wrapped in a list, and null is
        /// accepted because that list is filtered later.
        /// </summary>
        public static bool sendHtmlMail(string receiversSeparatedBySemikolon, string subject, string message, LinkedResource linkedResource, string attachmentFileNames)
        {
            return sendHtmlMail(null, receiversSeparatedBySemikolon, subject, message, new List<LinkedResource> { linkedResource }, attachmentFileNames);
        }

        /// <summary>
        /// Same as the list overload with one linked resource; a blank from falls back to the
        /// configured sender.
        /// </summary>
        public static bool sendHtmlMail(string from, string receiversSeparatedBySemikolon, string subject, string message, LinkedResource linkedResource, string attachmentFileNames)
        {
            return sendHtmlMail(from, receiversSeparatedBySemikolon, subject, message, new List<LinkedResource> { linkedResource }, attachmentFileNames);
        }

        /// <summary>
        /// Sends one HTML mail per distinct receiver with the current static settings. Results are
        /// combined so that one failed receiver makes the result false while the other receivers
        /// are still tried.
        /// </summary>
        public static bool sendHtmlMail(string from, string receiversSeparatedBySemikolon, string subject, string message, List<LinkedResource> linkedResources, string attachmentFileNames)
        {
            bool success = true;
            try
            {
                // A from that is null, empty or whitespace is replaced by the configured
                // mailSender.
                string sender = mailSender;
                if (!string.IsNullOrWhiteSpace(from))
                {
                    sender = from;
                }
                // Duplicates are removed by exact string comparison, so " a" and "a" count as
                // different receivers. For example, "a;b;a;" gives a, b and an empty entry after
                // Distinct; the empty one is skipped, so two mails go out.
                foreach (string receiver in receiversSeparatedBySemikolon.Split(';').Distinct<string>())
                {
                    if (!string.IsNullOrEmpty(receiver))
                    {
                        success &= sendMail(sender, receiver, receiversSeparatedBySemikolon, subject, message, linkedResources, attachmentFileNames, smtpServer, smtpUser, smtpPassword, smtpPort, smtpSSL, smtpCheckCertificate, true);
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches exceptions raised outside sendMail, such as from splitting the receiver
                // list, and logs only their message.
                TextLog.AddMessage(1000, "(sendMail) " + exception.Message, false);
            }
            return success;
        }

        /// <summary>
        /// Plain-text counterpart of sendHtmlMail. It always uses the configured sender, passes no
        /// linked resources, and splits receivers and combines results the same way.
        /// </summary>
        public static bool sendTextMail(string receiversSeparatedBySemikolon, string subject, string message, string attachmentFileNames = null)
        {
            bool success = true;
            try
            {
                foreach (string receiver in receiversSeparatedBySemikolon.Split(';').Distinct<string>())
                {
                    if (!string.IsNullOrEmpty(receiver))
                    {
                        success &= sendMail(mailSender, receiver, receiversSeparatedBySemikolon, subject, message, null, attachmentFileNames, smtpServer, smtpUser, smtpPassword, smtpPort, smtpSSL, smtpCheckCertificate, false);
                    }
                }
            }
            catch (Exception exception)
            {
                TextLog.AddMessage(1000, "(sendMail) " + exception.Message, false);
            }
            return success;
        }

        /// <summary>
        /// Replaces all settings at once with the caller's values; they stay in effect for every
        /// later send until Reset or another setCustom call.
        /// </summary>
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

        private static bool AcceptAnyCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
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
