/*
 * Encrypts and decrypts byte arrays and UTF-8 strings with Triple DES, using a key derived from a
 * static byte array. Every public method funnels into Encrypt(byte[]) or Decrypt(byte[]). Each of
 * those builds a fresh cipher through GetCryptoService, runs one TransformFinalBlock and clears
 * the cipher. The string, Base64 and hex variants only convert between text and bytes around those
 * two calls. No per-instance state exists, so data encrypted by one instance decrypts with any
 * other.
 */
using System;
using System.Security.Cryptography;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StopWatch;
using Lorlelio.Tools.StringUtils;

namespace Lorlelio.Tools.SigAndEnc
{
    public class EncryptionDecryption
    {
        /// <summary>
        /// MD5 of the unchanging m_temp bytes gives a 16-byte value, which Triple DES takes as a
        /// two-part key, so every call yields the same key. ECB mode uses no IV, so output depends
        /// only on key and data, and PKCS7 pads every result to a multiple of 8 bytes.
        /// </summary>
        private SymmetricAlgorithm GetCryptoService()
        {
            TripleDESCryptoServiceProvider crypto = new TripleDESCryptoServiceProvider();
            crypto.Mode = CipherMode.ECB;
            crypto.Padding = PaddingMode.PKCS7;

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            crypto.Key = md5.ComputeHash(m_temp);

            return crypto;
        }


        /// <summary>
        /// encrypt data
        /// </summary>
        public byte[] Encrypt(string in_string)
        {
            byte[] input = Encoding.UTF8.GetBytes(in_string);
            return Encrypt(input);
        }



        /// <summary>
        /// encrypt and convert to base64
        /// </summary>
        public string EncryptToBase64(byte[] in_buffer)
        {
            byte[] enc_buffer = Encrypt(in_buffer);
            // Base64 turns each 3 bytes into 4 characters, so a 16-byte cipher text becomes 24
            // characters; a null from Encrypt makes enc_buffer.Length throw here rather than
            // return null.
            string base64 = Convert.ToBase64String(enc_buffer, 0, enc_buffer.Length);
            return base64;
        }

        public string EncryptToBase64(string in_string)
        {
            byte[] input = Encoding.UTF8.GetBytes(in_string);
            return this.EncryptToBase64(input);
        }


        /// <summary>
        /// encrypt and convert to hex_string
        /// </summary>
        public string EncryptToHex(byte[] in_buffer)
        {
            byte[] enc_buffer = Encrypt(in_buffer);
            StringUtility convert_utility = new StringUtility();
            string hex_string = convert_utility.Byte2Hex(enc_buffer);
            return hex_string;
        }

        public string EncryptToHex(string in_string)
        {
            byte[] input = Encoding.UTF8.GetBytes(in_string);
            return this.EncryptToHex(input);
        }


        /// <summary>
        /// encrypt data
        /// </summary>
        public byte[] Encrypt(byte[] input)
        {
            byte [] output = null;

            try
            {
                SymmetricAlgorithm crypto = GetCryptoService();

                // PKCS7 always adds 1 to 8 bytes: a 10-byte input grows to 16 and an empty one to
                // 8. Any exception, including a null input whose Length cannot be read, is caught
                // below and becomes a null result.
                output = crypto.CreateEncryptor().TransformFinalBlock(input, 0, input.Length);
                crypto.Clear();
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
                output = null;
            }

            return output;
        }

        public byte[] DecryptFromHex(string hex_string)
        {
            StringUtility convert_utility = new StringUtility();
            byte[] enc_buffer = convert_utility.Hex2Byte(hex_string);
            return Decrypt(enc_buffer);
        }

        public string DecryptFromHexToString(string hex_string)
        {
            byte[] result = DecryptFromHex(hex_string);
            string result_string = Encoding.UTF8.GetString(result);
            return result_string;
        }

        public string DecryptFromBase64ToString(string base64_source)
        {
            byte[] result = DecryptFromBase64(base64_source);
            string result_string = Encoding.UTF8.GetString(result);
            return result_string;
        }


        public byte[] DecryptFromBase64(string base64_source)
        {
            // FromBase64String runs outside any catch, so malformed Base64 throws FormatException
            // to the caller instead of yielding null.
            byte[] enc_buffer = Convert.FromBase64String(base64_source);
            return Decrypt(enc_buffer);
        }


        /// <summary>
        /// decrypt data
        /// </summary>
        public byte[] Decrypt(byte[] in_buffer)
        {
            byte[] reval = null;

            try
            {
                SymmetricAlgorithm crypto = GetCryptoService();

                // Unpadding returns the bytes given to Encrypt, e.g. 16 bytes back to 10. Input
                // whose length is not a multiple of 8, or that does not unpad under the fixed key,
                // throws inside the try and comes back as null.
                reval = crypto.CreateDecryptor().TransformFinalBlock(in_buffer, 0, in_buffer.Length);
                crypto.Clear();
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
                reval = null;
            }

            return reval;
        }
   

        // we utilize this to create a unique key for tripleDES
        private static readonly byte[] m_temp = Encoding.UTF8.GetBytes("KEY_MATERIAL_PLACEHOLDER");
    }


}
