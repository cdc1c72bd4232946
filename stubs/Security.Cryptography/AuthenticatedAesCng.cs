// Stands in for the CLR Security library (Security.Cryptography, not served by NuGet here):
// AuthenticatedAesCng in GCM mode and HMACSHA256Cng, with AES-GCM handed on to BouncyCastle.
using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Security.Cryptography
{
    /// <summary>
    /// Chaining modes of the CNG AES implementation; only GCM is used.
    /// </summary>
    public enum CngChainingMode
    {
        Gcm
    }

    /// <summary>
    /// An encrypting transform that hands out the authentication tag once the final block is done.
    /// </summary>
    public interface IAuthenticatedCryptoTransform : ICryptoTransform
    {
        byte[] GetTag();
    }

    /// <summary>
    /// AES-GCM with a 128 bit tag. The tag to check on decryption is read from Tag when the final
    /// block is transformed, so it may be set after the decryptor is created.
    /// </summary>
    public sealed class AuthenticatedAesCng : IDisposable
    {
        public byte[] Key { get; set; }

        public byte[] IV { get; set; }

        public byte[] Tag { get; set; }

        public CngChainingMode CngMode { get; set; }

        public IAuthenticatedCryptoTransform CreateAuthenticatedEncryptor()
        {
            return new GcmTransform(this, true);
        }

        public ICryptoTransform CreateDecryptor()
        {
            return new GcmTransform(this, false);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Collects all input and runs GCM over it in TransformFinalBlock.
        /// </summary>
        private sealed class GcmTransform : IAuthenticatedCryptoTransform
        {
            private readonly AuthenticatedAesCng _aes;
            private readonly bool _encrypt;
            private readonly MemoryStream _input = new MemoryStream();
            private byte[] _tag;

            public GcmTransform(AuthenticatedAesCng aes, bool encrypt)
            {
                _aes = aes;
                _encrypt = encrypt;
            }

            public int InputBlockSize => 1;

            public int OutputBlockSize => 1;

            public bool CanTransformMultipleBlocks => true;

            public bool CanReuseTransform => false;

            public byte[] GetTag()
            {
                return _tag;
            }

            public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
            {
                _input.Write(inputBuffer, inputOffset, inputCount);
                return 0;
            }

            public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                _input.Write(inputBuffer, inputOffset, inputCount);
                if (!_encrypt)
                {
                    _input.Write(_aes.Tag, 0, _aes.Tag.Length);
                }

                byte[] data = _input.ToArray();
                GcmBlockCipher gcm = new GcmBlockCipher(new AesEngine());
                gcm.Init(_encrypt, new AeadParameters(new KeyParameter(_aes.Key), 128, _aes.IV));
                byte[] output = new byte[gcm.GetOutputSize(data.Length)];
                int length = gcm.ProcessBytes(data, 0, data.Length, output, 0);
                try
                {
                    length += gcm.DoFinal(output, length);
                }
                catch (InvalidCipherTextException e)
                {
                    throw new CryptographicException(e.Message, e);
                }

                if (!_encrypt)
                {
                    return output;
                }

                // BouncyCastle appends the tag to the ciphertext; CNG hands it out separately.
                _tag = new byte[16];
                Array.Copy(output, length - 16, _tag, 0, 16);
                Array.Resize(ref output, length - 16);
                return output;
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// HMAC-SHA256 under the CNG name.
    /// </summary>
    public sealed class HMACSHA256Cng : HMACSHA256
    {
        public HMACSHA256Cng(byte[] key) : base(key)
        {
        }
    }
}
