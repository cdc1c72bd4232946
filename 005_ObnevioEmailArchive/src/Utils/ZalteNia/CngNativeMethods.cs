/*
 * Declares the P/Invoke entry for NCryptDeriveKey in the Windows ncrypt.dll, with the KDF buffer
 * type codes and the structs that form its parameter list. A caller fills BCryptBuffer entries,
 * points a BCryptBufferDesc at their array, and passes a shared-secret handle.
 * SuppressUnmanagedCodeSecurity skips the security stack walk on each call.
 */
using System.Runtime.InteropServices;

namespace Obnevio.EmailArchive.Utils.ZalteNia
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class CngNativeMethods
    {
        public const int KDF_HASH_ALGORITHM = 0x0;
        public const int KDF_SECRET_PREPEND = 0x1;
        public const int KDF_SECRET_APPEND = 0x2;
        public const int KDF_HMAC_KEY = 0x3;
        public const int KDF_TLS_PRF_LABEL = 0x4;
        public const int KDF_TLS_PRF_SEED = 0x5;
        public const int KDF_SECRET_HANDLE = 0x6;
        public const int KDF_TLS_PRF_PROTOCOL = 0x7;
        public const int KDF_ALGORITHMID = 0x8;
        public const int KDF_PARTYUINFO = 0x9;
        public const int KDF_PARTYVINFO = 0xa;
        public const int KDF_SUPPPUBINFO = 0xb;
        public const int KDF_SUPPPRIVINFO = 0xc;
        public const int KDF_LABEL = 0xd;
        public const int KDF_CONTEXT = 0xe;
        public const int KDF_SALT = 0xf;
        public const int KDF_ITERATION_COUNT = 0x10;
        /// <summary>
        /// Sequential layout matches the native struct: size in bytes, a KDF_ type code from above,
        /// then a pointer to the data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BCryptBuffer
        {
            public int cbBuffer;

            public int BufferType;

            public nint pvBuffer;
        }

        /// <summary>
        /// Being a class, this desc is marshaled as a pointer; pBuffers must point to cBuffers
        /// consecutive BCryptBuffer entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public sealed class BCryptBufferDesc
        {
            public int ulVersion; 

            public int cBuffers;

            public nint pBuffers;
        }


        /// <summary>
        /// ExactSpelling looks up this exact export name. Passing null for pbDerivedKey asks only
        /// for the size, through pcbResult; the int returned is a status code.
        /// </summary>
        [DllImport("ncrypt.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int NCryptDeriveKey(nint hSharedSecret, string pwszKDF, BCryptBufferDesc pParameterList, [Out] byte[]? pbDerivedKey, int cbDerivedKey, out int pcbResult, int flags);
    }    
}
