/*
 * Seals and opens byte messages with AES-GCM, using a key derived from an ECDH secret agreement
 * between Ecdh and PeerKey plus a per-message salt. Each sealed message is a 28-byte header (16
 * salt bytes, then the 12-byte IV), the ciphertext, which is as long as the plaintext, and a
 * 16-byte tag. Ecdh and PeerKey must be set before Encrypt or Decrypt; Encrypt also needs salt
 * from GenerateSalt or SetSalt. The agreement handle and the sending key are cached, and they are
 * dropped when the inputs they depend on change. Decrypt rebuilds the key from the header it
 * reads, so the receiver needs only the same key pair.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Security.Cryptography;
using ECDiffieHellmanCng = WindowsCng.ECDiffieHellmanCng;

namespace Obnevio.EmailArchive.Utils.ZalteNia
{
    class MessageSealer : IDisposable
    {
        /// <summary>
        /// Twenty bytes: the first 16 go into key derivation and are written out as the header's
        /// first part, and the last 4 become the first 4 bytes of the IV.
        /// </summary>
        byte[] salt;
        /// <summary>
        /// Cached ECDH agreement handle, created on the first Encrypt or Decrypt; it is released
        /// when Ecdh or PeerKey is replaced, or on Dispose.
        /// </summary>
        Microsoft.Win32.SafeHandles.SafeNCryptHandle sharedSecret;
        /// <summary>
        /// Cached AES key for Encrypt only; it is cleared whenever the salt, Ecdh or PeerKey
        /// changes, because the key depends on all three.
        /// </summary>
        byte[] sendingKey;

        /// <summary>
        /// Fixed input that DeriveKey hashes with the derived HMAC key; both sides must use the
        /// same bytes, or existing sealed data can no longer be opened.
        /// </summary>
        static readonly byte[] KdfContext = new byte[16]
        {
            0xec, 0xa6, 0xec, 0x6d, 0x59, 0x37, 0x4e, 0x29, 0x89, 0x34, 0x78, 0x13, 0x50, 0x94, 0xa5, 0x01
        };

        public ECDiffieHellmanCng Ecdh
        {
            get
            {
                return this.ecdh;
            }
            set
            {
                // Compares references, so assigning the same instance keeps the cached secret and
                // key.
                if (value != this.ecdh)
                {
                    this.ecdh = value;

                    // The old agreement no longer matches the new key, so it is released here and
                    // re-derived on next use.
                    if (this.sharedSecret != null)
                    {
                        this.sharedSecret.Dispose();
                        this.sharedSecret = null;
                    }

                    this.sendingKey = null;
                }
            }
        }

        private ECDiffieHellmanCng ecdh;

        public ECDiffieHellmanPublicKey PeerKey
        {
            get
            {
                return this.peerKey;
            }
            set
            {
                if (value != this.peerKey)
                {
                    this.peerKey = value;

                    if (this.sharedSecret != null)
                    {
                        this.sharedSecret.Dispose();
                        this.sharedSecret = null;
                    }

                    this.sendingKey = null;
                }
            }
        }

        private ECDiffieHellmanPublicKey peerKey;



        /// <summary>
        /// Releases only the agreement handle; Ecdh and PeerKey are left to their owners.
        /// </summary>
        public void Dispose()
        {
            if (this.sharedSecret != null)
            {
                this.sharedSecret.Dispose();
                this.sharedSecret = null;
            }
        }

        /// <summary>
        /// Fills the salt with fresh random bytes, reusing the existing 20-byte array, and drops
        /// the sending key that was derived from the old salt.
        /// </summary>
        public void GenerateSalt(RandomNumberGenerator rng)
        {
            if (rng == null)
            {
                throw new ArgumentNullException(nameof(rng));
            }

            if (salt == null)
            {
                salt = new byte[20];
            }

            rng.GetBytes(this.salt);
            this.sendingKey = null;
        }

        /// <summary>
        /// Only the first 20 bytes are copied; any extra bytes are ignored, and fewer than 20
        /// throw.
        /// </summary>
        public void SetSalt(byte[] saltBytes)
        {
            if (saltBytes == null)
            {
                throw new ArgumentNullException(nameof(saltBytes));
            }

            if (saltBytes.Length < 20)
            {
                throw new ArgumentException("Must supply at least 20 bytes of salt data.", nameof(saltBytes));
            }

            if (salt == null)
            {
                salt = new byte[20];
            }

            Array.Copy(saltBytes, this.salt, 20);
            this.sendingKey = null;
        }

        /// <summary>
        /// Checks that output can hold the whole sealed message (28 + length + 16 bytes) before
        /// writing into it from the start.
        /// </summary>
        public int Encrypt(byte[] plaintext, int offset, int length, int messageNum, byte[] output)
        {
            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            if (output.Length < 28 + length + 16)
            {
                throw new ArgumentException("Output buffer too small.", nameof(output));
            }

            // A MemoryStream over an existing array cannot grow, so the size check above is what
            // keeps the writes in bounds.
            return Encrypt(plaintext, offset, length, messageNum, new MemoryStream(output));
        }

        /// <summary>
        /// Writes header, ciphertext and tag to output and returns the sealed length. The length is
        /// computed from the input, not counted from what was written.
        /// </summary>
        public int Encrypt(byte[] plaintext, int offset, int length, int messageNum, Stream output)
        {
            if (plaintext == null)
            {
                throw new ArgumentNullException(nameof(plaintext));
            }

            if (offset < 0 || offset > plaintext.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "The data offset is outside the bounds of the array.");
            }

            if (length < 0 || offset + length > plaintext.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "The data length is outside the bounds of the array.");
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            if (salt == null)
            {
                throw new InvalidOperationException("Salt data must be provided.");
            }


            if (this.sharedSecret == null)
            {
                if (Ecdh == null)
                {
                    throw new InvalidOperationException("The Ecdh property must be set.");
                }

                if (PeerKey == null)
                {
                    throw new InvalidOperationException("The PeerKey property must be set.");
                }

                // Derived lazily and kept, so later messages with the same keys skip the ECDH
                // step.
                this.sharedSecret = this.ecdh.DeriveSecretAgreementHandle(this.peerKey);
            }

            if (this.sendingKey == null)
            {
                // Keyed from salt bytes 0 to 15, the same 16 bytes written as the header, so
                // Decrypt can derive the same key from the header.
                sendingKey = DeriveKey(salt, 0);
            }

            // IV layout: bytes 0 to 3 are salt bytes 16 to 19, bytes 4 to 7 stay zero, and bytes 8
            // to 11 hold messageNum.
            byte[] iv = new byte[12];
            Array.Copy(salt, 16, iv, 0, 4);
            byte[] messageNumBytes = BitConverter.GetBytes(messageNum);
            // Writes the BitConverter bytes in reverse order. On a little-endian machine,
            // messageNum 1 (bytes 01 00 00 00) lands as 00 00 00 01.
            for (int i = 0; i < 4; i++)
            {
                iv[8 + i] = messageNumBytes[3 - i];
            }

            // The header gets 16 salt bytes plus the full IV: 28 bytes that Decrypt later reads
            // back at fixed offsets.
            output.Write(salt, 0, 16);
            output.Write(iv, 0, 12);

            // GCM output is as long as its input, so 10 plaintext bytes give 28 + 10 + 16 = 54.
            int encryptedMessageLength = 28 + length + 16;

            using (AuthenticatedAesCng aes = new AuthenticatedAesCng())
            {
                aes.Key = this.sendingKey;
                aes.IV = iv;
                aes.CngMode = CngChainingMode.Gcm;

                using (IAuthenticatedCryptoTransform encryptor = aes.CreateAuthenticatedEncryptor())
                {
                    // The last argument keeps output open after the CryptoStream is disposed, so
                    // the tag can still be written after it.
                    using (CryptoStream xfs = new CryptoStream(output, encryptor, CryptoStreamMode.Write, true))
                    {
                        xfs.Write(plaintext, offset, length);
                        xfs.FlushFinalBlock();
                        // The tag can be read only after FlushFinalBlock has finished the
                        // encryption, and it goes after the ciphertext.
                        byte[] tag = encryptor.GetTag();
                        output.Write(tag, 0, 16);
                    }
                }
            }

            return encryptedMessageLength;
        }

        /// <summary>
        /// Opens one sealed message held at sealedBytes[offset..offset+length) into plaintext,
        /// which starts at index 0, and returns the plaintext length.
        /// </summary>
        public int Decrypt(byte[] sealedBytes, int offset, int length, byte[] plaintext, out int messageNum)
        {
            if (sealedBytes == null)
            {
                throw new ArgumentNullException(nameof(sealedBytes));
            }

            if (length < 28 + 16)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "The data length is too short.");
            }

            if (plaintext == null)
            {
                throw new ArgumentNullException(nameof(plaintext));
            }

            // The plaintext is length - 44 bytes; for example, a 54-byte message needs at least
            // 10.
            if (plaintext.Length < length - 28 - 16)
            {
                throw new ArgumentException("The output buffer is too small.", nameof(plaintext));
            }

            if (this.sharedSecret == null)
            {
                if (Ecdh == null)
                {
                    throw new InvalidOperationException("The Ecdh property must be set.");
                }

                if (PeerKey == null)
                {
                    throw new InvalidOperationException("The PeerKey property must be set.");
                }

                this.sharedSecret = this.ecdh.DeriveSecretAgreementHandle(this.peerKey);
            }

            // The key is derived from this message's own header salt, not from this.salt, so no
            // salt needs to be set to decrypt.
            byte[] receivingKey = DeriveKey(sealedBytes, offset);

            byte[] iv = new byte[12];
            // The whole 12-byte IV, messageNum included, is taken from the header as stored.
            Array.Copy(sealedBytes, offset + 16, iv, 0, 12);

            using (AuthenticatedAesCng aes = new AuthenticatedAesCng())
            {
                aes.Key = receivingKey;
                aes.IV = iv;
                aes.CngMode = CngChainingMode.Gcm;

                byte[] tag = new byte[16];
                // The tag is always the last 16 bytes of the message span.
                Array.Copy(sealedBytes, offset + length - 16, tag, 0, 16);
                aes.Tag = tag;

                using (MemoryStream ms = new MemoryStream(plaintext, true))
                {
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        using (CryptoStream xfs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                        {
                            // The ciphertext sits between the 28-byte header and the 16-byte tag.
                            xfs.Write(sealedBytes, offset + 28, length - 28 - 16);
                            xfs.FlushFinalBlock();
                            // messageNum is read only after the flush, so it is returned only once
                            // the tag check has passed.
                            messageNum = ReadMessageNum(sealedBytes, offset);
                            return length - 28 - 16;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The stream form of Decrypt: length covers header, ciphertext and tag, and exactly that
        /// many bytes are consumed from input.
        /// </summary>
        public int Decrypt(Stream input, int length, byte[] plaintext, out int messageNum)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (length < 28 + 16)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "The data length is too short.");
            }

            if (plaintext == null)
            {
                throw new ArgumentNullException(nameof(plaintext));
            }

            if (plaintext.Length < length - 28 - 16)
            {
                throw new ArgumentException("The output buffer is too small.", nameof(plaintext));
            }

            if (this.sharedSecret == null)
            {
                if (Ecdh == null)
                {
                    throw new InvalidOperationException("The Ecdh property must be set.");
                }

                if (PeerKey == null)
                {
                    throw new InvalidOperationException("The PeerKey property must be set.");
                }

                this.sharedSecret = this.ecdh.DeriveSecretAgreementHandle(this.peerKey);
            }

            // Holds the full 28-byte header: salt for key derivation plus the IV.
            byte[] kdfSalt = new byte[28];
            if (input.Read(kdfSalt, 0, 28) != 28)
            {
                throw new IOException("Unexpected EOF");
            }

            byte[] receivingKey = DeriveKey(kdfSalt, 0);

            byte[] iv = new byte[12];
            Array.Copy(kdfSalt, 16, iv, 0, 12);

            using (AuthenticatedAesCng aes = new AuthenticatedAesCng())
            {
                aes.Key = receivingKey;
                aes.IV = iv;
                aes.CngMode = CngChainingMode.Gcm;

                int remaining = length - 28 - 16;
                byte[] buffer = new byte[remaining];
                // Stream.Read may return fewer bytes than asked for, so this loops until the whole
                // ciphertext is in memory; a return of zero throws.
                while (remaining > 0)
                {
                    int read = input.Read(buffer, buffer.Length - remaining, remaining);
                    if (read <= 0)
                    {
                        throw new IOException("Unexpected EOF");
                    }
                    remaining -= read;
                }
                byte[] tag = new byte[16];
                // A single Read call that must return all 16 tag bytes, or it throws.
                if (input.Read(tag, 0, 16) != 16)
                {
                    throw new IOException("Unexpected EOF");
                }
                // On a stream the tag trails the ciphertext, so the whole body is read first.
                // The tag must be set before the decryptor is created, which takes the tag it
                // checks at FlushFinalBlock.
                aes.Tag = tag;

                using (MemoryStream ms = new MemoryStream(plaintext, true))
                {
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        using (CryptoStream xfs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                        {
                            xfs.Write(buffer, 0, buffer.Length);
                            xfs.FlushFinalBlock();
                            messageNum = ReadMessageNum(kdfSalt, 0);
                            return length - 28 - 16;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the IV's last four bytes of the header at offset back in the reverse of the order
        /// Encrypt wrote them, so messageNum 1 comes back as 1.
        /// </summary>
        private static int ReadMessageNum(byte[] header, int offset)
        {
            byte[] messageNumBytes = new byte[4];
            Array.Copy(header, offset + 24, messageNumBytes, 0, 4);
            Array.Reverse(messageNumBytes);
            return BitConverter.ToInt32(messageNumBytes, 0);
        }

        /// <summary>
        /// For example, 10 gives 54; a negative length gives -1 rather than throwing.
        /// </summary>
        public static int GetEncryptedLength(int plaintextLength)
        {
            if (plaintextLength < 0)
            {
                return -1;
            }
            else
            {
                return 28 + plaintextLength + 16;
            }
        }

        

        /// <summary>
        /// Inverse of GetEncryptedLength: 54 gives 10, 44 gives 0, and anything under 44 gives -1.
        /// </summary>
        public static int GetPlaintextLength(int encryptedLength)
        {
            if (encryptedLength < 28 + 16)
            {
                return -1;
            }
            else
            {
                return encryptedLength - 28 - 16;
            }
        }


        /// <summary>
        /// Derives the 32-byte AES key in two steps. CNG's HMAC KDF turns the agreement into an
        /// HMAC key, keyed by 16 salt bytes at offset padded with zeros. That key then HMAC-SHA256s
        /// KdfContext to give the result.
        /// </summary>
        private byte[] DeriveKey(byte[] kdfsalt, int offset)
        {
            IntPtr pHMACKey = IntPtr.Zero;
            IntPtr pKdfParams = IntPtr.Zero;
            IntPtr pszHMAC = Marshal.StringToHGlobalUni(@"SHA256");
            try
            {
                // Build the 32 byte HMAC secret which is our salt and padding
                pHMACKey = Marshal.AllocHGlobal(32);
                // Only 16 salt bytes are used; the remaining 16 of the 32-byte HMAC secret are
                // zeroed below.
                Marshal.Copy(kdfsalt, offset, pHMACKey, 16);
                for (int i = 16; i < 32; i++)
                {
                    Marshal.WriteByte(pHMACKey, i, (byte)0);
                }

                // Build the KDF parameters.
                CngNativeMethods.BCryptBuffer[] buffers = new CngNativeMethods.BCryptBuffer[2];
                // Size of one BCryptBuffer struct, used both to allocate the native array and to
                // step between its elements.
                int bufferLength = Marshal.SizeOf(buffers[0]);

                CngNativeMethods.BCryptBufferDesc pKdfParamsDesc = new CngNativeMethods.BCryptBufferDesc();
                pKdfParamsDesc.ulVersion = 0;
                pKdfParamsDesc.cBuffers = 2;
                // pKdfParams is the native array of two BCryptBuffer structs that the descriptor
                // points to; it is freed in finally.
                pKdfParamsDesc.pBuffers = pKdfParams = Marshal.AllocHGlobal(bufferLength * pKdfParamsDesc.cBuffers);

                IntPtr pCurrentBuffer = pKdfParams;

                // First buffer is the hash algorithm
                buffers[0].cbBuffer = 14;
                // The byte count of 14 set just above is "SHA256" as six UTF-16 characters plus
                // the null terminator, matching the StringToHGlobalUni string.
                buffers[0].BufferType = CngNativeMethods.KDF_HASH_ALGORITHM;
                buffers[0].pvBuffer = pszHMAC;
                Marshal.StructureToPtr(buffers[0], pCurrentBuffer, false);

                // Second buffer is the HMAC secret
                buffers[1].cbBuffer = 32;
                buffers[1].BufferType = CngNativeMethods.KDF_HMAC_KEY;
                buffers[1].pvBuffer = pHMACKey;
                // Moves to the second struct slot in the native array.
                pCurrentBuffer += bufferLength;
                Marshal.StructureToPtr(buffers[1], pCurrentBuffer, false);

                // Derive the HMAC key from the secret agreement using our salt value.
                byte[] hmacKey = new byte[32];

                // A nonzero status means derivation failed; it is turned into a
                // CryptographicException.
                if (WindowsCng.NCrypt.NCryptDeriveKey(this.sharedSecret.DangerousGetHandle(),
                    @"HMAC",
                    pKdfParamsDesc,
                    hmacKey,
                    hmacKey.Length,
                    out int cbResult,
                    0) != 0)
                {
                    throw new CryptographicException("Key derivation failed.");
                }

                using (HMACSHA256Cng hmac = new HMACSHA256Cng(hmacKey))
                {
                    // A 32-byte HMAC-SHA256 output becomes the AES key, giving AES-256.
                    return hmac.ComputeHash(MessageSealer.KdfContext);
                }
            }
            finally
            {
                // Runs on success and on failure alike; FreeHGlobal ignores IntPtr.Zero, so
                // pointers never allocated are harmless to free.
                Marshal.FreeHGlobal(pKdfParams);
                Marshal.FreeHGlobal(pHMACKey);
                Marshal.FreeHGlobal(pszHMAC);
            }
        }
    }
}
