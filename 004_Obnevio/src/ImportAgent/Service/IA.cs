/*
 * Entry point that picks one of three run modes from the command line. -o processes every profile
 * once and stops. -console runs the service logic in a console window until X is pressed. With
 * neither flag, the process runs as a Windows service. Flags are case-insensitive, and -o wins
 * over -console.
 */
using Obnevio.ImportAgent.Library;
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Obnevio.ImportAgent.Service
{
    class IA
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                Library.Localization.SetThreadLocale();
            }
            catch (Exception ex)
            {
                Logging.LfIALogWrapper.LocaleSettingError(Library.Resources.ResMan.GetString("ErrorSettingLocale"), ex);
            }

            bool fOneTimeRun = false;
            bool consoleMode = false;
            foreach (string arg in args)
            {
                switch (arg.ToLower())
                {
                    case "-o":
                        fOneTimeRun = true;
                        break;
                    case "-console":
                        consoleMode = true;
                        break;
                }
            }

            // One-time mode skips CopySettingsFromIA8. Stop waits for the monitor's single pass
            // and for the workers to drain the queue, and it runs only if Start succeeded.
            if (fOneTimeRun)
            {
                IAServiceImpl iaServiceImpl = new IAServiceImpl(true);
                if(iaServiceImpl.Start())
                {
                    iaServiceImpl.Stop();                   
                }

                return;
            }

            Persistence.CopySettingsFromIA8();
            if (consoleMode)
            {
                // A service process has no console, so one is allocated for the prompt and
                // released afterwards.
                AllocConsole();

                IAServiceImpl iaServiceImpl = new IAServiceImpl();
                if(iaServiceImpl.Start())
                {
                    Console.WriteLine("Press 'X' to quit");
                    ConsoleKeyInfo keyInfo;
                    do
                    {
                        keyInfo = Console.ReadKey();
                    } while (keyInfo.Key != ConsoleKey.X);

                    iaServiceImpl.Stop();
                }

                FreeConsole();
            }
            else
            {
                // ServiceBase.Run blocks until the service is stopped.
                ServiceBase.Run(new ServiceBase[] { new IAService() });
            }
        }
    }
}
