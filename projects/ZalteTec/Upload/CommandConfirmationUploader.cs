using System;
using System.IO;

namespace ZalteTec.Upload
{
    /// <summary>
    /// Confirms to the server that a command was executed, identified by its GUID.
    /// </summary>
    public class CommandConfirmationUploader : UploaderBase
    {
        /// <summary>
        /// Sends one confirmation, overwriting the fixed temp file each time. When uploadMethod is
        /// neither 0 nor 1, nothing is sent and true is returned.
        /// </summary>
        public static bool Upload(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg, string executedCommand, string commandGuid)
        {
            bool success = true;

            try
            {
                Base.ZipHelper.ZipContent zipFile = createZipContent(collectorVersion, cfg, executedCommand, commandGuid);

                // write zipped files to harddrive
                string tempZipFile = Path.Combine(exePath, "commandconfirmationUpload.data");
                Base.ZipHelper.WriteZipFile(tempZipFile, zipFile);

                switch(cfg.uploadMethod)
                {
                    case (byte)Base.Definitions.UploadMethod.Email:
                        success = UploadEmail(cfg, "CommandConfirmation", tempZipFile);
                        break;
                    case (byte)Base.Definitions.UploadMethod.Https:
                        success = UploadHttps(cfg, tempZipFile);
                        break;
                }
            }
            catch (Exception ex)
            {
                Base.TextLog.AddMessage(ex);
                // A failure is reported as an exception upload. The confirmation itself is not
                // retried here.
                ExceptionUploader.Upload(collectorVersion, exePath, cfg, ex);
                success = false;
            }

            return success;
        }

        private static Base.ZipHelper.ZipContent createZipContent(Version collectorVersion, Base.MelveNiaSettings.Content cfg, string executedCommand, string commandGuid)
        {
            string customerName = cfg.kundenName;
            Base.ZipHelper.ZipContent zipFile = new Base.ZipHelper.ZipContent();
            zipFile.fileName = "commandconfirmation.mirelorData";

            UploadSerializer s = new UploadSerializer(collectorVersion, customerName);
            // Confirmation time in local time, formatted with German culture.
            s.Add(DateTime.Now);
            s.Add(executedCommand);
            s.Add(commandGuid);
            zipFile.fileContent = s.getUploadStringWithMessageHeader();

            return zipFile;
        }
    }
}
