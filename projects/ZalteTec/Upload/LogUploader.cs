using System;
using System.IO;

namespace ZalteTec.Upload
{
    public class LogUploader : UploaderBase
    {
        /// <summary>
        /// Sends the whole text log. When uploadMethod is neither 0 nor 1, nothing is sent and true
        /// is returned.
        /// </summary>
        public static bool Upload(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg)
        {
            bool success = true;

            try
            {
                string customerName = cfg.kundenName;
                // The entire log goes into one field. Its tabs and newlines become "<TAB>" and
                // "<NL>".
                string logContent = Base.TextLog.getLogContent();

                Base.ZipHelper.ZipContent zipFile = createZipContent(collectorVersion, customerName, logContent, "logUpload.mirelorData");

                // write zipped files to harddrive
                string tempZipFile = Path.Combine(exePath, "logUpload.data");
                Base.ZipHelper.WriteZipFile(tempZipFile, zipFile);
                
                switch(cfg.uploadMethod)
                {
                    case (byte)Base.Definitions.UploadMethod.Email:
                        success = UploadEmail(cfg, "Log", tempZipFile);
                        break;
                    case (byte)Base.Definitions.UploadMethod.Https:
                        success = UploadHttps(cfg, tempZipFile);
                        break;
                }
            }
            catch (Exception ex)
            {
                Base.TextLog.AddMessage(ex);
                ExceptionUploader.Upload(collectorVersion, exePath, cfg, ex);
                success = false;
            }

            return success;
        }

        private static Base.ZipHelper.ZipContent createZipContent(Version collectorVersion, string customerName, string logContent, string fileName)
        {
            Base.ZipHelper.ZipContent zipFile = new Base.ZipHelper.ZipContent();
            zipFile.fileName = fileName;

            UploadSerializer s = new UploadSerializer(collectorVersion, customerName);
            // Send time in local time, formatted with German culture, followed by the log field.
            s.Add(DateTime.Now);
            s.Add(logContent);
            zipFile.fileContent = s.getUploadStringWithMessageHeader();

            return zipFile;
        }
    }
}
