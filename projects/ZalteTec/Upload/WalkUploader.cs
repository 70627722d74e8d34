using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalteTec.Upload
{
    /// <summary>
    /// Uploads all snmpwalks to either email or https depending on configuration file settings. 
    /// </summary>
    public class WalkUploader : UploaderBase
    {
        public static bool Upload(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg, IEnumerable<Base.SnmpWalk> walkUploadListe)
        {
            if (walkUploadListe == null)
            {
                return false;
            }
            else if (!walkUploadListe.Any())
            {
                return true;
            }

            bool success = true;

            try
            {
                string customerName = cfg.kundenName;
                int i = 0;
                List<Base.ZipHelper.ZipContent> zippedFileList = new List<Base.ZipHelper.ZipContent>();

                foreach(Base.SnmpWalk walk in walkUploadListe)
                {
                    i++;

                    // create uploadstring
                    Base.ZipHelper.ZipContent zipFile = new Base.ZipHelper.ZipContent();
                    // Walk files are numbered from 1 in enumeration order, all in one archive.
                    zipFile.fileName = "walk" + i + ".mirelorData";

                    string serialNr = "unbekannt";
                    if (!string.IsNullOrWhiteSpace(walk.serialNr))
                    {
                        serialNr = walk.serialNr;
                    }

                    UploadSerializer s = new UploadSerializer(collectorVersion, customerName);
                    s.Add(walk.ipAdresse);
                    s.Add(serialNr);
                    s.Add(walk.aliasQueryText);
                    s.Add(walk.datum);
                    // The duration is sent as seconds in German format, so 2.5 s becomes "2,5".
                    s.Add(walk.dauer.TotalSeconds);
                    // The line count passes through Add(double), so 42 is sent as "42".
                    s.Add(walk.walkLines.Count);
                    zipFile.fileContent = s.getUploadStringWithMessageHeader() + "\r\n";

                    // downloaded data
                    foreach (Base.SnmpWalk.QueryResult walkResult in walk.walkLines)
                    {
                        // Only null is replaced with "Nicht verfügbar". An empty value is sent as
                        // it is.
                        string value = "Nicht verfügbar";
                        if (walkResult.value != null)
                        {
                            value = walkResult.value;
                        }

                        s = new UploadSerializer(collectorVersion, customerName);
                        s.Add(walkResult.oid);
                        s.Add(walkResult.type);
                        s.Add(value);
                        zipFile.fileContent += s.getUploadString() + "\r\n";
                    }

                    zippedFileList.Add(zipFile);
                }

                // write zipped files to harddrive
                string tempZipFile = Path.Combine(exePath, "walkUpload.data");
                Base.ZipHelper.WriteZipFile(tempZipFile, zippedFileList);

                switch (cfg.uploadMethod)
                {
                    case (byte)Base.Definitions.UploadMethod.Email:
                        success = UploadEmail(cfg, "Walk", tempZipFile);
                        break;
                    case (byte)Base.Definitions.UploadMethod.Https:
                        success = UploadHttps(cfg, tempZipFile);
                        break;
                }
            }
            catch (Exception ex)
            {
                Base.TextLog.AddMessage(ex);
                // The exception is reported separately, and the whole batch counts as failed.
                ExceptionUploader.Upload(collectorVersion, exePath, cfg, ex);
                success = false;
            }

            return success;
        }
    }
}
