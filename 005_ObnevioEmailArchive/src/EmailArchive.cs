/*
 * Starts the email archive either as a Windows service or, with -console, as a console process
 * that runs until Enter is pressed.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Obnevio.EmailArchive
{
    static class EmailArchive
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();

        /// <summary>
        /// The main entry point for the application.
        /// It could run in console mode by specifying argument -console
        /// </summary>
        static void Main(string[] args)
        {
            bool showConsole = false;
            ServiceMode serviceMode = ServiceMode.None;
            foreach (string arg in args)
            {
                // Arguments match without regard to case and unknown ones are ignored; -cloud and
                // -performance add flags, so "-cloud -performance" gives Cloud | Performance.
                switch (arg.ToLower())
                {
                    case "-console":
                        showConsole = true;
                        break;
                    case "-cloud":
                        serviceMode |= ServiceMode.Cloud;
                        break;
                    case "-performance":
                        serviceMode |= ServiceMode.Performance;
                        break;
                    default:
                        break;
                }
            }

            if (showConsole)
            {
                AllocConsole();
                // Write logs to stream of console
                using (EmailArchiveImpl service = new EmailArchiveImpl())
                {
                    // The using block disposes the service after Enter is pressed, before the
                    // console is released.
                    service.Start(serviceMode);
                    Console.WriteLine("Hit ENTER to return.");
                    Console.ReadLine();
                }
                FreeConsole();
            }
            else
            {
                // In this branch the flags parsed above are not used; the service reads its own
                // start arguments in EmailArchiveService.OnStart.
                ServiceBase.Run(new EmailArchiveService());
            }
            
        }
    }
}
