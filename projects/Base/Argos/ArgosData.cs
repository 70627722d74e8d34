/*
 * Holds the settings, mail schedules and printer list that are kept as XML, and reads them back
 * from an encrypted file. The reader decrypts the file with Rijndael and hands the plaintext
 * stream straight to an XmlSerializer. The serializer fills the public fields of the data class,
 * and fields without a matching element keep their initial values.
 */
using System;

using System.IO;
using System.Xml.Serialization;

using System.Security.Cryptography;

using Eos;
using Base;

using System.Collections.Generic;

namespace Argos
{
    public class ArgosData
    {
        public string configFileVersion;
        public string configFileType;
        public string smtpServer;
        public string smtpUser;
        public string smtpPassword;
        public string smtpPort;
        public string emailSender;
        public string counterMailRecipient;

        public string tonerMailRecipient;
        

        public string errorMailRecipient;
        public int printerUpdateInterval; // int because this makes  debugging easier
        public string printerUserName;
        public string printerPassword;
        public string snmpCommunityString;
        public bool allowPrinterRestart;

        /// <summary>
        /// These schedule lists start as null, so code that reads them before they are assigned
        /// must allow for null.
        /// </summary>
        public List<Definitions.ScheduledDay> counterMailSchedule = null;
        public List<Definitions.ScheduledDay> fixedMonthlyTonerSummarySchedule = null;
        public List<Definitions.ScheduledDay> fixedMonthlyCounterSummarySchedule = null;

        public List<ManagedPrinter> printerArray;
        public List<PrinterCompany> printerCompanyArray;
        public int printerCompanyCnt = 0;
        public int printerTypeCnt = 0;
        public int printerValueCnt = 0;

        /// <summary>
        /// new DateTime?() is null, so no date is recorded until one is assigned.
        /// </summary>
        public DateTime? licencedPrinterFoundDate = new DateTime?();

        public enum FileType
        {
            CONFIG,
            STATE
        }
     
    }

        public class FileIO
        {
            public FileIO()
            {
            }

            /// <summary>
            /// Returns null on any failure, whether the file is missing, the key or IV does not
            /// fit, or the XML does not match the class, so callers cannot tell these cases apart.
            /// The file must have been written with the same key, IV and Rijndael default settings.
            /// </summary>
            public static ArgosData readEncryptedConfig(string fileName)
            {
                CryptoStream stream = null;
                FileStream fs = null;
                ArgosData ad = null;

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ArgosData));
                    fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                    fs.Position = 0;

                    Rijndael rijndael = Rijndael.Create();
                    stream = new CryptoStream(fs, rijndael.CreateDecryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8), CryptoStreamMode.Read);
                    ad = (ArgosData)serializer.Deserialize(stream);
                    // Clear releases the algorithm object's resources once the data has been read.
                    rijndael.Clear();
                    stream.Close();
                    fs.Close();
                }
                catch (Exception)
                {
                    ad = null;
                }
                finally
                {
                    if (fs != null) fs.Close();
                }

                return ad;
            }
        }
}
