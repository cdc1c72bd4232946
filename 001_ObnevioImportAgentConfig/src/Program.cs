/*
 * Entry point of the configuration program: it sets up Windows Forms rendering, applies the thread
 * locale and an optional command-line UI culture, checks the license, then runs ProfileDlg until
 * it closes. A culture problem is reported and startup goes on, while a license failure is
 * reported and the program exits without opening a window.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Obnevio.ImportAgent.Library;
using static Obnevio.ImportAgent.Library.Resources;
using System.Threading;

namespace Obnevio.ImportAgent.Config
{
    static class Program
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private extern static int SetProcessDefaultLayout(int dwDefaultLayout);

        /// <summary>
        /// Starting point for the executable when program is launched from the command line.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must come before the first window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // SetCulture runs after Localization.SetThreadLocale, so a culture given on the
                // command line is the last one assigned to CurrentUICulture.
                Localization.SetThreadLocale();
                SetCulture();
                // Only Arabic mirrors the whole process layout; messages for other right-to-left
                // cultures still get RtlReading from MessageBoxUtil.
                if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "ar")
                {
                    SetProcessDefaultLayout(0x1); //RTL
                }
            }
            catch ( Exception ex )
            {
                MessageBoxUtil.ShowMessage(null, String.Format(ResMan.GetString("ErrorSettingLocale"), ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Check the licensing
            try
            {
                // Only whether GetInstance throws matters here; the instance is not kept.
                LicenseChecker.GetInstance();
            }
            catch (Exception e)
            {
                MessageBoxUtil.ShowMessage(null, String.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorReadingLicense"), e.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Start the app
            Application.Run(new ProfileDlg());
        }

        // Check the command line arguments for the culture switch
        private static void SetCulture()
        {
            // Takes the argument after the first one starting with "-ci", in any case. Example:
            // "Config.exe -ci fr-FR" sets the UI culture to fr-FR. If "-ci" is the last argument
            // or the name is not a valid culture, the culture stays as it was.
            string[] args = Environment.GetCommandLineArgs();
            string culture = String.Empty;
            bool bNext = false;
            foreach (string item in args)
            {
                string trimmed = item.Trim();
                if ( !bNext )
                {
                    if (trimmed.StartsWith("-ci", StringComparison.InvariantCultureIgnoreCase))
                        bNext = true;
                }
                else
                {
                    culture = trimmed;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(culture))
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                }
                catch (Exception) { }
            }
        }
    }
}
