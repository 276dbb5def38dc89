using System;
using System.Security.Cryptography;
using System.Text;

namespace AddModifyO365
{
    /// <summary>
    /// Helpers shared by the windows. Holds no WPF, so the tests compile this file on any OS.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The folder of the running program, with a trailing separator. The suite keeps the
        /// "&lt;tenant&gt;(Office 365)" folders, LBAgent\AddedComps and ActLogs there.
        /// </summary>
        public static string ExecutionPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// AES-256 key for the secrets stored in the registry, derived once from fixed text.
        /// </summary>
        private static readonly byte[] m_arrSecretKey = Rfc2898DeriveBytes.Pbkdf2("AddModifyO365 stored secrets",
            Encoding.UTF8.GetBytes("O365DomainsList"), 10000, HashAlgorithmName.SHA256, 32);

        private const int IV_LENGTH = 16;

        /// <summary>
        /// Encrypts a secret for the registry. The result is Base64 of a fresh IV followed by the
        /// AES-CBC cipher text, so the same secret is stored differently each time.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = m_arrSecretKey;
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                byte[] stored = new byte[IV_LENGTH + cipher.Length];
                aes.IV.CopyTo(stored, 0);
                cipher.CopyTo(stored, IV_LENGTH);
                return Convert.ToBase64String(stored);
            }
        }

        /// <summary>
        /// Reverses EncryptString.
        /// </summary>
        public static string DecryptString(string encryptedText)
        {
            byte[] stored = Convert.FromBase64String(encryptedText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = m_arrSecretKey;
                byte[] plain = aes.DecryptCbc(stored.AsSpan(IV_LENGTH), stored.AsSpan(0, IV_LENGTH));
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
