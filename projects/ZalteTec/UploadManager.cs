using Base;
using System;
using System.Collections.Generic;

namespace ZalteTec
{
    /// <summary>
    /// Collects all device data and walks and uploads them to the server, either immediately or cumulatively.
    /// </summary>
    public class UploadManager
    {
        /// <summary>
        /// Device results queued by AddToCumulativeUpload. The queue is cleared only after a
        /// successful upload, so a failed batch is sent again on the next UploadCollectedData call.
        /// </summary>
        private List<DeviceQueryUpload> deviceQueryUploadListe;
        private List<SnmpWalk> walkUploadListe;
        /// <summary>
        /// Guards both queues and runs the device and walk uploads one at a time. Each uploader
        /// writes to a fixed temp file name in exePath.
        /// </summary>
        private object uploadLock = new object();

        private Version collectorVersion;
        private string exePath = string.Empty;
        private MelveNiaSettings.Content configFileSettings;

        public UploadManager(Version collectorVersion, string exePath)
        {
            this.collectorVersion = collectorVersion;
            this.exePath = exePath;

            this.deviceQueryUploadListe = new List<DeviceQueryUpload>();
            this.walkUploadListe = new List<SnmpWalk>();
        }

        /// <summary>
        /// Call this before any upload. The uploaders read kundenName, uploadMethod and the proxy
        /// settings from it.
        /// </summary>
        public void SetConfigFile(MelveNiaSettings.Content configFileSettings)
        {
            this.configFileSettings = configFileSettings;
        }

        public void UploadDeviceData(DeviceQueryUpload deviceQueryUpload)
        {
            lock (this.uploadLock)
            {
                if (ZalteTec.Upload.DeviceQueryUploader.Upload(this.collectorVersion, this.exePath, this.configFileSettings, deviceQueryUpload))
                {
                    TextLog.AddMessage(100, "Sofort-Upload abgeschlossen.");
                    return;
                }

                TextLog.AddMessage(500, "Sofort-Upload fehlgeschlagen.");
            }
        }

        public void UploadSnmpWalk(SnmpWalk walk)
        {
            lock (this.uploadLock)
            {
                if (ZalteTec.Upload.WalkUploader.Upload(this.collectorVersion, this.exePath, this.configFileSettings, new List<SnmpWalk>() { walk }))
                {
                    TextLog.AddMessage(100, "Sofort-Upload (Walk) abgeschlossen.");
                    return;
                }

                TextLog.AddMessage(500, "Sofort-Upload (Walk) fehlgeschlagen.");
            }
        }

        /// <summary>
        /// Only queues the item. Nothing is sent until UploadCollectedData runs.
        /// </summary>
        public void AddToCumulativeUpload(DeviceQueryUpload deviceQueryUpload)
        {
            lock (this.uploadLock)
            {
                this.deviceQueryUploadListe.Add(deviceQueryUpload);
            }
        }

        public void AddToCumulativeUpload(SnmpWalk walk)
        {
            lock (this.uploadLock)
            {
                this.walkUploadListe.Add(walk);
            }
        }

        public void UploadCollectedData()
        {
            lock(this.uploadLock)
            {
                // Device data
                if (ZalteTec.Upload.DeviceQueryUploader.Upload(this.collectorVersion, this.exePath, this.configFileSettings, this.deviceQueryUploadListe))
                {
                    TextLog.AddMessage(100, "Upload der Daten von " + this.deviceQueryUploadListe.Count + " Geräten abgeschlossen.");
                    this.deviceQueryUploadListe.Clear();
                }
                else
                {
                    TextLog.AddMessage(500, "Upload der Daten fehlgeschlagen.");
                }
            }

            // The lock is released between the two batches, so callers can still queue items while
            // the uploads run.
            System.Threading.Thread.Sleep(100);

            // The walk batch runs on its own and is attempted even when the device batch failed.
            lock (this.uploadLock)
            {
                // Walk data
                if (ZalteTec.Upload.WalkUploader.Upload(this.collectorVersion, this.exePath, this.configFileSettings, this.walkUploadListe))
                {
                    TextLog.AddMessage(100, "Upload der Walks von " + this.walkUploadListe.Count + " Geräten abgeschlossen.");
                    this.walkUploadListe.Clear();
                    return;
                }

                TextLog.AddMessage(500, "Upload der Walks fehlgeschlagen.");
            }
        }

        public void UploadLog()
        {
            ZalteTec.Upload.LogUploader.Upload(this.collectorVersion, this.exePath, this.configFileSettings);
        }
    }
}
