/*
 * Loads the stored settings and turns any load failure into an error box rather than an exception,
 * so callers get null and must handle it.
 */
using Obnevio.ImportAgent.Library;
using static Obnevio.ImportAgent.Library.Resources;
using System;
using System.Text;
using System.Windows.Forms;

namespace Obnevio.ImportAgent.Config.Utils
{
    static class SettingsUtil
    {
        public static Settings SafelyLoadSettings()
        {
            Settings settings = null;
            try
            {
                settings = Persistence.LoadSettings();
            }
            catch (Exception e)
            {
                string msg = ResMan.GetString("ErrorLoadSettings");
                // The exception text is appended in parentheses only when it is non-empty.
                if (e.Message != null && e.Message != "")
                {
                    msg += " (" + e.Message + ")";
                }
                MessageBoxUtil.ShowMessage(msg, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return settings;
        }
    }
}
