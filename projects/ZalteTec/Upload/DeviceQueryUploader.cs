using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalteTec.Upload
{
    /// <summary>
    /// Uploads all device data to either email or https depending on configuration file settings. 
    /// </summary>
    public class DeviceQueryUploader : UploaderBase
    {
        /// <summary>
        /// Sends a single device result as deviceQueryUpload.mirelorData. When uploadMethod is
        /// neither 0 nor 1, nothing is sent and true is returned.
        /// </summary>
        public static bool Upload(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg, Base.DeviceQueryUpload deviceQueryUpload)
        {
            bool success = true;
            
            try
            {
                string customerName = cfg.kundenName;
                Base.ZipHelper.ZipContent zipFile = createZipContent(collectorVersion, customerName, deviceQueryUpload, "deviceQueryUpload.mirelorData");
                                
                // write zipped files to harddrive
                string tempZipFile = Path.Combine(exePath, "deviceQueryUpload.data");
                // The temp file name is shared by the single and cumulative uploads, and each call
                // overwrites it.
                Base.ZipHelper.WriteZipFile(tempZipFile, zipFile);
                
                switch(cfg.uploadMethod)
                {
                    case (byte)Base.Definitions.UploadMethod.Email:
                        success = UploadEmail(cfg, "DeviceQueryResult", tempZipFile);
                        break;
                    case (byte)Base.Definitions.UploadMethod.Https:
                        success = UploadHttps(cfg, tempZipFile);
                        break;
                }
            }
            catch (Exception ex)
            {
                Base.TextLog.AddMessage(ex);
                // Besides being logged, the exception is sent to the server. The caller only ever
                // sees false, never the exception.
                ExceptionUploader.Upload(collectorVersion, exePath, cfg, ex);
                success = false;
            }

            return success;
        }


        /// <summary>
        /// cumulative result of upload method
        /// </summary>
        public static bool Upload(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg, IEnumerable<Base.DeviceQueryUpload> deviceQueryUploadListe)
        {
            // A null list counts as a failure. An empty list counts as success, so nothing is sent
            // and an empty queue is not reported as failed.
            if(deviceQueryUploadListe == null)
            {
                return false;
            }
            else if(!deviceQueryUploadListe.Any())
            {
                return true;
            }

            bool success = true;

            try
            {
                string customerName = cfg.kundenName;
                int i = 0;
                List<Base.ZipHelper.ZipContent> zippedFileList = new List<Base.ZipHelper.ZipContent>();

                // Entries are numbered from 1 in enumeration order, so three results become
                // deviceQueryUpload1 to deviceQueryUpload3 in one archive.
                foreach(Base.DeviceQueryUpload deviceQueryUpload in deviceQueryUploadListe)
                {
                    i++;
                    string uploadFileName = "deviceQueryUpload" + i + ".mirelorData";
                    Base.ZipHelper.ZipContent zipContent = createZipContent(collectorVersion, customerName, deviceQueryUpload, uploadFileName);
                    zippedFileList.Add(zipContent);
                }

                // write zipped files to harddrive
                string tempZipFile = Path.Combine(exePath, "deviceQueryUpload.data");
                Base.ZipHelper.WriteZipFile(tempZipFile, zippedFileList);

                switch(cfg.uploadMethod)
                {
                    case (byte)Base.Definitions.UploadMethod.Email:
                        success = UploadEmail(cfg, "DeviceQueryResult", tempZipFile);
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

        private static Base.ZipHelper.ZipContent createZipContent(Version collectorVersion, string customerName, Base.DeviceQueryUpload deviceQueryUpload, string fileName)
        {
            Base.ZipHelper.ZipContent zipFile = new Base.ZipHelper.ZipContent();
            zipFile.fileName = fileName;

            // A blank serial number is sent as "unbekannt", so this column is never empty.
            string serialNr = "unbekannt";
            if (!string.IsNullOrWhiteSpace(deviceQueryUpload.serialNr))
            {
                serialNr = deviceQueryUpload.serialNr;
            }

            UploadSerializer s = new UploadSerializer(collectorVersion, customerName);
            s.Add(deviceQueryUpload.ipAddress);
            s.Add(serialNr);
            s.Add(deviceQueryUpload.mibDeviceIdentifier);
            s.Add(deviceQueryUpload.mibFileDatumStr);
            s.Add(deviceQueryUpload.aliasQueryText);
            s.Add(deviceQueryUpload.abfrageDatum);
            // The first line holds the three header fields followed by the device fields. Each
            // value result then gets its own CRLF-terminated line.
            zipFile.fileContent = s.getUploadStringWithMessageHeader() + "\r\n";

            // downloaded data
            foreach (Base.ValueQueryUpload valueQueryResult in deviceQueryUpload.valueQueryResultListe)
            {
                // A fresh serializer is used for each line. getUploadString leaves out the header,
                // so value lines carry only their own fields.
                s = new UploadSerializer(collectorVersion, customerName);

                // result
                s.Add(valueQueryResult.erhaltenerWert);

                // configfile
                s.Add(valueQueryResult.wertName);
                // Fields are positional. Enums are sent as their numeric value, and inserting or
                // reordering a field shifts every later column.
                s.Add(valueQueryResult.abfrageMethode);
                s.Add(valueQueryResult.wertTyp);
                s.Add(valueQueryResult.searchStr1);
                s.Add(valueQueryResult.searchStrFoundAction1);
                s.Add(valueQueryResult.searchStr2);
                s.Add(valueQueryResult.searchStrFoundAction2);
                s.Add(valueQueryResult.searchStr3);
                s.Add(valueQueryResult.searchStrFoundAction3);
                s.Add(valueQueryResult.stdSchwellwert);
                s.Add(valueQueryResult.stdFuerSwReports);
                s.Add(valueQueryResult.stdFuerFarbReports);
                s.Add(valueQueryResult.stdReportFaktor);
                s.Add(valueQueryResult.bestNr);
                s.Add(valueQueryResult.artikelNr);
                s.Add(valueQueryResult.kapazitaet);
                s.Add(valueQueryResult.istUnsichtbar);
                s.Add(valueQueryResult.istBestellungDeaktiviert);

                s.Add(valueQueryResult.exceptionMessage);

                zipFile.fileContent += s.getUploadString() + "\r\n";
            }

            return zipFile;
        }
    }
}
