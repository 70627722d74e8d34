/*
 * Windows service shell that passes all real work to ServiceFlowControl: the constructor
 * initializes it, start begins monitoring, stop and system shutdown end it, and custom commands
 * trigger upload and download tests. The constructor, start, stop and shutdown handlers catch and
 * log exceptions instead of letting them reach the service host.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using Base;
using ZalteTec.Upload;
using System.ComponentModel;
using GalsaRo;

namespace ZalteTec
{
    public class ZalteTecService : ServiceBase
    {
        private IContainer components;

        // Needed for multihreading!
        private object customCommandLock = new object();

        /// <summary>
        /// Errors here are logged, not thrown, so the service object is still created even when
        /// initialization failed.
        /// </summary>
        public ZalteTecService()
        {
            try
            {
                InitializeComponent();

                TextLog.AddMessage(100, "Version " + LocalDefinitions.VERSION_STRING);

                ServiceFlowControl.Initialize();
            }
            catch (Exception ex)
            {
                TextLog.AddMessage(ex);
            }
        }

        protected override void OnStart(string[] args)
        {
            StartMonitoring();
        }

        /// <summary>
        /// Public, so code outside the service host can also start monitoring.
        /// </summary>
        public void StartMonitoring()
        {
            try
            {
                TextLog.AddMessage(200, "Dienst wurde gestartet.");
                ServiceFlowControl.StartMonitoring();
            }
            catch (Exception e)
            {
                TextLog.AddMessage(e);
            }
        }

        /// <summary>
        /// Both test checks run for every command code, and a code matching neither is ignored; the
        /// lock makes overlapping commands run one after another.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);

            lock (customCommandLock)
            {
                if (command == (int)Definitions.ArgosServiceCommand.TestUpload)
                    ServiceFlowControl.TestUpload();
                if (command == (int)Definitions.ArgosServiceCommand.TestDownload)
                    ServiceFlowControl.TestDownload();
            }
        }

        protected override void OnStop()
        {
            try
            {
                ServiceFlowControl.StopMonitoring();
                TextLog.AddMessage(200, "Dienst wurde gestoppt.\r\n");
            }
            catch (Exception e)
            {
                TextLog.AddMessage(e);
            }
        }

        /// <summary>
        /// Takes the same path as OnStop; only the log text differs.
        /// </summary>
        protected override void OnShutdown()
        {
            try
            {
                ServiceFlowControl.StopMonitoring();
                TextLog.AddMessage(200, "Dienst wurde gestoppt (System wurde heruntergefahren.)\r\n");
            }
            catch (Exception e)
            {
                TextLog.AddMessage(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            //
            // ZalteTecService
            //
            ServiceName = "Service1";
        }
    }
}
