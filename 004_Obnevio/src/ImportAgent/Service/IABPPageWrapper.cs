/*
 * Pairs a COM page object with an IABPImageWrapper for one image file, so processors act on the
 * page while the image wrapper handles the file. This wrapper owns both. An explicit Dispose
 * disposes the image wrapper, swallowing any error, and then releases the page object.
 */
using Obnevio.ImportAgent.Library;
using System;
using System.Runtime.InteropServices;
using BPIClientLib;

namespace Obnevio.ImportAgent.Service
{
    public class IABPPageWrapper : IDisposable
    {
        internal BPIClientLib.IBPPageEx BPPageEx;
        internal IABPImageWrapper BPImageFile;

        public IABPPageWrapper(string image)
        {
            Guid clsid;
            ExecutionContext.CLSIDFromProgID("BPObjectsClient91.BPPageEx", out clsid);
            BPPageEx = (IBPPageEx)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
            BPImageFile = new IABPImageWrapper(image);
            // The page holds the image wrapper's COM object, so the image wrapper must stay alive
            // as long as the page is in use.
            BPPageEx.Image = BPImageFile.BPImageFile;
        }

        #region Dispose Pattern

        ~IABPPageWrapper()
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
            // Only an explicit Dispose disposes the image wrapper here; during finalization that
            // wrapper is left to its own finalizer.
            if (disposing)
            {
                DisposeObjectIfNecessary(BPImageFile);
                BPImageFile = null;
            }

            // During finalization the field still holds the managed wrapper. IsComObject is false
            // for it, so the field is only cleared.
            if (BPImageFile != null)
            {
                if (Marshal.IsComObject(BPImageFile))
                {
                    Marshal.ReleaseComObject(BPImageFile);
                }
                BPImageFile = null;
            }

            // The page object is released after the image wrapper.
            if (BPPageEx != null)
            {
                Marshal.ReleaseComObject(BPPageEx);
                BPPageEx = null;
            }
        }

        private void DisposeObjectIfNecessary(IDisposable disposableObject)
        {
            try
            {
                if (disposableObject != null)
                {
                    disposableObject.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }

}
