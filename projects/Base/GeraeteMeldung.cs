/*
 * Keeps a status record of found devices and timestamped messages and rewrites it as an XML file
 * after changes. GeraeteMeldung and StatusMeldung are the entry types. StatusManager holds them in
 * static lists, takes a snapshot of both and serializes it through the nested Serialized class,
 * which readStatus also reads back. Messages dated before the current day are dropped whenever a
 * new message is added. The public methods catch their exceptions and swallow them, log them
 * through TextLog, or turn them into null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Base
{
    public class GeraeteMeldung
    {
        /// <summary>
        /// XmlAttribute stores both values as attributes of each entry element instead of child
        /// elements. XmlSerializer needs the parameterless constructor below.
        /// </summary>
        [XmlAttribute("IpAdresse")]
        public string ipAdresse;
        [XmlAttribute("MibDeviceIdentifier")]
        public string mibIdentifier;         // required for getting the MibDevice when Device gets downloaded

        public GeraeteMeldung()
        {
        }

        public GeraeteMeldung(string ipAdresse, string mibIdentifier)
        {
            this.ipAdresse = ipAdresse;
            this.mibIdentifier = mibIdentifier;
        }
    }

    /// <summary>
    /// devicesList and statusLog are static, so every instance shares the same entries even with
    /// different file names. writeLock is static as well, so two instances never write at the
    /// same time.
    /// </summary>
    public class StatusManager
    {
        /// <summary>
        /// This is the root type handed to XmlSerializer, and its two public lists become the two
        /// sections of the file.
        /// </summary>
        public class Serialized
        {
            public List<GeraeteMeldung> devicesList;
            public List<StatusMeldung> statusLog;
        }

        private static List<GeraeteMeldung> devicesList = new List<GeraeteMeldung>();
        private static List<StatusMeldung> statusLog = new List<StatusMeldung>();
        /// <summary>
        /// Only the write path uses this name. readStatus takes its own file name, so it can read
        /// any status file.
        /// </summary>
        private string statusFileName;
        private static object writeLock = new object();

        public StatusManager(string statusFileName)
        {
            this.statusFileName = statusFileName;
        }

        public void ClearStatusFile()
        {
            try {
                // Both lists are emptied before the write, so the rewritten file holds two empty
                // sections.
                lock (statusLog)
                {
                    statusLog.Clear();
                }

                lock (devicesList)
                {
                    devicesList.Clear();
                }

                writeStatus(statusFileName);
            }
            catch (Exception) { }
        }

        private bool writeStatus(string statusFileName)
        {
            lock (writeLock)
            {
                bool retVal = true;

                try
                {
                    // Copies of the shared lists are taken under their locks, so a concurrent
                    // AddMessage or AddDevice cannot change them during the write. Any exception is
                    // logged and turns into false.
                    Serialized toSerialize;
                    // The locks are taken devicesList first, then statusLog. Any other path that
                    // needs both should take them in the same order to avoid a deadlock.
                    lock (devicesList)
                    lock (statusLog)
                    {
                        toSerialize = new Serialized { devicesList = devicesList.ToList(), statusLog = statusLog.ToList() };
                    }

                    XmlSerializer ser = new XmlSerializer(typeof(Serialized));
                    // FileMode.Create truncates an existing file or creates a new one, so each
                    // write replaces the whole file with the snapshot.
                    using (FileStream stream = new FileStream(statusFileName, FileMode.Create, FileAccess.Write))
                    {
                        ser.Serialize(stream, toSerialize);
                        stream.Flush();
                        stream.Close();
                    }

                    retVal = true;
                }
                catch (Exception e)
                {
                    // kann passieren, wenn die Datei ereeits gelöscht ist
                    TextLog.AddMessage(e, false);
                    retVal = false;
                }

                return retVal;
            }
        }

        public Serialized readStatus(string statusFileName)
        {
            Serialized retVal = null;

            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(Serialized));
                // FileMode.Open fails if the file does not exist. That IOException, like any other
                // error including malformed XML, yields null, so a caller cannot tell a missing
                // file from a broken one.
                using (FileStream stream = new FileStream(statusFileName, FileMode.Open, FileAccess.Read))
                {
                    stream.Position = 0;
                    retVal = (Serialized)ser.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (System.IO.IOException)
            {
                retVal = null;
            }
            catch (Exception)
            {
                retVal = null;
            }

            return retVal;
        }

        public void AddMessage(string message, bool write = true)
        {
            try
            {
                lock (statusLog)
                {
                    // removes all log messages older than today (dient dem automatischen loeschen im Laufe des Tages)
                    DateTime now = DateTime.Now;

                    // ToList copies the matches first, because removing from statusLog while
                    // enumerating it would throw. For example, at 09:00 an entry from 23:50 the
                    // day before is removed, while one from 08:00 today stays.
                    foreach (StatusMeldung item in statusLog.Where(l => l.datum.Date < now.Date).ToList())
                    {
                        statusLog.Remove(item);
                    }

                    // Ids follow the count left after the purge. With three entries from today the
                    // next one gets 4, and on a new day with nothing left the numbering starts
                    // again at 1.
                    var id = statusLog.Count + 1;
                    statusLog.Add(new StatusMeldung(id, DateTime.Now, message));
                }

                // write status file with empty StatusMeldung or Message
                if (write == true)
                    writeStatus(statusFileName);
            }
            catch (Exception e)
            {
                TextLog.AddMessage(e, false);
            }
        }

        public void AddDevice(string ipAddress, string mibIdentifier)
        {
            try
            {
                lock (devicesList)
                {
                    // Entries are appended without checking for an existing ipAddress, so the same
                    // address can appear more than once until ClearDevices runs.
                    devicesList.Add(new GeraeteMeldung(ipAddress, mibIdentifier));
                }

                // Unlike AddMessage, this always writes the file at once, and there is no flag to
                // skip the write.
                writeStatus(statusFileName);
            }
            catch (Exception e)
            {
                TextLog.AddMessage(e, false);
            }
        }

        public void ClearDevices()
        {
            try
            {
                lock (devicesList)
                {
                    devicesList.Clear();
                }

                writeStatus(statusFileName);
            }
            catch (Exception) { }
        }
    }
}
