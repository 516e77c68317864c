/*
 * Encrypts and decrypts strings with Rijndael in CBC mode. The key is derived from a fixed
 * passphrase, salt, hash name and iteration count, and the initialization vector comes from a
 * fixed string. Encrypt returns Base64 text with '+', '/' and '=' replaced by '.', '!' and '%'.
 * Decrypt undoes that replacement before decoding, so it accepts only text produced by Encrypt.
 * Both methods read the same constants, so changing any of them makes previously stored ciphertext
 * unreadable.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

namespace Syrilix.SharePoint.UI.Administration.Lists.Security
{
    public class RijndaelCiphering
    {
        // This constant is used to determine the keysize of the encryption algorithm in bits.
        // We divide this by 8 within the code below to get the equivalent number of bytes.
        private static readonly string PASS_PHRASE = "<PASS_PHRASE>";
        private static readonly string SALT_VALUE = "<SALT_VALUE>";
        private static readonly string HASH_ALGORITHM = "MD5";
        private static readonly int PASSWORD_ITERATIONS = 3;
        /// <summary>
        /// The default 128-bit Rijndael block needs exactly 16 IV bytes, so this string must stay
        /// 16 ASCII characters or CreateEncryptor and CreateDecryptor fail.
        /// </summary>
        private static readonly string INIT_VECTOR = "IV_PLACEHOLDER16";
        /// <summary>
        /// This is the key length in bits, so 128 / 8 = 16 bytes are taken from the derived-key
        /// stream.
        /// </summary>
        private static readonly int KEY_SIZE = 128;

        public static string Encrypt(string plainText)
        {
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(INIT_VECTOR);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(SALT_VALUE);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // The same inputs always yield the same key bytes, which is what lets Decrypt rebuild
            // the key on its own.
            PasswordDeriveBytes password = new PasswordDeriveBytes(PASS_PHRASE, saltValueBytes, HASH_ALGORITHM, PASSWORD_ITERATIONS);
            byte[] keyBytes = password.GetBytes(KEY_SIZE / 8);
            RijndaelManaged symAlg = new RijndaelManaged();
            symAlg.Mode = CipherMode.CBC;
            ICryptoTransform encryptor = symAlg.CreateEncryptor(keyBytes, initVectorBytes);

            MemoryStream memStream = new MemoryStream();
            CryptoStream cryptStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write);

            cryptStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock pads and encrypts the last partial block; without it the tail of the
            // plaintext would be lost. For example, 5 UTF-8 bytes become one 16-byte block, which
            // is 24 Base64 characters.
            cryptStream.FlushFinalBlock();

            byte[] cipherTextBytes = memStream.ToArray();

            memStream.Close();
            cryptStream.Close();

            string cipherText = Convert.ToBase64String(cipherTextBytes);
            cipherText = EncodeSpecialCharacters(cipherText);

            return cipherText;
        }

        /// <summary>
        /// Replaces Special Characters like +/= inside of a given String with a corresponding character.
        /// Important to store the encrypted passwords in an xml-File while not mistaking the "<" character etc. 
        /// </summary>
        /// <param name="stringToReplace"></param>
        /// <returns></returns>
        private static string EncodeSpecialCharacters(string stringToReplace)
        {
          // Base64 never uses '.', '!' or '%', so the replacement can be reversed exactly;
          // "ab+c/d==" becomes "ab.c!d%%".
          stringToReplace = stringToReplace.Replace("+", ".");
          stringToReplace = stringToReplace.Replace("/", "!");
          stringToReplace = stringToReplace.Replace("=", "%");

          return stringToReplace;
        }

        internal static string Decrypt(string cipherText)
        {
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(INIT_VECTOR);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(SALT_VALUE);
            
            cipherText = DecodeSpecialCharacters(cipherText);
            // FromBase64String throws FormatException when the text was not produced by Encrypt or
            // has been altered.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            PasswordDeriveBytes password = new PasswordDeriveBytes(PASS_PHRASE, saltValueBytes, HASH_ALGORITHM, PASSWORD_ITERATIONS);
            byte[] keyBytes = password.GetBytes(KEY_SIZE / 8);
            RijndaelManaged symAlg = new RijndaelManaged();
            symAlg.Mode = CipherMode.CBC;
            ICryptoTransform decryptor = symAlg.CreateDecryptor(keyBytes, initVectorBytes);

            MemoryStream memStream = new MemoryStream(cipherTextBytes);
            CryptoStream cryptStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read);

            // The plaintext is never longer than the ciphertext, so this buffer is large enough.
            // Only the decryptedByteCount bytes that Read reports are converted to text, which
            // drops the unused tail left after padding is removed.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            int decryptedByteCount = cryptStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            memStream.Close();
            cryptStream.Close();

            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            return plainText;
        }

        private static string DecodeSpecialCharacters(string stringToReplace)
        {
            stringToReplace = stringToReplace.Replace(".", "+");
            stringToReplace = stringToReplace.Replace("!", "/");
            stringToReplace = stringToReplace.Replace("%", "=");

            return stringToReplace;
        }
    }
}
