using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This public class represents a collection of encryption functions.
    /// </summary>
    public abstract class Encryption
    {
        /// <summary>
        /// Encrypts the specified string value with the specified password.
        /// </summary>
        /// <param name="value">The string value to encrypt.</param>
        /// <param name="password">Password to use when encrypting.</param>
        /// <returns>If successful, a string representing the encrypted value is returned (base64 encoded).</returns>
        public static string Encrypt(string value, string password)
        {
            byte[] encryptedData;
            var UTF8 = new System.Text.UTF8Encoding();
            // The UTF-8 bytes of the password are hashed with MD5 to 16 bytes, a key length
            // TripleDES accepts, so a password of any length maps to a usable key. Encrypt and
            // Decrypt must keep this same derivation, mode and padding, or earlier output will no
            // longer decrypt.
            var md5 = new MD5CryptoServiceProvider();
            var md5data = md5.ComputeHash(UTF8.GetBytes(password));
            var tripleDES = new TripleDESCryptoServiceProvider();
            tripleDES.Key = md5data;
            // PKCS7 always pads to whole 8-byte blocks. A 5-byte value becomes 8 bytes (12 Base64
            // characters), and an 8-byte value gains a full padding block, becoming 16 bytes (24
            // characters).
            tripleDES.Mode = CipherMode.ECB;
            tripleDES.Padding = PaddingMode.PKCS7;

            try
            {
                byte[] plainText = UTF8.GetBytes(value);
                ICryptoTransform crypt = tripleDES.CreateEncryptor();
                encryptedData = crypt.TransformFinalBlock(plainText, 0, plainText.Length);
                return Convert.ToBase64String(encryptedData);
            }
            catch
            {
                return value;
            }
            finally
            {
                // Clear releases the key material and provider resources on every path, including
                // after an exception.
                tripleDES.Clear();
                md5.Clear();
            }
        }

        /// <summary>
        /// Encrypts the specified array of string values with the specified password.
        /// </summary>
        /// <param name="values">Collection of string values to encrypt.</param>
        /// <param name="password">Password to use during encryption.</param>
        /// <returns>If successful, a base64 encoded string representing the encrypted values is returned.</returns>
        public static IEnumerable<string> Encrypt(IEnumerable<string> values, string password)
        {
            var encryptedList = new List<string>();
            byte[] encryptedData;

            var UTF8 = new System.Text.UTF8Encoding();
            var md5 = new MD5CryptoServiceProvider();
            var md5data = md5.ComputeHash(UTF8.GetBytes(password));
            var tripleDES = new TripleDESCryptoServiceProvider();
            tripleDES.Key = md5data;
            tripleDES.Mode = CipherMode.ECB;
            tripleDES.Padding = PaddingMode.PKCS7;

            try
            {
                // All values share one key, and each is encrypted and Base64-encoded as a separate
                // message, so the output keeps the input order and count.
                foreach (string value in values)
                {
                    byte[] plainText = UTF8.GetBytes(value);
                    ICryptoTransform crypt = tripleDES.CreateEncryptor();
                    encryptedData = crypt.TransformFinalBlock(plainText, 0, plainText.Length);
                    encryptedList.Add(Convert.ToBase64String(encryptedData));
                }

                return encryptedList;
            }
            catch
            {
                return values;
            }
            finally
            {
                tripleDES.Clear();
                md5.Clear();
            }
        }

        /// <summary>
        /// Decrypts the specified value with the specified password.
        /// </summary>
        /// <param name="value">The value to decrypt.</param>
        /// <param name="password">The password to use during encryption.</param>
        /// <returns>If successful, the decrypted string is returned.</returns>
        public static string Decrypt(string value, string password)
        {
            byte[] decryptedData;
            var UTF8 = new System.Text.UTF8Encoding();
            var md5 = new MD5CryptoServiceProvider();
            var md5data = md5.ComputeHash(UTF8.GetBytes(password));
            var tripleDES = new TripleDESCryptoServiceProvider();
            tripleDES.Key = md5data;
            tripleDES.Mode = CipherMode.ECB;
            tripleDES.Padding = PaddingMode.PKCS7;

            try
            {
                // The input must be Base64 text produced by Encrypt with the same password, so its
                // decoded length is a whole number of 8-byte blocks.
                byte[] plainText = Convert.FromBase64String(value);
                ICryptoTransform crypt = tripleDES.CreateDecryptor();
                decryptedData = crypt.TransformFinalBlock(plainText, 0, plainText.Length);
                return UTF8.GetString(decryptedData);
            }
            catch
            {
                return value;
            }
            finally
            {
                tripleDES.Clear();
                md5.Clear();
            }
        }

        /// <summary>
        /// Decrypts the specified values with the specified password.
        /// </summary>
        /// <param name="values">Collection of values to decrypt.</param>
        /// <param name="password">The password to use during decryption.</param>
        /// <returns>If successful, the collection of decrypted strings is returned.</returns>
        public static IEnumerable<string> Decrypt(IEnumerable<string> values, string password)
        {
            var decryptedList = new List<string>();
            byte[] decryptedData;

            var UTF8 = new System.Text.UTF8Encoding();
            var md5 = new MD5CryptoServiceProvider();
            var md5data = md5.ComputeHash(UTF8.GetBytes(password));
            var tripleDES = new TripleDESCryptoServiceProvider();
            tripleDES.Key = md5data;
            tripleDES.Mode = CipherMode.ECB;
            tripleDES.Padding = PaddingMode.PKCS7;

            try
            {
                // Values are decoded in order. A single value that is not valid Base64, or that
                // fails decryption, ends the loop for the whole collection.
                foreach (string value in values)
                {
                    byte[] plainText = Convert.FromBase64String(value);
                    ICryptoTransform crypt = tripleDES.CreateDecryptor();
                    decryptedData = crypt.TransformFinalBlock(plainText, 0, plainText.Length);
                    decryptedList.Add(UTF8.GetString(decryptedData));
                }

                return decryptedList;
            }
            catch
            {
                return values;
            }
            finally
            {
                tripleDES.Clear();
                md5.Clear();
            }
        }

        /// <summary>
        /// Computes and returns a checksum for the provided file path.
        /// </summary>
        /// <param name="filename">The path to the file to compute the checksum for.</param>
        /// <returns>If successful, a string representing the check sum value is returned.</returns>
        public static string ComputeChecksum(string filename)
        {
            // The file is opened read-only and closed before returning. The result is MD5 in
            // BitConverter text form: 16 bytes as uppercase hex pairs joined by hyphens, 47
            // characters in all.
            using (var checksumProvider = System.Security.Cryptography.MD5.Create())
            {
                using (var f = System.IO.File.OpenRead(filename))
                {
                    return System.BitConverter.ToString(checksumProvider.ComputeHash(f));
                }
            }
        }

        /// <summary>
        /// Computes and returns a checksum for the provided stream.
        /// </summary>
        /// <param name="stream">The stream to compute the checksum on.</param>
        /// <returns>If successful, a string representing the checksum is returned.</returns>
        public static string ComputeChecksum(Stream stream)
        {
            using (var checksumProvider = System.Security.Cryptography.MD5.Create())
            {
                // Hashing starts at the stream's current position and reads to its end. The stream
                // is neither rewound nor closed here; the caller owns it and must reset its
                // position to reuse it.
                return System.BitConverter.ToString(checksumProvider.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Computes a checksum on the given byte buffer.
        /// </summary>
        /// <param name="value">The buffer to be computed on.</param>
        /// <param name="offset">The offset to begin the checksum from.</param>
        /// <param name="count">The number of bytes to be computed.</param>
        /// <returns>if successful, a string representing the checksum of the given buffer is returned.</returns>
        public static string ComputeChecksum(byte[] value, int offset, int count)
        {
            using (var checksumProvider = System.Security.Cryptography.MD5.Create())
            {
                // offset and count must lie within the buffer, or ComputeHash throws.
                return System.BitConverter.ToString(checksumProvider.ComputeHash(value, offset, count));
            }
        }

        /// <summary>
        /// Computes a checksum on the given byte buffer.
        /// </summary>
        /// <param name="value">The byte array to be computed on.</param>
        /// <returns>If successful, a string representing the checksum of the specified byte buffer is returned.</returns>
        public static string ComputeChecksum(byte[] value)
        {
            // A null buffer fails on value.Length before any hashing.
            return Encryption.ComputeChecksum(value, 0, value.Length);
        }
    }
}
