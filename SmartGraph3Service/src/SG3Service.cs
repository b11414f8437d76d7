/*
 * Runs the background processing as a Windows service: start, stop and shutdown callbacks are
 * forwarded to an SG3ServiceImplementation built with this instance, which can read the service
 * handle or request a stop through ISG3ServiceBase. Start failures are logged and rethrown, stop
 * failures only logged.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.Service;
using Lorlelio.Tools.Logging;

namespace SmartGraph3Service
{
    public class SG3Service : ServiceBase, ISG3ServiceBase
    {
        private readonly SG3ServiceImplementation m_service;

        public SG3Service()
        {
            InitializeComponent();
            // Built after InitializeComponent so the implementation gets a service whose name and
            // settings are already set.
            m_service = new SG3ServiceImplementation(this);
        }

        /// <summary>
        /// Exposes the native handle through the interface, so the implementation needs no
        /// ServiceBase reference.
        /// </summary>
        public IntPtr SG3ServiceHandle
        {
            get { return this.ServiceHandle; }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                ErrorLog.WriteLog("{0}.{1}() starting background processing", 
                    MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                m_service.StartProcessing();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): {2}", 
                    MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
                // Rethrowing lets ServiceBase report the start as failed rather than leaving the
                // service marked running.
                throw;
            }

        }

        protected override void OnStop()
        {
            try
            {
                ErrorLog.WriteLog("{0}.{1}() stopping background processing", 
                    MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                m_service.StopProcessing();
                ErrorLog.WriteLog("{0}.{1}() done stopping background processing", 
                    MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // Stop errors are logged and swallowed, so the stop still completes.
                ErrorLog.WriteLog ("{0}.{1}(): {2}",
                    MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnContinue()
        {
            base.OnContinue();
        }

        protected override void OnShutdown()
        {
            // Shutdown reuses the stop path; this callback only arrives because CanShutdown is set
            // in InitializeComponent.
            OnStop();
            base.OnShutdown();
        }

        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        private IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "SmartGraph3Service";
            this.CanShutdown = true;
        }

        #endregion

        /// <summary>
        /// Explicit interface member that forwards to ServiceBase.Stop, which asks the control
        /// manager to stop the service and so ends in OnStop.
        /// </summary>
        void ISG3ServiceBase.Stop()
        {
            Stop();
        }
    }
}
