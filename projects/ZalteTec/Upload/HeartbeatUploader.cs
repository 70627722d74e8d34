using Base;
using System;
using System.IO;

namespace ZalteTec.Upload
{
    public class HeartbeatUploader : UploaderBase
    {
        /// <summary>
        /// A null downloadSuccessful means no download was attempted, so istIntranet falls back to
        /// cfg.downloadsPossible.
        /// </summary>
        public static bool Upload(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg, bool? downloadSuccessful)
        {
            bool result = true;

            try
            {
                // Building the content can itself send an exception report if the machine name
                // cannot be read.
                Base.ZipHelper.ZipContent zipFile = createZipContent(collectorVersion, exePath, cfg, downloadSuccessful);
               
                // write zipped files to harddrive
                string tempZipFile = Path.Combine(exePath, "heartbeatUpload.data" );
                Base.ZipHelper.WriteZipFile( tempZipFile, zipFile);
            
                switch(cfg.uploadMethod)
                {
                    case (byte)Base.Definitions.UploadMethod.Email:
                        result = UploadEmail( cfg, "Heartbeat", tempZipFile);
                        break;
                    case (byte)Base.Definitions.UploadMethod.Https:
                        result = UploadHttps( cfg, tempZipFile);
                        break;
                }
            }
            catch( Exception ex)
            {
                Base.TextLog.AddMessage( ex);
                ExceptionUploader.Upload( collectorVersion, exePath, cfg, ex);
                result = false;
            }

            return result;
        }

        private static Base.ZipHelper.ZipContent createZipContent(Version collectorVersion, string exePath, Base.MelveNiaSettings.Content cfg, bool? downloadOfAnyMibSuccessful)
        {
            string customerName = cfg.kundenName;

            // range
            string range = string.Empty;
            // Ranges are joined with "\n", which the serializer turns into "<NL>". For example: "a
            // bis b<NL>c".
            foreach( Base.IpRange ipRange in cfg.ipRanges)
            {
                if( !string.IsNullOrWhiteSpace(range))
                {
                    range += "\n";
                }
                range += ipRange.ipRangeString;
                if( !string.IsNullOrWhiteSpace(ipRange.ipRangeEnd))
                {
                    range += " bis " + ipRange.ipRangeEnd;
                }
            }

            // time
            string scanTimeStr = cfg.scanStunde.ToString("00") + ":" + cfg.scanMinute.ToString("00") + " Uhr";
            // The scan time is zero-padded, so hour 7 and minute 5 give "07:05 Uhr".
            string downloadMethod = Enum.GetName(typeof(Base.Definitions.DownloadMethod), cfg.downloadMethod);

            bool istIntranet = false;

            // Priority order: the download result of this run, then the configured
            // downloadsPossible, then false.
            if (downloadOfAnyMibSuccessful != null)
            {
                istIntranet = downloadOfAnyMibSuccessful.Value;
            }
            else if (cfg.downloadsPossible.HasValue)
            {
                istIntranet = cfg.downloadsPossible.Value;
            }

            // The byte goes through Add(double), so the method is sent as "0" or "1".
            byte datatransport = cfg.uploadMethod;
            string comInfo = string.Empty;
            // Describes the transport path. A blank SMTP server means the built-in default, and a
            // blank proxy is sent as "ohne Proxy".
            switch (cfg.uploadMethod)
            {
                case (byte)Base.Definitions.UploadMethod.Email:
                    if (string.IsNullOrWhiteSpace(cfg.smtpServer))
                    {
                        comInfo = "smtp.strato.de (Mirelor)";
                    }
                    else
                    {
                        comInfo = cfg.smtpServer;
                    }
                    break;
                case (byte)Base.Definitions.UploadMethod.Https:
                    if (string.IsNullOrWhiteSpace(cfg.proxyAddress))
                    {
                        comInfo = "ohne Proxy";
                    }
                    else
                    {
                        comInfo = cfg.proxyAddress;
                    }
                    break;
            }

            // compname
            string compName = string.Empty;

            // If the machine name cannot be read, the failure is reported and the heartbeat still
            // goes out with an empty name.
            try
            {
                compName = System.Environment.MachineName;
            }
            catch (Exception en)
            {
                Base.TextLog.AddMessage(en);
                ExceptionUploader.Upload(collectorVersion, exePath, cfg, en, "MachineName");
            }

            // pc version info
            string pcVersionInfo = GetWindowsVersion();

            // create uploadstring
            Base.ZipHelper.ZipContent zipFile = new Base.ZipHelper.ZipContent();
            zipFile.fileName = "heartbeat.mirelorData";

            UploadSerializer s = new UploadSerializer(collectorVersion, customerName);
            s.Add(compName);
            s.Add(pcVersionInfo);
            s.Add(cfg.istErsteBestellungUnterdrueckt);
            s.Add(range);
            s.Add(scanTimeStr);
            s.Add(datatransport);
            s.Add(comInfo);
            s.Add(cfg.allowExeUpdates);
            s.Add(cfg.allowMibUpdates);
            s.Add(downloadMethod);
            s.Add(istIntranet);
            s.Add(DateTime.Now);
            zipFile.fileContent = s.getUploadStringWithMessageHeader();

            return zipFile;
        }

        /// <summary>
        /// Missing string values show up as "Unknown". A missing UBR counts as 0, for example "...
        /// (Build 19045.0)".
        /// </summary>
        public static string GetWindowsVersion()
        {
            try
            {
                string productName = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "Unknown");
                string displayVersion = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "DisplayVersion", "Unknown");
                string buildNumber = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuild", "Unknown");
                object ubrValue = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "UBR", null);
                // UBR is stored as a DWORD, which the registry API returns boxed as int.
                int ubr = ubrValue != null ? (int)ubrValue : 0;

                return string.Format("{0} {1} (Build {2}.{3})", productName, displayVersion, buildNumber, ubr);
            }
            catch (Exception ex)
            {
                // Returns the error text instead of throwing, so the heartbeat is never blocked by
                // this lookup.
                return ex.Message;
            }
        }

    }
}
