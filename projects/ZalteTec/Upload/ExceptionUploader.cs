using System;
using System.IO;

namespace ZalteTec.Upload
{
    /// <summary>
    /// Sends an exception report. Its catch block only logs and never calls back into this class,
    /// while the other uploaders call it from their catch blocks.
    /// </summary>
    public class ExceptionUploader : UploaderBase
    {
        public static bool Upload(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg, Exception exception, string hint = null)
        {
            // Can be reached before the configuration is loaded. In that case the error is only
            // logged locally.
            if(cfg == null)
            {
                Base.TextLog.AddMessage(new Exception("Konfiguration noch nicht eingelesen!"), "ExceptionUploader.Upload");
                return false;
            }

            bool success = true;

            try
            {
                string customerName = cfg.kundenName;
                
                // A blank customer name ends in the catch below, which only logs the error.
                if(string.IsNullOrWhiteSpace(customerName))
                {
                    throw new Exception("Kundenname nicht angegeben, Upload der Exception nicht möglich");
                }

                Base.ZipHelper.ZipContent zipFile = createZipContent(collectorVersion, customerName, exception, hint);

                // write zipped files to harddrive
                string tempZipFile = Path.Combine(exePath, "exceptionUpload.data");
                Base.ZipHelper.WriteZipFile(tempZipFile, zipFile);
                
                switch(cfg.uploadMethod)
                {
                    case (byte)Base.Definitions.UploadMethod.Email:
                        success = UploadEmail(cfg, "Exception", tempZipFile);
                        break;
                    case (byte)Base.Definitions.UploadMethod.Https:
                        success = UploadHttps(cfg, tempZipFile);
                        break;
                }
            }
            catch (Exception ex)
            {
                Base.TextLog.AddMessage(ex);
                success = false;
            }

            return success;
        }

        private static Base.ZipHelper.ZipContent createZipContent(Version collectorVersion, string customerName, Exception exception, string hint)
        {
            Base.ZipHelper.ZipContent zipFile = new Base.ZipHelper.ZipContent();
            zipFile.fileName = "exception.mirelorData";

            UploadSerializer s = new UploadSerializer(collectorVersion, customerName);
            // Local time of the report, formatted with the serializer's German culture.
            s.Add(DateTime.Now);
            s.Add(exception.Message);
            s.Add(exception.StackTrace);
            s.Add(hint);
            zipFile.fileContent = s.getUploadStringWithMessageHeader();

            return zipFile;
        }
    }
}
