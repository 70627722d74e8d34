using System;

namespace ZalteTec.Upload
{
    public class UploaderBase
    {
        /// <summary>
        /// Rebuilt on every send, so the target addresses follow whatever ServerSelector currently
        /// returns.
        /// </summary>
        private static Base.BrandingBase urls;

        protected static bool UploadEmail(Base.MelveNiaSettings.Content cfg, string emailSubject, string attachmentFileName)
        {
            urls = Base.ServerSelector.CreateCustomStringsProvider();
            bool success = true;

            // The mail has an empty body. The zipped temp file is the attachment, and the subject
            // names the kind of upload.
            if (!Base.SMTP.sendTextMail(urls.emailUploadAddress, emailSubject, string.Empty, attachmentFileName))
            {
                success = false;
                Base.TextLog.AddMessage(500, "Upload der Daten (" + emailSubject + ") für Kunde " + cfg.kundenName + " fehlgeschlagen.");
            }

            return success;
        }

        protected static bool UploadHttps(Base.MelveNiaSettings.Content cfg, string tempZipFile)
        {
            urls = Base.ServerSelector.CreateCustomStringsProvider();
            bool success = true;

            byte? httpsResult = Base.Https.UploadFile(tempZipFile, urls.httpsFileUploadUrl,
                cfg.proxyAddress, cfg.proxyUser, cfg.proxyPassword);
            
            // null means no usable answer came back and 0 means the upload was accepted. Any other
            // byte is logged by its HttpUploadReturnValues name.
            if (httpsResult == null)
            {
                success = false;
                Base.TextLog.AddMessage(500, "Upload der Daten für Kunde " + cfg.kundenName + " fehlgeschlagen.");
            }
            else if (httpsResult != 0)
            {
                success = false;
                Base.TextLog.AddMessage(500, "Upload der Daten für Kunde " + cfg.kundenName + " fehlgeschlagen. " + 
                    "Antwort: " + Enum.GetName(typeof(Base.Definitions.HttpUploadReturnValues), httpsResult.Value));
            }

            return success;
        }
    }
}
