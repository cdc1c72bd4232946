/*
 * Base class for the page-cleanup processors. It creates a COM processor from a ProgID and applies
 * it to an IABPPageWrapper's page. Creation first tries the licensing class factory with the
 * embedded key and, if that throws, falls back to plain activation; if both fail, the first error
 * is rethrown. Subclasses set processor options through SetProperty in their constructors.
 */
using Obnevio.ImportAgent.Library;
using System;
using System.Runtime.InteropServices;
using BPIClientLib;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Management;

namespace Obnevio.ImportAgent.Service
{
    public partial class IABPProcessWrapper : IDisposable
    {
        const string LK = "BP_LICENSE_KEY_PLACEHOLDER";

        private IBPProcessEx bpProcess;

        public IABPProcessWrapper(string progID)
        {
            Guid clsid;

            ExecutionContext.CLSIDFromProgID(progID, out clsid);
            try
            {
                bpProcess = CreateLicensedInstance(clsid);
            }
            catch (Exception ex)
            {
                try
                {
                    bpProcess = CreateUsingActivator(clsid);
                }
                catch (Exception)
                {
                    // Reports the licensed-creation failure rather than the activation failure.
                    throw ex;
                }
            }
        }

        public void Process(IABPPageWrapper bpImage)
        {
            bpProcess.Process(bpImage.BPPageEx);
        }
        #region Dispose Pattern

        ~IABPProcessWrapper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // GC.SuppressFinalize is not called, so the finalizer still runs later; it finds
            // bpProcess null and does nothing.
            GC.Collect();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (bpProcess != null)
            {
                Marshal.ReleaseComObject(bpProcess);
                bpProcess = null;
            }
        }
        #endregion

        private static IBPProcessEx CreateLicensedInstance(Guid clsid)
        {
            IClassFactory2 batchProcessEx = null;
            try
            {
                batchProcessEx = (IClassFactory2)NativeMethods.CoGetClassObject(clsid, NativeMethods.CLSCTX.ALL, IntPtr.Zero, BatchProcessorIID.IClassFactory2);
            }
            catch (Exception)
            { }

            batchProcessEx = (IClassFactory2)NativeMethods.CoGetClassObject(clsid, NativeMethods.CLSCTX.ALL, IntPtr.Zero, BatchProcessorIID.IClassFactory2);
            if (batchProcessEx == null)
            {
                throw new COMException(string.Format("Creating IClassFactory2 with CLSID, \"{0}\", failed.", clsid));
            }

            try
            {
                // Requests a licensed instance using the key. The class factory is released in
                // finally whether or not creation succeeds.
                return (IBPProcessEx)batchProcessEx.CreateInstanceLic(null, null, BatchProcessorIID.IBPProcessEx, LK);
            }
            finally
            {
                Marshal.ReleaseComObject(batchProcessEx);
            }
        }

        private static IBPProcessEx CreateUsingActivator(Guid clsid)
        {
            // With throwOnError set to true, an unregistered CLSID throws here instead of
            // returning null.
            return (IBPProcessEx)Activator.CreateInstance(Type.GetTypeFromCLSID(clsid, true));
        }
    }
}
