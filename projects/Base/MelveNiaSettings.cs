/*
 * Saves and loads a customer's settings as Content serialized to XML and encrypted with Rijndael.
 * Both directions pass the same two LicenceManager fields as key and IV, so a file only reads back
 * while these stay unchanged. Errors are logged through TextLog and reported rather than thrown.
 * writeSettings returns the exception, or null on success. readSettings returns a Content whose
 * exception field holds the error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Base
{
    public class MelveNiaSettings
    {
        public class Content
        {
            public string kundenName;
            public byte uploadMethod;

            public string smtpMailSender;
            public string smtpServer;
            public string smtpUser;
            public string smtpPassword;
            public int smtpPort;
            public bool smtpSSL = true;
            public bool smtpCheckCertificate = true;

            public string proxyAddress;
            public string proxyUser;
            public string proxyPassword;

            public bool istErsteBestellungUnterdrueckt;

            /// <summary>
            /// Initialized so that a new Content serializes an empty list and readSettings can
            /// iterate it.
            /// </summary>
            public List<IpRange> ipRanges = new List<IpRange>();

            /// <summary>
            /// XmlSerializer keeps initializer values for elements missing from the file, so these
            /// defaults of 10 and 0 apply to files that lack them.
            /// </summary>
            public int scanStunde = 10;
            public int scanMinute = 0;

            public string snmpGetCommunityString;

            public bool allowExeUpdates = true;
            public bool allowMibUpdates = true;

            public byte downloadMethod = (byte)Definitions.DownloadMethod.Https;   //0 - ftp, 1 - https
            public bool? downloadsPossible = null;

            /// <summary>
            /// Set only by readSettings to report a load failure, and never written to the file.
            /// </summary>
            [XmlIgnore]
            public Exception exception = null;
        }



        public static Exception writeSettings(string fileName, Content content)
        {
            FileStream fStream = null;
            CryptoStream cout = null;

            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(MelveNiaSettings.Content));
                fStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                Rijndael rijndael = Rijndael.Create();
                // The first LicenceManager array is the key and the second the IV, in
                // CreateEncryptor's parameter order; readSettings must pass the same pair to
                // CreateDecryptor.
                cout = new CryptoStream(fStream, rijndael.CreateEncryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8), CryptoStreamMode.Write);

                // XML passes through the CryptoStream, so the file on disk holds only ciphertext.
                ser.Serialize(cout, content);

                fStream.Flush();
                cout.Flush();
                rijndael.Clear();
                cout.Close();
                fStream.Close();

                return null;
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, false);
                return exc;
            }
            finally
            {
                // Closed here as well so the file handle is released when serialization or
                // encryption throws.
                if (fStream != null) fStream.Close();
            }
        }






        public static Content readSettings(string fileName)
        {
            FileStream fStream = null;
            CryptoStream cin = null;
            Content retval = null;

            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(Content));
                fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                fStream.Position = 0;
                Rijndael rijndael = Rijndael.Create();
                cin = new CryptoStream(fStream, rijndael.CreateDecryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8), CryptoStreamMode.Read);
                retval = (MelveNiaSettings.Content)ser.Deserialize(cin);
                rijndael.Clear();
                cin.Close();

                // Each deserialized IpRange gets init() before use.
                foreach (IpRange range in retval.ipRanges)
                {
                    range.init();
                }
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, false);
                // retval is still null when the failure came before deserialization finished, and
                // then a default Content carries the error. If init() throws instead, the
                // deserialized Content is returned with some ranges possibly not initialized.
                if (retval == null)
                {
                    retval = new Content();
                }
                retval.exception = exc;
            }
            finally
            {
                if (fStream != null) fStream.Close();
            }

            return retval;
        }
    }
}
