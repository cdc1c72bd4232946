/*
 * Event argument types that carry the path of a closed profile wizard, or the old and new paths of
 * a saved profile.
 */
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using System;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    public class OnClosedEventArgs : EventArgs
    {
        public string Path { get; set; }
    }

    public class OnSavedEventArgs : EventArgs
    {
        public string OldPath { get; set; }

        public string NewPath { get; set; }
    }
}
