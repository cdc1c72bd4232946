namespace Obnevio.EmailArchive.Utils.ZalteNia
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;

    /// <summary>
    /// Native methods supporting key derivation operations.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class CngNativeMethods
    {
        #region NCrypt

        #region Derive key known properties

        /// <summary>
        /// HASH ALGORITHM name. Unicode-encoded, null-terminated string.
        /// </summary>
        public const int KDF_HASH_ALGORITHM = 0;

        /// <summary>
        /// SECRET PREPEND  Bytes which are prepended to the agreed secret before it is used. Bytes
        /// </summary>
        public const int KDF_SECRET_PREPEND = 1;

        /// <summary>
        /// SECRET APPEND Bytes which are appended to the agreed secret before it is used. Bytes
        /// </summary>
        public const int KDF_SECRET_APPEND = 2;

        /// <summary>
        /// TLS PRF HMAC key. Bytes
        /// </summary>
        public const int KDF_HMAC_KEY = 3;

        /// <summary>
        /// TLS PRF Label. ANSI string
        /// </summary>
        public const int KDF_TLS_PRF_LABEL = 4;

        /// <summary>
        /// TLS PRF Seed. Bytes
        /// </summary>
        public const int KDF_TLS_PRF_SEED = 5;

        /// <summary>
        /// SECRET HANDLE Specifies that the caller wishes to derive key material from the handle. If this flag is specified in the
        /// dwFlags parameter, then all secret append and prepend values will be ignored by the key derivation function,
        /// as will the pSecretAppend parameter to NCryptDeriveKey.
        /// </summary>
        public const int KDF_SECRET_HANDLE = 6;

        /// <summary>
        /// TLS PRF Protocol. DWORD
        /// </summary>
        public const int KDF_TLS_PRF_PROTOCOL = 7;

        /// <summary>
        /// ECC CMS Algorithm ID. ANSI string
        /// </summary>
        public const int KDF_ALGORITHMID = 8;

        /// <summary>
        /// ECC CMS Party Info. Bytes
        /// </summary>
        public const int KDF_PARTYUINFO = 9;

        /// <summary>
        /// ECC CMS Party V-Info. Bytes
        /// </summary>
        public const int KDF_PARTYVINFO = 10;

        /// <summary>
        /// ECC CMS Supplemental Public Info. Bytes
        /// </summary>
        public const int KDF_SUPPPUBINFO = 11;

        /// <summary>
        /// ECC CMS Supplemental Private Info. Bytes
        /// </summary>
        public const int KDF_SUPPPRIVINFO = 12;

        /// <summary>
        /// SP800 Label. Bytes
        /// </summary>
        public const int KDF_LABEL = 13;

        /// <summary>
        /// SP800 Context. Bytes
        /// </summary>
        public const int KDF_CONTEXT = 14;

        /// <summary>
        /// SP800 Salt. Bytes
        /// </summary>
        public const int KDF_SALT = 15;

        /// <summary>
        /// SP800 has a variable iteration count.
        /// </summary>
        public const int KDF_ITERATION_COUNT = 16;

        #endregion Derive key known properties

        #region Native functions

        /// <summary>
        /// NCryptDeriveKey returns an HRESULT-style status, not a bool. Zero means success, and
        /// pcbResult gives the number of bytes actually written to pbDerivedKey. SetLastError is
        /// false because the status is returned directly.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = true,
                   SetLastError = false)]
        public static extern int NCryptDeriveKey(
            IntPtr hSharedSecret, string pwszKDF, [In] BCryptBufferDesc pParameterList, [Out] byte[] pbDerivedKey, int cbDerivedKey,
            out int pcbResult, int flags);

        #endregion Native functions

        #region Parameter list structures

        /// <summary>
        /// BCryptBufferDesc is a class with sequential layout, so it is marshaled by reference as
        /// the pointer the native API expects. Its fields must stay in the native order: version,
        /// buffer count, buffer pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public sealed class BCryptBufferDesc
        {
            /// <summary>
            /// ulVersion member of BCryptBufferDesc. Version number.
            /// </summary>
            public int ulVersion;

            /// <summary>
            /// cBuffers member of BCryptBufferDesc. Number of BCryptBuffer elements pointed to by pBuffers.
            /// </summary>
            public int cBuffers;

            /// <summary>
            /// pBuffers member of BCryptBufferDesc. Pointer to an array of BCryptBuffer structures.
            /// </summary>
            public IntPtr pBuffers;
        }

        /// <summary>
        /// BCryptBuffer field order must match the native struct: size, type, then pointer. An
        /// array of these, placed in unmanaged memory, is what pBuffers in BCryptBufferDesc points
        /// to, and BufferType takes one of the KDF_ constants above.
        /// </summary>
        public struct BCryptBuffer
        {
            /// <summary>
            /// cbBuffer member of BCryptBuffer structure. Size, in bytes, of the buffer.
            /// </summary>
            public int cbBuffer;

            /// <summary>
            /// BufferType member of the BCryptBuffer structure. Buffer-type flags.
            /// </summary>
            public int BufferType;

            /// <summary>
            /// pvBuffer member of BCryptBuffer structure. Pointer to a buffer.
            /// </summary>
            public IntPtr pvBuffer;
        }

        #endregion Parameter list structures

        #endregion NCrypt
    }
}
