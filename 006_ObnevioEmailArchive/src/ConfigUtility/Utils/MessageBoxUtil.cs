using System;
using System.Threading;
using System.Windows;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// Message boxes captioned with the product name and mirrored for right-to-left UI cultures.
    /// </summary>
    internal static class MessageBoxUtil
    {
        /// <summary>
        /// True only when the user answers Yes; Enter picks No.
        /// </summary>
        public static bool ShowYesNoWhereDefaultIsNo(string message)
        {
            return Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        public static void ShowException(Exception ex)
        {
            ShowError(ex.Message);
        }

        public static void ShowError(string message)
        {
            Show(message, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        private static MessageBoxResult Show(string message, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            var options = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? MessageBoxOptions.RtlReading : MessageBoxOptions.None;
            return MessageBox.Show(message, NoTranslationResources.ProductName_EA, buttons, image, defaultResult, options);
        }
    }
}
