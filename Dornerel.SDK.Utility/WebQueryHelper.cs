/*
 * Sends a single HTTP GET or POST and returns the response body as a string, reporting failure
 * through a ref error message instead of throwing. Both methods install CheckValidationResult as
 * the process-wide certificate callback, apply SvcTimeout, decode the body with the charset the
 * response declares or else UTF-8, and log success or raise an alert on error.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using Dornerel.SDK.Logging;

namespace Dornerel.SDK.Utility
{
    public class WebQueryHelper
    {
        #region 使用net 2.0的方法呼叫webService
        //執行URL查詢
        private string _SvcUrl = string.Empty;
        public string SvcUrl { get { return _SvcUrl; } set { _SvcUrl = value; } }
        private int _SvcTimeout = 0;
        /// <summary>
        /// Zero, the initial value, stands for the default of 60000 ms; any other value, in
        /// milliseconds, is passed to the request as given.
        /// </summary>
        public int SvcTimeout { get { return _SvcTimeout == 0 ? 60000 : _SvcTimeout; } set { _SvcTimeout = value; } }

        public WebQueryHelper() { }
        public WebQueryHelper(string tUrl)
        {
            _SvcUrl = tUrl;
        }
        public WebQueryHelper(string tUrl, int tTimeout)
        {
            _SvcUrl = tUrl;
            _SvcTimeout = tTimeout;
        }

        //執行URL查詢
        public string GetData(string tUrl, ref string tErrorMessage)
        {
            string rtn = string.Empty;

            //IO物件宣告
            StreamReader sr = null;
            HttpWebRequest rqst = null;
            HttpWebResponse resp = null;
            tErrorMessage = string.Empty;
            try
            {
                // ServicePointManager holds one callback for the whole application domain, so this
                // replaces any callback set elsewhere and affects every later HttpWebRequest.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                rqst = (HttpWebRequest)WebRequest.Create(tUrl);//建立連線
                rqst.Timeout = this.SvcTimeout;
                rqst.Method = "GET";
                resp = (HttpWebResponse)rqst.GetResponse();//取得回應
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                // The response's charset is used only when Content-Type names one; an unknown
                // charset makes GetEncoding throw ArgumentException, which is swallowed so UTF-8
                // stays in use.
                try { if (resp != null && (resp.ContentType ?? "").ToLower().Contains("charset=")) encoding = Encoding.GetEncoding(resp.CharacterSet); } catch (ArgumentException) { }
                sr = new StreamReader(resp.GetResponseStream(), encoding);//開啟串流，讀取回應資料
                rtn = sr.ReadToEnd();
                // Closing and nulling here leaves nothing for the finally block to do on the
                // success path.
                resp.Close();
                resp = null;
                sr.Close();
                sr = null;
                rqst = null;
                DornerelLogger.Logger.Info("查詢 " + tUrl + "成功");
            }
            catch (Exception ex)
            {
                // Any exception ends here, including WebException for a non-success status from
                // GetResponse. In that case rtn stays empty, and the error response is closed.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Close();
                DornerelLogger.Alert("", ex.Message);
                // On failure the method returns an empty string, so callers tell a failure from an
                // empty body only by tErrorMessage.
                tErrorMessage = ex.Message;
            }
            finally
            {
                //清理
                if (resp != null)
                {
                    resp.Close ();
                    resp = null;
                    if (sr != null)
                        sr.Close();
                    sr = null;
                }
                if (rqst != null)
                {
                    rqst = null;
                    sr = null;
                }
            }
            return rtn;
        }

        public string PostData(string tUrl, string tContent, string tEncoding, ref string tErrorMessage)
        {
            string content = tContent;
            string rtn = string.Empty;
            // The body is sent as encoded bytes: with UTF-8, "ab台" is 3 characters but 5 bytes,
            // and ContentLength below uses the byte count. A null tContent or an unknown tEncoding
            // throws here, before the try, so that error reaches the caller instead of
            // tErrorMessage.
            byte[] buf = new byte[content.Length];//要發送的資料緩衝區
            buf = System.Text.Encoding.GetEncoding(tEncoding).GetBytes(content);
            Stream sr = null;//IO串流
            StreamReader srIn = null;//StreamReader物件

            //http request/response
            HttpWebRequest rqst = null;
            HttpWebResponse resp = null;
            tErrorMessage = string.Empty;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                rqst = (HttpWebRequest)WebRequest.Create(tUrl);//建立連線
                rqst.Timeout = this.SvcTimeout;
                rqst.Method = "POST";//http-POST
                // The same tEncoding name is announced as the charset of a text/plain body.
                rqst.ContentType = "text/plain;charset=" + tEncoding;
                rqst.ContentLength = buf.Length;
                sr = rqst.GetRequestStream();
                sr.Write(buf, 0, buf.Length);  //將post資料set到http-request
                // GetResponse sends the written body; a non-success status arrives as a
                // WebException handled below, with its response closed there.
                resp = (HttpWebResponse)rqst.GetResponse();//取回應
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                try { if (resp != null && (resp.ContentType ?? "").ToLower().Contains("charset=")) encoding = Encoding.GetEncoding(resp.CharacterSet); } catch (ArgumentException) { }
                srIn = new StreamReader(resp.GetResponseStream(), encoding);//開啟串流讀取回應內容
                rtn = srIn.ReadToEnd();//查詢回應資料
                resp.Close();
                resp = null;
                srIn.Close();
                srIn = null;
                rqst = null;
                //關閉串流
                sr.Close();
                srIn = null;
                DornerelLogger.Logger.Info("查詢 " + tUrl + "成功");
            }
            catch (Exception ex)
            {
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Close();
                DornerelLogger.Alert("", ex.Message);
                tErrorMessage = ex.Message;
            }
            finally
            {
                //清除
                if (resp != null)
                {
                    resp.Close();
                    resp = null;
                    if (srIn != null)
                        srIn.Close();
                    srIn = null;
                }
                if (rqst != null)
                {
                    rqst = null;
                    if (sr != null)
                        sr.Close();
                    srIn = null;
                }

            }
            return rtn;
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors reports no error at all, so name
        /// mismatches and untrusted chains make the request fail with a WebException.
        /// </summary>
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        #endregion
    }
}
