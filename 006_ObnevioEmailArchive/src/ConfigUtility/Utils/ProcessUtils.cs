/*
 * Starts processes and opens web URLs. OpenWebUrl writes the URL into a temporary Internet
 * Shortcut file named with the current tick count, launches that file through the shell and then
 * tries to delete it, ignoring any failure.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    class ProcessUtils
    {
        public static Process StartProcess(ProcessStartInfo psi)
        {
            return Process.Start(psi);
        }

        public static void OpenWebUrl(string url)
        {
            string tempFile = Path.Combine(Path.GetTempPath(), string.Format("LFEA{0}.url", DateTime.Now.Ticks));
            using (StreamWriter writer = File.CreateText(tempFile))
            {
                writer.WriteLine("[InternetShortcut]");
                writer.WriteLine("URL=" + url);
            }

            Process.Start(tempFile);

            try
            {
                File.Delete(tempFile);
            }
            catch { }
        }       
    }
}
