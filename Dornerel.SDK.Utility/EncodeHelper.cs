/*
 * Converts text to and from UTF-8 byte forms: an MD5 digest written as lowercase hex, and Base64
 * encoding and decoding. Each method returns an empty string on any exception. It logs the
 * exception message and passes it back through the ref parameter, which stays untouched on
 * success.
 */
using Dornerel.SDK.Logging;
using System;
using System.Text;
using System.Security.Cryptography;

namespace Dornerel.SDK.Utility
{
    public class EncodeHelper
    {
        /// <summary>
        /// On success the result is 32 hex characters, two for each byte of the 16-byte digest.
        /// </summary>
        public static string getMD5EncodeString(string txtInputString, ref string txtEncodeErrorMessage)
        {
            string md5String = "";
            try
            {
                byte[] initialByte = Encoding.UTF8.GetBytes(txtInputString);

                MD5CryptoServiceProvider MD5Service = new MD5CryptoServiceProvider();
              
                byte[] md5bytes = MD5Service.ComputeHash(initialByte);
                MD5Service.Clear();

                foreach (byte md5result in md5bytes)
                {
                    // ToString("x") drops the leading zero, so PadLeft puts it back: byte 0x0A
                    // gives "a", padded to "0a", which keeps every byte two characters wide.
                    md5String += md5result.ToString("x").PadLeft(2, '0');
                }
            }
            catch (Exception ex)
            {
                txtEncodeErrorMessage = ex.Message.ToString();
                DornerelLogger.Logger.Error(txtEncodeErrorMessage);
            }

            return md5String;
        }

        public static string getBase64EncodeString(string txtInputString, ref string txtEncodeErrorMessage)
        {
            string base64String = "";
            try
            {
                byte[] encodingByte = Encoding.UTF8.GetBytes(txtInputString);
                base64String = Convert.ToBase64String(encodingByte);
               
            }
            catch (Exception ex)
            {
                txtEncodeErrorMessage = ex.Message.ToString();
                DornerelLogger.Logger.Error(txtEncodeErrorMessage);
            }
            return base64String;
        }

        public static string getBase64DecodeString(string txtInputString, ref string txtDecodeErrorMessage)
        {
            string base64String = "";
            try
            {
                // Input that is not valid Base64, or is null, throws here, and the method then
                // returns an empty string.
                byte[] decodingByte = Convert.FromBase64String(txtInputString);
                base64String = Encoding.UTF8.GetString(decodingByte);
            }
            catch (Exception ex)
            {
                txtDecodeErrorMessage = ex.Message.ToString();
                DornerelLogger.Logger.Error(txtDecodeErrorMessage);
            }
            return base64String;
        }
    }
}
