/*
 * Scrapes one value from a device's web page: it downloads the page, cuts out the text between a
 * start and an end marker, and reports it in an SnmpQueryResult like the SNMP reads do. getValue
 * first requests the bare host so the CookieAwareWebClient can collect cookies before the real
 * page is fetched. If the start marker is missing, it logs in with a raw HTTP POST through
 * SocketSendReceive, takes the cookie and redirect target from the reply, and fetches again
 * through HttpGet. Line breaks are removed from the page and the markers alike, so markers can
 * match across lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;


namespace Base
{
    class HTMLParser
    {
        public static SnmpQueryResult getValue(string url, string userName, string password, string searchStr, string searchStrEnd)
        {
            SnmpQueryResult sqp = new SnmpQueryResult();
            CookieAwareWebClient w = new CookieAwareWebClient();
            // The markers lose CR and LF just as the page does below, so both are compared on the
            // same line-free text.
            searchStr = searchStr.Replace("\r", "");
            searchStr = searchStr.Replace("\n", "");
            searchStrEnd = searchStrEnd.Replace("\r", "");
            searchStrEnd = searchStrEnd.Replace("\n", "");
            string baseUrl = null;
            string host = null;
            try
            {
                //evtl. optional userName und Passwort setzen
                w.Credentials = new System.Net.NetworkCredential(userName, password);
                baseUrl = url;
                bool httpExists = false;
                if (baseUrl.IndexOf("http://") == 0)
                {
                    baseUrl = baseUrl.Substring(7);
                    httpExists = true;
                }
                int indexOfEnd = baseUrl.IndexOf('/');
                if (indexOfEnd > 0) //sonst -1
                    baseUrl = baseUrl.Remove(indexOfEnd);
                host = baseUrl;
                if (httpExists) baseUrl = "http://" + baseUrl;
                // Any failure of this priming request is ignored, and the page read below runs
                // regardless.
                w.DownloadString(baseUrl); //damit gesetzt wird
            }
            catch (Exception)
            {
            }
            try
            {
                //aktuellen Wert auslesen
                string s = w.DownloadString(url);
                s = s.Replace("\r", "");
                s = s.Replace("\n", "");
                // A missing start marker is taken to mean the page needs a login first.
                if (!s.Contains(searchStr))
                {
                    string data = "user_name=&login_mode=user&lang=4";
                    string path = "/login.cgi";
                    // The POST is written by hand with a fixed form body and its UTF-8 byte count
                    // as Content-Length, and is sent to port 80 of the host.
                    string reqPost = "POST " + path + " HTTP/1.1\r\nContent-Type: application/x-www-form-urlencoded\r\nHost: " + host + ":80" + "\r\nContent-Length: " + System.Text.Encoding.UTF8.GetByteCount(data) + "\r\n\r\n" + data;
                    string response = SocketSendReceive(host, reqPost);
                    string cookie = "";
                    if (response != null)
                    {
                        // The reply is split on '\n' only, so each header line keeps its '\r'.
                        // Lines are matched with Contains, the last Set-Cookie and Location lines
                        // win, and each value is cut at a fixed offset from the line start, which
                        // assumes the header name begins the line and is followed by one space.
                        string[] lines = response.Split('\n');
                        foreach (string line in lines)
                        {
                            if (line.Contains("Set-Cookie:"))
                            {
                                cookie = line.Substring(12);
                            }
                            if (line.Contains("Location:"))
                            {
                                path = line.Substring(10);
                            }
                        }
                    }
                    // Without a Location header, the login path itself is fetched. If HttpGet
                    // fails it returns null, and the Replace below then throws into the catch,
                    // giving "Nicht auslesbar" with the exception.
                    s = HttpGet(baseUrl, path, cookie);
                    s = s.Replace("\r", "");
                    s = s.Replace("\n", "");
                }
                int beginStart = s.IndexOf(searchStr);
                // A marker still missing after the login gives "Nicht auslesbar" without an
                // exception.
                if (beginStart == -1)
                {
                    sqp.value = "Nicht auslesbar";
                    return sqp;
                }
                // Example: the page "<td>Toner:</td><td>75%</td>" with start "Toner:</td><td>" and
                // end "</td>" yields "75%".
                int startPos = beginStart + searchStr.Length;
                string subString = s.Substring(startPos);
                int endPos = subString.IndexOf(searchStrEnd);
                // If the end marker is empty or missing, the rest of the page is returned.
                if (searchStrEnd.Length > 0 && endPos >= 0)
                    subString = subString.Remove(endPos);
                sqp.value = subString;
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex);
                sqp.value = "Nicht auslesbar";
                sqp.exception = ex;
            }
            return sqp;
        }

        /// <summary>
        /// Builds a new request with its own cookie container on each call, so no cookies from the
        /// WebClient are reused, and resolves page relative to baseUrl.
        /// </summary>
        public static string HttpGet(string baseUrl, string page, string cookie)
        {
            try
            {
                HttpWebRequest client;
                client = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(baseUrl), page));
                client.Accept = "image/gif, image/jpeg, image/pjpeg, application/x-ms-application, application/vnd.ms-xpsdocument, application/xaml+xml, application/x-ms-xbap, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
                client.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0; SLCC1; .NET CLR 2.0.50727; OfficeLiveConnector.1.3; OfficeLivePatch.0.0; .NET CLR 3.5.30729; .NET CLR 3.0.30618));Accept-Language:de";
                client.Headers.Add("Accept-Language:de-DE");
                client.KeepAlive = true;
                client.CookieContainer = new CookieContainer();
                // A cookie is sent only when the string splits on '=' into exactly two parts:
                // "sid=abc" sends sid with value abc, while "sid=abc; path=/" or an empty string
                // sends none.
                string[] cookieSplit = cookie.Split('=');
                if (cookieSplit.Length == 2)
                {
                    string cookieName = cookieSplit[0];
                    string cookieValue = cookieSplit[1];
                    Cookie c = new Cookie(cookieName, cookieValue);
                    client.CookieContainer.Add(new Uri(baseUrl), c);
                }
                using (WebResponse response = client.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    // Returns the trimmed body; any error is logged and gives null.
                    return sr.ReadToEnd().Trim();
                }
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex);
                return null;
            }
        }

        /// <summary>
        /// The host must be an IP address literal: IPAddress.Parse throws on a host name, which is
        /// logged and gives null.
        /// </summary>
        private static string SocketSendReceive(string host, string request)
        {
            try
            {
                Socket s = new Socket(new System.Net.IPEndPoint(IPAddress.Parse(host), 80).AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(host, 80);

                if (s == null) return null;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(request);
                s.Send(bytes, bytes.Length, SocketFlags.None);
                int bytesRec = 0;
                string result = "";
                byte[] recv = new byte[256];
                // Reads until the server closes the connection or sends nothing for 5 seconds (a
                // connection kept alive); bytes are read as ASCII.
                do
                {
                    bytesRec = s.Poll(5000000, SelectMode.SelectRead) ? s.Receive(recv, recv.Length, SocketFlags.None) : 0;
                    // ASCII decoding turns every byte above 127 into '?'.
                    result += Encoding.ASCII.GetString(recv, 0, bytesRec);
                }
                while (bytesRec > 0);
                s.Close();
                return result;
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex);
                return null;
            }
        }
    }
}
