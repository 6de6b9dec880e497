/*
 * Encrypts strings to bytes and back with Rijndael, deriving both key and IV from a password
 * through Rfc2898DeriveBytes with a fixed salt. EncryptString and DecryptString are the public
 * pair. Derivation depends only on the password and salt, so the same password yields the same key
 * and IV on both sides, which is what lets DecryptString reverse EncryptString.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WelsaNix.ApplicationUtils
{
    public class CryptoManager
    {

        public CryptoManager() { }


        public static byte[] EncryptString(string text, string password)
        {
            // Get the bytes of the string
            byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(text);

            var salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            var derive = new Rfc2898DeriveBytes(password, salt);
            // GetBytes continues the derived stream, so the key is its first 32 bytes (a 256-bit
            // key) and the IV the next 16; decryption must request them in this same order.
            return Encrypt(bytesToBeEncrypted, derive.GetBytes(32), derive.GetBytes(16));
        }

        public static string DecryptString(byte[] cipherTextBytes, string Password)
        {
            var salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            var derive = new Rfc2898DeriveBytes(Password, salt);
            var decryptedData = Decrypt(cipherTextBytes, derive.GetBytes(32), derive.GetBytes(16));
            // Bytes are decoded as UTF-8, matching the encoding EncryptString applied.
            return Encoding.UTF8.GetString(decryptedData);
        }

        private static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            byte[] encryptedData;
            using (MemoryStream ms = new MemoryStream())
            {
                using (Rijndael alg = Rijndael.Create())
                {
                    alg.Key = Key;
                    alg.IV = IV;
                    // Disposing the CryptoStream flushes the final padded block, so ms is read
                    // only after the inner using closes.
                    using (CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearData, 0, clearData.Length);
                    }
                    encryptedData = ms.ToArray();
                }
            }
            return encryptedData;
        }

        private static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            byte[] decryptedData;
            using (MemoryStream ms = new MemoryStream())
            {
                using (Rijndael alg = Rijndael.Create())
                {
                    alg.Key = Key;
                    alg.IV = IV;
                    using (CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherData, 0, cipherData.Length);
                    }
                    decryptedData = ms.ToArray();
                }
            }
            return decryptedData;
        }
    }
}
