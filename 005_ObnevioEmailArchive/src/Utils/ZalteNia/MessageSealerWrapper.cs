/*
 * Turns strings into Base64 sealed text and back using MessageSealer. Each call builds a new
 * sealer keyed with one P-256 key pair, which is stored DPAPI-protected in the authentication
 * directory and created on first use. The sealer's peer is the same key pair's public key, so the
 * agreement is with itself, and any caller on the machine that can read the key file derives the
 * same key. The Safe variants turn any exception into an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CngKey = WindowsCng.CngKey;
using ECDiffieHellmanCng = WindowsCng.ECDiffieHellmanCng;

namespace Obnevio.EmailArchive.Utils.ZalteNia
{
    public class MessageSealerWrapper
    {
        /// <summary>
        /// File name for the stored key inside the authentication directory.
        /// </summary>
        private static readonly string SharedInfo = "keys";
        /// <summary>
        /// Extra entropy passed to DPAPI; Protect and Unprotect must get the same bytes.
        /// </summary>
        private static readonly byte[] SecureKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #region Encryption / Decryption
        /// <summary>
        /// Returns "" for null or empty input. Otherwise it seals the UTF-8 bytes with a fresh
        /// random salt and messageNum 0, so the same text gives different output on each call.
        /// </summary>
        public string EncryptText(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] encryptedBytes = new byte[MessageSealer.GetEncryptedLength(plainTextBytes.Length)];
            using (MessageSealer messageSealer = new MessageSealer())
            {
                InitializeMessageSealer(messageSealer);
                // The byte[] overload fills encryptedBytes, which was sized exactly by
                // GetEncryptedLength.
                messageSealer.Encrypt(plainTextBytes, 0, plainTextBytes.Length, 0, encryptedBytes);
            }
            return Convert.ToBase64String(encryptedBytes);
        }

        public string DecryptText(string sealedText)
        {
            if (string.IsNullOrEmpty(sealedText))
            {
                return string.Empty;
            }

            byte[] sealedTextBytes = Convert.FromBase64String(sealedText);
            // A header-only message (length 0) or a shorter one yields "" without attempting
            // decryption.
            int encryptedTextLength = MessageSealer.GetPlaintextLength(sealedTextBytes.Length);
            if (encryptedTextLength <= 0)
            {
                return string.Empty;
            }

            byte[] decryptedBytes = new byte[encryptedTextLength];
            using (MessageSealer messageSealer = new MessageSealer())
            {
                InitializeMessageSealer(messageSealer);
                // The returned length and messageNum are not needed, because decryptedBytes was
                // sized to the exact plaintext length.
                messageSealer.Decrypt(sealedTextBytes, 0, sealedTextBytes.Length, decryptedBytes, out int messageNum);
            }
            return Encoding.UTF8.GetString(decryptedBytes);
        }

        /// <summary>
        /// Any failure, such as bad Base64, a wrong key or a failed tag check, gives "", which is
        /// the same result as empty input.
        /// </summary>
        public string SafeDecryptText(string sealedText)
        {
            try
            {
                return DecryptText(sealedText);
            }
            catch
            {
                return string.Empty;
            }
        }

        public string SafeEncryptText(string plainText)
        {
            try
            {
                return EncryptText(plainText);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The salt is only used by Encrypt; decryption takes its salt from the message header.
        /// </summary>
        private void InitializeMessageSealer(MessageSealer messageSealer)
        {
            messageSealer.GenerateSalt(new RNGCryptoServiceProvider());
            CngKey cngKey = LoadKey();
            if (cngKey == null)
            {
                // Plaintext export is required so that SaveKey can export the key as a PKCS#8
                // blob.
                CngKey loadedKey = CngKey.Create(CngAlgorithm.ECDiffieHellmanP256, null, new CngKeyCreationParameters { ExportPolicy = CngExportPolicies.AllowPlaintextExport });
                messageSealer.Ecdh = new ECDiffieHellmanCng(loadedKey);
                // Peer and own key are one pair, so the ECDH agreement reproduces from the stored
                // key alone.
                messageSealer.PeerKey = messageSealer.Ecdh.PublicKey;
                SaveKey(loadedKey);
            }
            else
            {
                messageSealer.Ecdh = new ECDiffieHellmanCng(cngKey);
                messageSealer.PeerKey = messageSealer.Ecdh.PublicKey;
            }
        }

        private void SaveKey(CngKey key)
        {
            string dir = LocalDirectoryUtil.GetAuthenticationDirectory();
            if (!Directory.Exists(dir))
            {
                // The directory is created hidden only when it does not exist yet.
                Directory.CreateDirectory(dir).Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            // File.Create overwrites any existing key file.
            using (StreamWriter sr = new StreamWriter(File.Create(Path.Combine(dir, SharedInfo))))
            {
                byte[] bytes = key.Export(CngKeyBlobFormat.Pkcs8PrivateBlob);
                // LocalMachine scope lets any account on this machine unprotect the data, but not
                // another machine.
                byte[] data = ProtectedData.Protect(bytes, SecureKey, DataProtectionScope.LocalMachine);
                sr.WriteLine(Convert.ToBase64String(data));
            }
        }

        /// <summary>
        /// Returns null when no key file exists, which tells InitializeMessageSealer to create and
        /// save a new key.
        /// </summary>
        private CngKey LoadKey()
        {
            byte[] bytes;
            string filePath = Path.Combine(LocalDirectoryUtil.GetAuthenticationDirectory(), SharedInfo);
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (StreamReader sr = new StreamReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                // Only the first line is read, matching the single line SaveKey writes.
                string data = sr.ReadLine();
                bytes = ProtectedData.Unprotect(Convert.FromBase64String(data), SecureKey, DataProtectionScope.LocalMachine);
            }

            return CngKey.Import(bytes, CngKeyBlobFormat.Pkcs8PrivateBlob);
        }
        #endregion
    }
}
