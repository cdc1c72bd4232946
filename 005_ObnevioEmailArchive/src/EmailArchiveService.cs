/*
 * Wraps EmailArchiveImpl as a Windows service: the constructor builds the implementation, asks for
 * preshutdown notifications, and stops the service when the implementation raises
 * ForceStopService. OnStart turns start arguments into ServiceMode flags. Both the preshutdown
 * command and OnStop dispose the implementation and clear the field.
 */
using System;
using System.Data;
using System.Reflection;
using System.ServiceProcess;

namespace Obnevio.EmailArchive
{
    public partial class EmailArchiveService : ServiceBase
    {
        #region Private members

        // Windows API
        private static readonly int SERVICE_ACCEPT_PRESHUTDOWN = 0x00000100;

        /// <summary>
        /// OnCustomCommand compares incoming command codes with this value to detect preshutdown.
        /// </summary>
        private static readonly int SERVICE_CONTROL_PRESHUTDOWN = 0x0000000F;

        private EmailArchiveImpl _impl;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public EmailArchiveService()
        {
            InitializeComponent();

            _impl = new EmailArchiveImpl();
            AcceptPreShutdownCommand();
            _impl.ForceStopService += OnForceStopService;
            //By default, Windows Service doesn't log the start/stop info to Event Viewer, instead, calling Start/Stop info in Win Form does. So I am overriding the start/stop info and manually specify the log file name info.
            this.AutoLog = false;
        }

        #endregion

        #region Protected methods: Override events of the Windows Service
        protected override void OnStart(string[] args)
        {
            base.OnStart(args);

            ServiceMode serviceMode = ServiceMode.None;
            foreach (string arg in args)
            {
                // Same rules as the console path: case is ignored, unknown arguments are skipped
                // and the flags combine.
                if (string.Equals(arg, "-cloud", StringComparison.OrdinalIgnoreCase))
                {
                    serviceMode |= ServiceMode.Cloud;
                }
                else if (string.Equals(arg, "-performance", StringComparison.OrdinalIgnoreCase))
                {
                    serviceMode |= ServiceMode.Performance;
                }
            }
            _impl.Start(serviceMode);
        }

        protected override void OnCustomCommand(int command)
        {
            if (command == SERVICE_CONTROL_PRESHUTDOWN)
            {
                // After disposing, Stop leads to OnStop, where the null field makes the ?. skip a
                // second Dispose.
                _impl?.Dispose();
                _impl = null;
                Stop();
            }
            else
            {
                base.OnCustomCommand(command);
            }
        }

        protected override void OnStop()
        {
            _impl?.Dispose();
            _impl = null;
            base.OnStop();
        }

        protected override void OnContinue()
        {
            base.OnContinue();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        #endregion

        #region Private member functions

        /// <summary>
        /// Raised by the implementation; Stop runs the same OnStop path that disposes it.
        /// </summary>
        private void OnForceStopService(object sender, EventArgs e)
        {
            this.Stop();
        }

        private void AcceptPreShutdownCommand()
        {
            // acceptedCommands is a private ServiceBase field reached through reflection; if it is
            // not found, nothing changes and preshutdown notifications are not requested, which
            // leaves OnStop as the only shutdown path.
            FieldInfo acceptedCommandsFieldInfo = typeof(ServiceBase).GetField("acceptedCommands",
                                                                               BindingFlags.Instance | BindingFlags.NonPublic);
            if (acceptedCommandsFieldInfo != null)
            {
                var acceptedCommands = (int)acceptedCommandsFieldInfo.GetValue(this);
                // The OR keeps the commands already set and adds preshutdown.
                acceptedCommands |= SERVICE_ACCEPT_PRESHUTDOWN;
                acceptedCommandsFieldInfo.SetValue(this, acceptedCommands);
            }
    }

    #endregion
    }
}
