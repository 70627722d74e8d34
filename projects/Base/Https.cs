using System;
using System.IO;
using System.Net;

namespace Base
{
    /// <summary>
    /// Downloads from the update server and uploads to the upload server over HTTPS, through the
    /// proxy when one is set.
    /// </summary>
    public class Https
    {
        private static WebClient createClient(string user, string password, string proxyAddress, string proxyUser, string proxyPassword)
        {
            WebClient client = new WebClient();
            // Any non-null user, even an empty one, sets credentials.
            if (user != null)
                client.Credentials = new NetworkCredential(user, password);
            // Without a proxy address the client keeps WebClient's default proxy.
            if (!string.IsNullOrWhiteSpace(proxyAddress))
            {
                WebProxy proxy = new WebProxy(proxyAddress);
                // The proxy gets credentials only when a proxy user is given.
                if (!string.IsNullOrWhiteSpace(proxyUser))
                    proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
                client.Proxy = proxy;
            }
            return client;
        }

        /// <summary>
        /// The file's text; null when it fails.
        /// </summary>
        public static string DownloadString(string url, string user, string password, string proxyAddress, string proxyUser, string proxyPassword)
        {
            try
            {
                using (WebClient client = createClient(user, password, proxyAddress, proxyUser, proxyPassword))
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, "Https.DownloadString " + url);
                return null;
            }
        }

        public static bool DownloadFile(string url, string folder, string user, string password)
        {
            // Same download without a proxy.
            return DownloadFile(url, folder, user, password, null, null, null);
        }

        /// <summary>
        /// Saves the file under its own name in folder; true when saved.
        /// </summary>
        public static bool DownloadFile(string url, string folder, string user, string password, string proxyAddress, string proxyUser, string proxyPassword)
        {
            try
            {
                // Creates missing parent folders too, and does nothing when the folder already
                // exists.
                Directory.CreateDirectory(folder);
                using (WebClient client = createClient(user, password, proxyAddress, proxyUser, proxyPassword))
                {
                    client.DownloadFile(url, Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath)));
                }
                return true;
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, "Https.DownloadFile " + url);
                return false;
            }
        }

        /// <summary>
        /// Sends the file; the server answers a Definitions.HttpUploadReturnValues code (0 accepted).
        /// Null when no usable answer came.
        /// </summary>
        public static byte? UploadFile(string fileName, string url, string proxyAddress, string proxyUser, string proxyPassword)
        {
            try
            {
                using (WebClient client = createClient(null, null, proxyAddress, proxyUser, proxyPassword))
                {
                    // Trimmed so a trailing line break still parses. Text that isn't a number from
                    // 0 to 255 is logged and gives null.
                    string answer = System.Text.Encoding.UTF8.GetString(client.UploadFile(url, fileName)).Trim();
                    byte code;
                    if (byte.TryParse(answer, out code))
                        return code;
                    TextLog.AddMessage(500, "Https.UploadFile " + url + ": unerwartete Antwort " + answer);
                }
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, "Https.UploadFile " + url);
            }
            return null;
        }
    }
}
