/*
 * Posts XML-shaped requests to a billing service over HTTP(S) and returns the raw response body.
 * GetBillData and GetData share the same transport code and differ only in the body builder:
 * GenReqStr joins all parameters with commas into one <l> element, while GenStr wraps each
 * parameter in its own <l>. Both builders stamp the request with the local date and time and with
 * a tcode from GenCode, which hashes those same values. SvcUser and SvcTimeout are static settings
 * read on every request, so they apply process-wide and should be set before the first call.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Dornerel.SDK.Logging;
using System.Security.Cryptography;

namespace Dornerel.SDK.Utility
{
    public class BillCenterHelper
    {
        /// <summary>
        /// Zero means unset; the getter then returns 60000 ms, which is the timeout given to each
        /// request.
        /// </summary>
        private static int _SvcTimeout = 0;

        public static int SvcTimeout
        {
            set { _SvcTimeout = value; }
            get { return _SvcTimeout == 0 ? 60000 : _SvcTimeout; }
        }

        /// <summary>
        /// Sent as the &lt;sid&gt; element of every request body.
        /// </summary>
        private static String _SvcUser = String.Empty;
        public static String SvcUser
        {
            get
            {
                return _SvcUser;
            }
            set
            {
                _SvcUser = value;
            }
        }

        private static String _SvcType = String.Empty;
        public static String SvcType
        {
            get
            {
                return _SvcType;
            }
            set
            {
                _SvcType = value;
            }
        }

        public static string GetBillData(string tUrl, string tType, String tToken, String[] tParam)
        {
            // The body is encoded as UTF-8 so that ContentLength counts bytes, not characters; a
            // non-ASCII character counts for more than one byte.
            string lReqStr = GenReqStr(tType,tToken,tParam);
            string lResult = string.Empty;

            byte[] Bytes = new byte[lReqStr.Length];//總共要送出的位元資料

            Bytes = System.Text.Encoding.UTF8.GetBytes(lReqStr);

            System.IO.Stream writer = null;
            System.IO.StreamReader reader = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            try
            {

                // This assigns the process-wide ServicePointManager callback, so it governs
                // certificate checks for every HttpWebRequest in the application domain, not only
                // this one.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

                request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(tUrl);
                request.Timeout = SvcTimeout;
                request.Method = "POST";
                request.ContentType = "text/plain";
                request.ContentLength = Bytes.Length;
                writer = request.GetRequestStream();
                writer.Write(Bytes, 0, Bytes.Length);

                // GetResponse throws WebException for non-success HTTP statuses; the catch below
                // closes that error response before rethrowing, so its connection is released.
                response = (System.Net.HttpWebResponse)request.GetResponse();
                System.Text.Encoding encode = System.Text.Encoding.GetEncoding("UTF-8");
                reader = new System.IO.StreamReader(response.GetResponseStream(), encode);

                lResult = reader.ReadToEnd();

                response.Close();
                response = null;
                reader.Close();
                reader = null;
                request = null;
                writer.Close();
                reader = null;

                return lResult;
            }
            catch (WebException e) { if (e.Response != null) e.Response.Close(); throw e; }
            catch (Exception e) { throw e; }
            finally
            {
                // On the success path these were closed already. On the error path they release
                // whatever was opened before the failure.
                if (writer != null) writer.Close();
                if (reader != null) reader.Close();
                if (response != null) response.Close();
            }
        }
        public static string GenReqStr(String tType, String tToken, String[] param) {
            // One timestamp feeds reqdate, reqtime and the tcode, so the hash matches the sent
            // values even if the clock ticks over while the body is built.
            DateTime lTime = DateTime.Now;

            String ldate = lTime.ToString("yyyyMMdd");
            String ltime = lTime.ToString("HHmmss");

            System.Text.StringBuilder tStr = new System.Text.StringBuilder();

            // Values are inserted as they are, with no XML escaping, so callers must pass text
            // that is already valid inside an element.
            tStr.Append("<r>");
            tStr.Append("<svcType>" + tType + "</svcType>");
            tStr.Append("<svcToken>" + tToken + "</svcToken>");
            tStr.Append("<reqdate>" + (ldate) + "</reqdate>");//請放西元年
            tStr.Append("<reqtime>" + (ltime) + "</reqtime>");
            tStr.Append("<sid>" + _SvcUser + "</sid>");
            tStr.Append("<tcode>" + (GenCode(tType,tToken,ldate,ltime))+ "</tcode>");
            tStr.Append("<datalist>");
            tStr.Append("<l>");
            // Example: {"A","B","C"} gives <l>A,B,C</l>; an empty array gives <l></l>; a null
            // array throws NullReferenceException.
            for (int i = 0; i < param.Length; i++) {
                if (i == param.Length - 1)
                {
                    tStr.Append(param[i]);
                }
                else {
                    tStr.Append(param[i] + ",");
                }
            }
            tStr.Append("</l>");
            tStr.Append("</datalist>");
            tStr.Append("</r>");
            return tStr.ToString();
        }
        public static string GetData(string tUrl, string tType, String tToken, String[] tParam)
        {
            // Same transport as GetBillData; only the body comes from GenStr instead of GenReqStr.
            string lReqStr = GenStr(tType, tToken, tParam);
            string lResult = string.Empty;

            byte[] Bytes = new byte[lReqStr.Length];//總共要送出的位元資料

            Bytes = System.Text.Encoding.UTF8.GetBytes(lReqStr);

            System.IO.Stream writer = null;
            System.IO.StreamReader reader = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            try
            {
                
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

                request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(tUrl);
                request.Timeout = SvcTimeout;
                request.Method = "POST";
                request.ContentType = "text/plain";
                request.ContentLength = Bytes.Length;
                writer = request.GetRequestStream();
                writer.Write(Bytes, 0, Bytes.Length);

                response = (System.Net.HttpWebResponse)request.GetResponse();
                System.Text.Encoding encode = System.Text.Encoding.GetEncoding("UTF-8");
                reader = new System.IO.StreamReader(response.GetResponseStream(), encode);
                
                lResult = reader.ReadToEnd();
                
                response.Close();
                response = null;
                reader.Close();
                reader = null;
                request = null;
                writer.Close();
                reader = null;
                
                return lResult;
            }
            catch (WebException e) { if (e.Response != null) e.Response.Close(); throw e; }
            catch (Exception e) { throw e; }
            finally
            {
                if (writer != null) writer.Close();
                if (reader != null) reader.Close();
                if (response != null) response.Close();
            }
        }
        public static string GenStr(String tType, String tToken, String[] param) { 
            DateTime lTime = DateTime.Now;

            String ldate = lTime.ToString("yyyyMMdd");
            String ltime = lTime.ToString("HHmmss");

            System.Text.StringBuilder tStr = new System.Text.StringBuilder();

            tStr.Append("<r>");
            tStr.Append("<svcType>" + tType + "</svcType>");
            tStr.Append("<svcToken>" + tToken + "</svcToken>");
            tStr.Append("<reqdate>" + (ldate) + "</reqdate>");//請放西元年
            tStr.Append("<reqtime>" + (ltime) + "</reqtime>");
            tStr.Append("<sid>" + _SvcUser + "</sid>");
            tStr.Append("<tcode>" + (GenCode(tType, tToken, ldate, ltime)) + "</tcode>");
            tStr.Append("<datalist>");            
            // Example: {"A","B"} gives <l>A</l><l>B</l>; an empty array leaves
            // <datalist></datalist> with no <l> at all.
            for (int i = 0; i < param.Length; i++) {
                tStr.Append("<l>");
                tStr.Append(param[i]);
                tStr.Append("</l>");
            }
            tStr.Append("</datalist>");
            tStr.Append("</r>");
            return tStr.ToString();
        }

        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {           
            // A server certificate is accepted only when the platform reported no SSL policy
            // errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        public static string GenCode(string tType, String tToken, String tDate, String tTime) {
            string lResult = string.Empty;
            // The fields are concatenated without separators and followed by a fixed suffix before
            // MD5 hashing.
            string lSAuth = tType + tToken + tDate + tTime + "<TCODE_SALT>";

            Byte[] Results;
            
            UTF8Encoding enc = new UTF8Encoding();
            Results = enc.GetBytes(lSAuth);
            MD5CryptoServiceProvider hashserver = new MD5CryptoServiceProvider();
            Byte[] md5 = hashserver.ComputeHash(Results);
            hashserver.Clear();

            foreach (byte item in md5)
            {
                // The "x" format gives lowercase hex with no leading zero, so PadLeft keeps each
                // byte at two characters: 0x0a gives "a", then "0a". The 16-byte MD5 therefore
                // always yields 32 characters.
                lResult += item.ToString("x").PadLeft(2, '0');
            }

            return lResult;
        }
    }
}
