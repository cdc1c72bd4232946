// Stands in for the part of the Windows CNG host that Mono lacks: System.Core's ECDiffieHellmanCng
// and CngKey (P-256 key pairs, PKCS#8 export and import) and ncrypt.dll's NCryptDeriveKey (HMAC
// key derivation over a secret agreement). The elliptic curve work is handed on to BouncyCastle.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace WindowsCng
{
    /// <summary>
    /// An elliptic curve key pair on P-256.
    /// </summary>
    public sealed class CngKey : IDisposable
    {
        internal ECPrivateKeyParameters PrivateKey { get; }

        internal ECPublicKeyParameters PublicKey { get; }

        private CngKey(ECPrivateKeyParameters privateKey)
        {
            PrivateKey = privateKey;
            PublicKey = new ECPublicKeyParameters(privateKey.AlgorithmName, privateKey.Parameters.G.Multiply(privateKey.D).Normalize(), privateKey.PublicKeyParamSet);
        }

        public static CngKey Create(CngAlgorithm algorithm, string keyName, CngKeyCreationParameters creationParameters)
        {
            if (algorithm != CngAlgorithm.ECDiffieHellmanP256)
            {
                throw new NotSupportedException(algorithm.Algorithm);
            }

            ECKeyPairGenerator generator = new ECKeyPairGenerator("ECDH");
            generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
            return new CngKey((ECPrivateKeyParameters)generator.GenerateKeyPair().Private);
        }

        /// <summary>
        /// Reads a PKCS#8 private key blob.
        /// </summary>
        public static CngKey Import(byte[] keyBlob, CngKeyBlobFormat format)
        {
            return new CngKey((ECPrivateKeyParameters)PrivateKeyFactory.CreateKey(keyBlob));
        }

        /// <summary>
        /// Writes the key as a PKCS#8 private key blob.
        /// </summary>
        public byte[] Export(CngKeyBlobFormat format)
        {
            return PrivateKeyInfoFactory.CreatePrivateKeyInfo(PrivateKey).GetDerEncoded();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Elliptic curve Diffie-Hellman over a CngKey.
    /// </summary>
    public sealed class ECDiffieHellmanCng
    {
        private readonly CngKey _key;

        public ECDiffieHellmanCng(CngKey key)
        {
            _key = key;
            PublicKey = new CngPublicKey(key.PublicKey);
        }

        public ECDiffieHellmanPublicKey PublicKey { get; }

        /// <summary>
        /// The secret is the x coordinate of the agreed point, big-endian, as CNG feeds it to its
        /// key derivation functions.
        /// </summary>
        public SafeNCryptHandle DeriveSecretAgreementHandle(ECDiffieHellmanPublicKey otherPartyPublicKey)
        {
            ECDHBasicAgreement agreement = new ECDHBasicAgreement();
            agreement.Init(_key.PrivateKey);
            byte[] secret = BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), agreement.CalculateAgreement(((CngPublicKey)otherPartyPublicKey).Key));
            return new SecretHandle(secret);
        }

        /// <summary>
        /// The public half, blob as an uncompressed point.
        /// </summary>
        private sealed class CngPublicKey : ECDiffieHellmanPublicKey
        {
            public CngPublicKey(ECPublicKeyParameters key) : base(key.Q.GetEncoded(false))
            {
                Key = key;
            }

            public ECPublicKeyParameters Key { get; }
        }
    }

    /// <summary>
    /// A secret agreement in native memory: its length as an int, then its bytes.
    /// </summary>
    internal sealed class SecretHandle : SafeNCryptHandle
    {
        public SecretHandle(byte[] secret)
        {
            SetHandle(Marshal.AllocHGlobal(4 + secret.Length));
            Marshal.WriteInt32(handle, secret.Length);
            Marshal.Copy(secret, 0, handle + 4, secret.Length);
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            return ReleaseNativeHandle();
        }

        protected override bool ReleaseNativeHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }

    /// <summary>
    /// ncrypt.dll's NCryptDeriveKey for the HMAC key derivation function: HMAC of the secret
    /// agreement under KDF_HMAC_KEY with the hash named by KDF_HASH_ALGORITHM (SHA1 when absent).
    /// The parameter list is read in its native layout, as ncrypt.dll reads it.
    /// </summary>
    public static class NCrypt
    {
        private const int StatusNotSupported = unchecked((int)0xC00000BB);
        private const int StatusBufferTooSmall = unchecked((int)0xC0000023);

        public static int NCryptDeriveKey(nint hSharedSecret, string pwszKDF, object pParameterList, byte[] pbDerivedKey, int cbDerivedKey, out int pcbResult, int flags)
        {
            pcbResult = 0;
            if (pwszKDF != "HMAC")
            {
                return StatusNotSupported;
            }

            byte[] secret = new byte[Marshal.ReadInt32(hSharedSecret)];
            Marshal.Copy(hSharedSecret + 4, secret, 0, secret.Length);

            string hashAlgorithm = "SHA1";
            byte[] hmacKey = secret;
            IntPtr desc = Marshal.AllocHGlobal(Marshal.SizeOf(pParameterList));
            try
            {
                // BCryptBufferDesc { ULONG ulVersion; ULONG cBuffers; PBCryptBuffer pBuffers; }
                // BCryptBuffer { ULONG cbBuffer; ULONG BufferType; PVOID pvBuffer; }
                Marshal.StructureToPtr(pParameterList, desc, false);
                int count = Marshal.ReadInt32(desc, 4);
                IntPtr buffers = Marshal.ReadIntPtr(desc, 8);
                for (int i = 0; i < count; i++)
                {
                    IntPtr buffer = buffers + i * (8 + IntPtr.Size);
                    int size = Marshal.ReadInt32(buffer);
                    IntPtr value = Marshal.ReadIntPtr(buffer, 8);
                    switch (Marshal.ReadInt32(buffer, 4))
                    {
                        case 0x0: // KDF_HASH_ALGORITHM
                            hashAlgorithm = Marshal.PtrToStringUni(value);
                            break;
                        case 0x3: // KDF_HMAC_KEY
                            hmacKey = new byte[size];
                            Marshal.Copy(value, hmacKey, 0, size);
                            break;
                        default:
                            return StatusNotSupported;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(desc);
            }

            byte[] derived;
            using (HMAC hmac = HMAC.Create("HMAC" + hashAlgorithm))
            {
                hmac.Key = hmacKey;
                derived = hmac.ComputeHash(secret);
            }

            pcbResult = derived.Length;
            if (pbDerivedKey == null)
            {
                return 0;
            }

            if (cbDerivedKey < derived.Length)
            {
                return StatusBufferTooSmall;
            }

            Array.Copy(derived, pbDerivedKey, derived.Length);
            return 0;
        }
    }
}
