/*
 * Calls a JSON service with the same request envelope and tcode scheme as BillCenterHelper, but
 * serializes with Json.NET and uses generic types. GetData builds a Request<T_In> through GenStr,
 * posts it as application/json, and deserializes the body into Response<T_Out>. Request,
 * RequestDetail, Response, ResponseDetail and Datalist only define the JSON shape: an outer object
 * with a single r member, whose datalist holds the list l. SvcUser and SvcTimeout are static and
 * shared by every call in the process.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Dornerel.SDK.Utility
{
    /// <summary>
    /// 用 Json 介接的 Service Center
    /// </summary>
    public class JSONServiceCenterHelper
    {
        /// <summary>
        /// 帳號
        /// </summary>
        private static string _SvcUser = string.Empty;
        /// <summary>
        /// 帳號
        /// </summary>
        public static string SvcUser
        {
            get { return _SvcUser; }
            set { _SvcUser = value; }
        }

        /// <summary>
        /// Zero means unset and makes the getter return 60000 ms.
        /// </summary>
        private static int _SvcTimeout = 0;
        /// <summary>
        /// 連線逾時時間(ms)
        /// </summary>
        public static int SvcTimeout
        {
            get { return _SvcTimeout == 0 ? 60000 : _SvcTimeout; }
            set { _SvcTimeout = value; }
        }

        /// <summary>
        /// 查詢
        /// </summary>
        /// <typeparam name="T_In">傳入參數的型別</typeparam>
        /// <typeparam name="T_Out">資料回傳型別</typeparam>
        /// <param name="tUrl">url</param>
        /// <param name="tType">交易類型</param>
        /// <param name="tToken">token</param>
        /// <param name="lsparam">條件參數List</param>
        public static Response<T_Out> GetData<T_In, T_Out>(String tUrl, String tType, String tToken, List<T_In> lsparam)
        {
            // The body is encoded as UTF-8 so that ContentLength counts bytes, not characters.
            string lReqStr = GenStr<T_In>(tType, tToken, lsparam);

            string lResult = string.Empty;

            byte[] Bytes = new byte[lReqStr.Length];//總共要送出的位元資料

            Bytes = System.Text.Encoding.UTF8.GetBytes(lReqStr);

            System.IO.Stream writer = null;
            System.IO.StreamReader reader = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            try
            {

                // This assigns the process-wide ServicePointManager callback, so it also applies
                // to other HttpWebRequests in the application domain.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

                request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(tUrl);
                request.Timeout = SvcTimeout;
                request.Method = "POST";
                request.ContentType = "application/json";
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

                // The body is parsed only after the streams are closed; malformed JSON raises a
                // Json.NET exception, which the generic catch rethrows to the caller.
                return JsonConvert.DeserializeObject<Response<T_Out>>(lResult);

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

        /// <summary>
        /// 產生送出字串
        /// </summary>
        private static string GenStr<T>(String tType, String tToken, List<T> lsparam)
        {
            // A single timestamp is used for reqdate, reqtime and the tcode, so the hash always
            // matches the sent fields.
            DateTime lTime = DateTime.Now;

            String ldate = lTime.ToString("yyyyMMdd");
            String ltime = lTime.ToString("HHmmss");

            Request<T> lreq = new Request<T>();

            lreq.r.svcType = tType;
            lreq.r.svcToken = tToken;
            lreq.r.reqdate = ldate;
            lreq.r.reqtime = ltime;
            lreq.r.sid = _SvcUser;

            lreq.r.tcode = GenCode(tType, tToken, ldate, ltime);

            // The caller's list is assigned by reference and serialized at once, e.g. a
            // List<string> {"A","B"} becomes "datalist":{"l":["A","B"]} inside "r".
            lreq.r.datalist.l = lsparam;

            // Reply-only members of RequestDetail such as respcode stay null and are written as
            // null under Json.NET's default settings.
            return JsonConvert.SerializeObject(lreq);
        }

        /// <summary>
        /// 產生 tcode
        /// </summary>
        private static string GenCode(string tType, String tToken, String tDate, String tTime)
        {
            string lResult = string.Empty;
            // The input string and hashing match BillCenterHelper.GenCode, so both helpers produce
            // the same tcode for the same type, token, date and time.
            string lSAuth = tType + tToken + tDate + tTime + "<TCODE_SALT>";

            Byte[] Results;

            UTF8Encoding enc = new UTF8Encoding();
            Results = enc.GetBytes(lSAuth);
            System.Security.Cryptography.MD5CryptoServiceProvider hashserver = new System.Security.Cryptography.MD5CryptoServiceProvider();
            Byte[] md5 = hashserver.ComputeHash(Results);
            hashserver.Clear();

            foreach (byte item in md5)
            {
                // Each byte is padded to two lowercase hex digits, e.g. 0x0a becomes "0a", giving
                // a 32-character result.
                lResult += item.ToString("x").PadLeft(2, '0');
            }

            return lResult;
        }

        /// <summary>
        /// Ssl憑證驗證
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // The certificate is accepted only when the platform found no SSL policy errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }

    /// <summary>
    /// Serializes as {"r":{...}}; the constructor creates r so that GenStr can fill its fields
    /// without null checks.
    /// </summary>
    public class Request<T>
    {
        public Request()
        {
            r = new RequestDetail<T>();
        }
        public RequestDetail<T> r { get; set; }
    }

    public class RequestDetail<T>
    {
        public RequestDetail()
        {
            // datalist is created here but its l list is not, so l stays null until it is
            // assigned.
            datalist = new Datalist<T>();
        }

        /// <summary>
        /// 交易類型
        /// </summary>
        public String svcType { get; set; }

        /// <summary>
        /// 驗證碼
        /// </summary>
        public String svcToken { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public String reqdate { get; set; }

        /// <summary>
        /// 時間
        /// </summary>
        public String reqtime { get; set; }

        /// <summary>
        /// 帳號
        /// </summary>
        public String sid { get; set; }

        /// <summary>
        /// 交易碼
        /// </summary>
        public String tcode { get; set; }

        /// <summary>
        /// 回應代碼
        /// </summary>
        public String respcode { get; set; }

        /// <summary>
        /// 回應訊息
        /// </summary>
        public String respmsg { get; set; }

        /// <summary>
        /// 回應 IP
        /// </summary>
        public String respip { get; set; }

        /// <summary>
        /// 回應日期
        /// </summary>
        public String respdate { get; set; }

        /// <summary>
        /// 回應時間
        /// </summary>
        public String resptime { get; set; }

        /// <summary>
        /// 條件參數或回傳參數 List
        /// </summary>
        public Datalist<T> datalist { get; set; }

    }

    public class Response<T>
    {
        public Response()
        {
            // Because r is created up front, a body with no "r" member still yields a non-null r
            // whose fields are null.
            r = new ResponseDetail<T>();
        }

        /// <summary>
        /// 回應內容
        /// </summary>
        public ResponseDetail<T> r { get; set; }

        /// <summary>
        /// Serializes the whole response back to JSON, e.g. for logging.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class ResponseDetail<T>
    {
        public ResponseDetail()
        {
            // As in RequestDetail, datalist exists from construction, but l stays null when the
            // reply omits it.
            datalist = new Datalist<T>();
        }

        /// <summary>
        /// 交易類型
        /// </summary>
        public String svcType { get; set; }

        /// <summary>
        /// 驗證碼
        /// </summary>
        public String svcToken { get; set; }

        /// <summary>
        /// 回應代碼
        /// </summary>
        public String respcode { get; set; }

        /// <summary>
        /// 回應訊息
        /// </summary>
        public String respmsg { get; set; }

        /// <summary>
        /// 回應日期
        /// </summary>
        public String respdate { get; set; }

        /// <summary>
        /// 回應時間
        /// </summary>
        public String resptime { get; set; }

        /// <summary>
        /// 回傳參數 List
        /// </summary>
        public Datalist<T> datalist { get; set; }
    }

    public class Datalist<T>
    {
        /// <summary>
        /// Holds the parameters in a request and the returned rows in a response; its JSON name is
        /// l.
        /// </summary>
        public List<T> l { get; set; }
    }
}
