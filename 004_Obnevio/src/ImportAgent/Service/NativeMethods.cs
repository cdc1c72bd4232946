/*
 * COM interop declarations for creating licensed processor instances: the interface IDs passed to
 * CoGetClassObject and CreateInstanceLic, CoGetClassObject itself, and the CLSCTX flags that
 * choose the server context.
 */
using System;
using System.Runtime.InteropServices;



namespace Obnevio.ImportAgent.Service
{
    internal static class BatchProcessorIID
    {
        /// <summary>
        /// The standard COM interface ID of IClassFactory2.
        /// </summary>
        public readonly static Guid IClassFactory2 = new Guid("B196B28F-BAB4-101A-B69C-00AA00341D07");
        public readonly static Guid IBPProcessEx = new Guid("5F93EACA-A983-45C9-A7C5-B7533F04B554");
    }

    internal class NativeMethods
    {
        /// <summary>
        /// PreserveSig set to false turns a failed HRESULT into an exception instead of a return
        /// code.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object CoGetClassObject(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            CLSCTX dwClsContext, IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        [Flags]
        public enum CLSCTX : uint
        {
            INPROC_SERVER = 0x1,
            INPROC_HANDLER = 0x2,
            LOCAL_SERVER = 0x4,
            REMOTE_SERVER = 0x10,
            INPROC = INPROC_SERVER | INPROC_HANDLER,
            SERVER = INPROC_SERVER | LOCAL_SERVER | REMOTE_SERVER,
            /// <summary>
            /// ALL combines all four flags above into 0x17, so COM may use an in-process, handler,
            /// local or remote server.
            /// </summary>
            ALL = SERVER | INPROC_HANDLER,
        }
    }
}
