/*
 * Windows service shell that forwards start, stop, pause and continue to IAServiceImpl. A failed
 * start, or a license expiry reported through ForceStopService, stops the service through
 * ServiceBase.Stop.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace Obnevio.ImportAgent.Service
{
    class IAService : ServiceBase
    {
        #region Designer

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.CanPauseAndContinue = true;
            this.ServiceName = "Obnevio Import Agent Service";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        private IAServiceImpl _IAServiceImp;

        public IAService()
        {
            InitializeComponent();
            _IAServiceImp = new IAServiceImpl();
            _IAServiceImp.ForceStopService += new EventHandler<EventArgs>(OnForceStopService);
            // Turns off ServiceBase's automatic event-log entries; IAServiceImpl logs start, stop,
            // pause and continue itself.
            this.AutoLog = false;
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);

            // When the license check fails, Start returns false before launching any threads, and
            // the service stops instead of staying up with nothing running.
            if (!_IAServiceImp.Start())
            {
                Stop();
            }
        }

        protected override void OnStop()
        {
            _IAServiceImp.Stop();
            base.OnStop();
        }

        protected override void OnContinue()
        {
            base.OnContinue();
            _IAServiceImp.Continue();
        }

        protected override void OnPause()
        {
            _IAServiceImp.Pause();
            base.OnPause();
        }

        private void OnForceStopService(object sender, EventArgs e)
        {
            Stop();
        }
    }
}
