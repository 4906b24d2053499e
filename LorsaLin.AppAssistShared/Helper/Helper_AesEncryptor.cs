/*
 * Converts text to Base64 ciphertext and back with AES, using the UTF-8 bytes of the key and IV
 * strings directly. AesManaged's defaults apply: CBC mode with PKCS7 padding. Null or whitespace
 * input is returned unchanged in both directions.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LorsaLin.AppAssistShared
{
    public class Helper_AesEncryptor
    {
        public static string Encrypt(string plainText, string EncryptionKey, string EncryptionIV)
        {
            if (string.IsNullOrWhiteSpace(plainText))
            {
                return plainText;
            }

            var encryptedBytes = default(byte[]);

            using (AesManaged aes = new AesManaged())
            {
                // The UTF-8 byte count sets the key size: 16, 24 or 32 bytes select AES-128, 192
                // or 256, and the IV must be 16 bytes, otherwise this call throws. Sixteen ASCII
                // characters give 16 bytes; non-ASCII characters take more.
                var encryptor = aes.CreateEncryptor(Encoding.UTF8.GetBytes(EncryptionKey), Encoding.UTF8.GetBytes(EncryptionIV));
                
                using (var memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(cryptoStream))
                        {
                            writer.Write(plainText);
                        }
                        // Read only after the writer is disposed, because disposing it closes the
                        // CryptoStream, which writes the final padded block.
                        encryptedBytes = memoryStream.ToArray();
                    }
                }
            }
            return System.Convert.ToBase64String(encryptedBytes);

        }

        public static string Decrypt(string cipherText, string EncryptionKey, string EncryptionIV)
        {
            if (string.IsNullOrWhiteSpace(cipherText))
            {
                return cipherText;
            }

            string plaintext = null;
            using (var aes = new AesManaged())
            {

                var decryptor = aes.CreateDecryptor(Encoding.UTF8.GetBytes(EncryptionKey), Encoding.UTF8.GetBytes(EncryptionIV));

                // Spaces are turned back into '+' because Base64 text that passes through URL form
                // decoding has its plus signs turned into spaces.
                using (var memoryStream = new MemoryStream(System.Convert.FromBase64String(cipherText.Replace(" ", "+"))))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream))
                        {
                            plaintext = reader.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
    }
}
