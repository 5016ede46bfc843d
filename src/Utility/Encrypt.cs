using System;
using System.Security.Cryptography;
using System.Text;

namespace ServerCheck.Utility
{
    /// <summary>
    /// Uses a fixed key and IV, so equal inputs always produce equal outputs.
    /// </summary>
    public static class Encrypt
    {
        // Length of key get Bit from string.length. AES-128 bit use 16length string.
        private const string strKey = "PLACEHOLDER_KEY_0123456789ABCDEF";
        private const string strIV = "PLACEHOLDER_IV__";

        public static string EncryptString(string InputText)
        {
            try
            {
                using (AesManaged aesAlg = new AesManaged())
                {
                    // The UTF-8 byte length of strKey must be a valid AES key size, and strIV must
                    // be 16 bytes. Otherwise the setter throws and the method returns "".
                    aesAlg.Key = Encoding.UTF8.GetBytes(strKey);
                    aesAlg.IV = Encoding.UTF8.GetBytes(strIV);

                    byte[] bEncrypted = EncryptStringToBytes_Aes(InputText, aesAlg.Key, aesAlg.IV);
                    return Convert.ToBase64String(bEncrypted);
                }
            }
            catch
            {
                // "" is returned both for an empty input and for any failure, so callers cannot
                // tell the two apart.
                return "";
            }
        }


        public static string DecryptString(string InputText)
        {
            try
            {
                using (AesManaged aesAlg = new AesManaged())
                {
                    aesAlg.Key = Encoding.UTF8.GetBytes(strKey);
                    aesAlg.IV = Encoding.UTF8.GetBytes(strIV);

                    // Input that is not valid Base64, or has the wrong padding after decryption,
                    // throws and ends up as "".
                    byte[] bInputText = Convert.FromBase64String(InputText);
                    return DecryptStringFromBytes_Aes(bInputText, aesAlg.Key, aesAlg.IV);
                }
            }
            catch
            {
                return "";
            }
        }


        private static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            byte[] encrypted;

            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                return new byte[0];
            // Null or empty text gives an empty array, which EncryptString turns into "".
            if (Key == null || Key.Length <= 0)
                return new byte[0];
            if (IV == null || IV.Length <= 0)
                return new byte[0];

            // Create an AesManaged object
            // with the specified key and IV.
            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (var msEncrypt = new System.IO.MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new System.IO.StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(plainText);
                    }
                    // The CryptoStream has to be disposed before ToArray so that the final padded
                    // block is written. With PKCS7 padding, 5 bytes of text become 16 bytes, which
                    // is 24 Base64 characters.
                    encrypted = msEncrypt.ToArray();
                }
            }
            return encrypted;
        }
        private static String DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            string plaintext = null;

            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
                return "";
            if (Key == null || Key.Length <= 0)
                return "";
            if (IV == null || IV.Length <= 0)
                return "";

            // Create an AesManaged object
            // with the specified key and IV.
            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (var msDecrypt = new System.IO.MemoryStream(cipherText))
                {
                    // StreamReader decodes as UTF-8, matching the StreamWriter default on the
                    // encrypt side.
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new System.IO.StreamReader(csDecrypt))
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                }
            }
            return plaintext;
        }
    }
}
