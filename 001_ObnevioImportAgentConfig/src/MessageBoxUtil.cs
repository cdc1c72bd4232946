/*
 * Shows message boxes with the application caption from Resource.ImportAgent and the first button
 * as default, adding RtlReading when the current thread's UI culture reads right to left. The text
 * direction therefore follows whatever culture was set at startup.
 */
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Config
{
    class MessageBoxUtil
    {
        public static DialogResult ShowMessage(IWin32Window win, string Error, MessageBoxButtons mbb, MessageBoxIcon mbi)
        {
            // This overload makes the box modal to win; the overload below passes no owner.
            if ( ShouldRightToLeft() )
            {
                return MessageBox.Show(win, Error, Resource.ImportAgent, mbb, mbi, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
            }
            else
            {
                return MessageBox.Show(win, Error, Resource.ImportAgent, mbb, mbi, MessageBoxDefaultButton.Button1);
            }
        }

        public static DialogResult ShowMessage(string message, MessageBoxButtons mbb, MessageBoxIcon mbi)
        {
            if (ShouldRightToLeft())
            {
                return MessageBox.Show(message, Resource.ImportAgent, mbb, mbi, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
            }
            else
            {
                return MessageBox.Show(message, Resource.ImportAgent, mbb, mbi, MessageBoxDefaultButton.Button1);
            }
        }

        public static bool ShouldRightToLeft()
        {
            return Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft;
        }
        
        //shows an error message with the error icon and the application title
        public static void ShowErrorMessage(string errorMsg)
        {
            // Unlike ShowMessage, this path adds no RtlReading option and no owner window,
            // whatever the culture.
            MessageBox.Show(errorMsg, Resource.ImportAgent, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

      }
}
