using System;
using System.IO;
using System.Net;

namespace Base
{
    /// <summary>
    /// Downloads from the update server over FTP.
    /// </summary>
    public class Ftp
    {
        /// <summary>
        /// The file's text; null when it fails.
        /// </summary>
        public static string DownloadString(string url, string user, string password)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(user, password);
                    return client.DownloadString(url);
                }
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, "Ftp.DownloadString " + url);
                return null;
            }
        }

        /// <summary>
        /// Saves the file under its own name in folder; true when saved.
        /// </summary>
        public static bool DownloadFile(string url, string folder, string user, string password)
        {
            try
            {
                Directory.CreateDirectory(folder);
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(user, password);
                    client.DownloadFile(url, Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath)));
                }
                return true;
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, "Ftp.DownloadFile " + url);
                return false;
            }
        }
    }
}
