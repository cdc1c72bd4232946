/*
 * Owns a COM image-file object created from its ProgID and bound to one image path. Dispose or the
 * finalizer releases the COM reference at most once, because the field is nulled right after the
 * release.
 */
using Obnevio.ImportAgent.Library;
using System;
using System.Runtime.InteropServices;
using BPIClientLib;

namespace Obnevio.ImportAgent.Service
{
    public class IABPImageWrapper : IDisposable
    {
        internal BPIClientLib.IBPImageFile BPImageFile;

        public IABPImageWrapper(string imagePath)
        {
            Guid clsid;
            ExecutionContext.CLSIDFromProgID("BPObjectsClient91.BPImageFile", out clsid);
            BPImageFile = (IBPImageFile)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
            BPImageFile.Filename = imagePath;
        }

        #region Dispose Pattern

        ~IABPImageWrapper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (BPImageFile != null)
            {
                Marshal.ReleaseComObject(BPImageFile);
                BPImageFile = null;
            }
        }
        #endregion
    }
}
