using System;
using System.Net.Sockets;
using static Obnevio.ImportAgent.Library.Resources;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Checks the distributed OCR scheduler named on the options dialog before the settings are
    /// saved: it must accept a connection on its port.
    /// </summary>
    public class DCCHelpers
    {
        private readonly string _scheduler;
        private readonly int _port;

        public DCCHelpers(string scheduler, int port)
        {
            _scheduler = scheduler;
            _port = port;
        }

        /// <summary>
        /// Throws when the scheduler cannot be reached within five seconds.
        /// </summary>
        public void CheckIfDpsAvailableAndCanDoOcr()
        {
            using (TcpClient client = new TcpClient())
            {
                bool connected = false;
                try
                {
                    connected = client.ConnectAsync(_scheduler, _port).Wait(5000) && client.Connected;
                }
                catch (Exception)
                {
                }
                if (!connected)
                {
                    throw new Exception(string.Format("{0} ({1}:{2})", ResMan.GetString("DISTRIBUTED_PROCESSING_SERVER_NOT_LOCATED_ERROR_MSG"), _scheduler, _port));
                }
            }
        }
    }
}
