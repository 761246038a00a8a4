// Stand-in for the broker's service center: reads the <r> request of BillCenterHelper, checks its
// tcode, runs the function named in svcToken over the data file and answers respcode, respmsg and
// one <l> per CSV row.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Dornerel.SDK.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrokerServer
{
    public class Result
    {
        public string Code = "000";
        public string Msg = "成功";
        public List<string> Rows = new List<string>();

        public static Result Error(string strCode, string strMsg)
        {
            return new Result { Code = strCode, Msg = strMsg };
        }

        /// <summary>Rows, or "無符合之資料" when there are none.</summary>
        public static Result Of(IEnumerable<string> rows)
        {
            Result result = new Result { Rows = rows.ToList() };
            return result.Rows.Count > 0 ? result : Error("002", "無符合之資料");
        }
    }

    public partial class ServiceCenter
    {
        private readonly Broker m_Broker;
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Dictionary<string, Func<string[], Result>> m_dicFunctions;

        public ServiceCenter(Broker broker, int nPort)
        {
            m_Broker = broker;
            m_Listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
            m_dicFunctions = new Dictionary<string, Func<string[], Result>>
            {
                { "SYS_QVersion", QVersion },
                { "SYS_QFMarketType", QFMarketType },
                { "SYS_Login", Login },
                { "SYS_Login2", Login2 },
                { "SYS_QAccountInfo", QAccountInfo },
                { "SYS_QSignEnhance", QSignEnhance },
                { "SYS_QBulletin", QBulletin },
            };
            AddQueries();
        }

        private BrokerData Data { get { return m_Broker.Data; } }

        public void Start()
        {
            m_Listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx = m_Listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Handle(HttpListenerContext ctx)
        {
            string strAnswer;
            try
            {
                string strBody;
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) strBody = reader.ReadToEnd();
                bool isJson = (ctx.Request.ContentType ?? "").StartsWith("application/json");
                strAnswer = isJson ? HandleJson(strBody) : HandleXml(strBody);
                ctx.Response.ContentType = (isJson ? "application/json" : "text/xml") + "; charset=utf-8";
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("service center: " + ex.Message);
                ctx.Response.StatusCode = 400;
                strAnswer = ex.Message;
            }
            byte[] byAnswer = Encoding.UTF8.GetBytes(strAnswer);
            ctx.Response.OutputStream.Write(byAnswer, 0, byAnswer.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// GenReqStr sends the parameters comma-joined in one &lt;l&gt;, GenStr one &lt;l&gt; each.
        /// </summary>
        private string HandleXml(string strBody)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(strBody);
            Func<string, string> field = name => doc.SelectSingleNode("/r/" + name) == null ? "" : doc.SelectSingleNode("/r/" + name).InnerText;
            XmlNodeList lstParams = doc.SelectNodes("/r/datalist/l");
            string[] strParams = lstParams.Count == 1 ? lstParams[0].InnerText.Split(',')
                : lstParams.Cast<XmlNode>().Select(n => n.InnerText).ToArray();

            Result result = Call(field("svcType"), field("svcToken"), field("reqdate"), field("reqtime"), field("tcode"), strParams);

            StringBuilder sb = new StringBuilder("<r>");
            sb.Append("<svcType>" + SecurityElement.Escape(field("svcType")) + "</svcType>");
            sb.Append("<svcToken>" + SecurityElement.Escape(field("svcToken")) + "</svcToken>");
            sb.Append("<respcode>" + result.Code + "</respcode>");
            sb.Append("<respmsg>" + SecurityElement.Escape(result.Msg) + "</respmsg>");
            sb.Append("<respdate>" + DateTime.Now.ToString("yyyyMMdd") + "</respdate><resptime>" + DateTime.Now.ToString("HHmmss") + "</resptime>");
            sb.Append("<datalist>");
            foreach (string strRow in result.Rows) sb.Append("<l>" + SecurityElement.Escape(strRow) + "</l>");
            sb.Append("</datalist></r>");
            return sb.ToString();
        }

        /// <summary>
        /// JSONServiceCenterHelper's Request shape; each item of datalist.l is a parameter, or, for
        /// an object, its values in order. The answer's rows are arrays of their CSV fields.
        /// </summary>
        private string HandleJson(string strBody)
        {
            JToken r = JObject.Parse(strBody)["r"];
            Func<string, string> field = name => (string)r[name] ?? "";
            JToken l = r["datalist"] == null ? null : r["datalist"]["l"];
            string[] strParams = l == null || l.Type != JTokenType.Array ? new string[0]
                : l.SelectMany(item => item is JValue ? new[] { item } : item.Values<JToken>()).Select(v => (string)v ?? "").ToArray();

            Result result = Call(field("svcType"), field("svcToken"), field("reqdate"), field("reqtime"), field("tcode"), strParams);

            JObject answer = new JObject
            {
                { "svcType", field("svcType") }, { "svcToken", field("svcToken") }, { "respcode", result.Code }, { "respmsg", result.Msg },
                { "respdate", DateTime.Now.ToString("yyyyMMdd") }, { "resptime", DateTime.Now.ToString("HHmmss") },
                { "datalist", new JObject { { "l", new JArray(result.Rows.Select(row => new JArray(row.Split(',')))) } } }
            };
            return new JObject { { "r", answer } }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public Result Call(string strType, string strToken, string strDate, string strTime, string strTcode, string[] strParams)
        {
            if (strTcode != BillCenterHelper.GenCode(strType, strToken, strDate, strTime))
                return Result.Error("901", "tcode 驗證失敗");
            Func<string[], Result> function;
            if (!m_dicFunctions.TryGetValue(strToken, out function))
                return Result.Error("904", "無此功能: " + strToken);
            return function(strParams);
        }

        private static string P(string[] strParams, int nIndex)
        {
            return nIndex < strParams.Length ? strParams[nIndex].Trim() : "";
        }

        #region Login functions

        /// <summary>(market, major version) → the minimum client version of that major.</summary>
        private Result QVersion(string[] p)
        {
            string strMin;
            if (!Data.MinVersions.TryGetValue(P(p, 1), out strMin)) return Result.Error("002", "無符合之資料");
            return Result.Of(new[] { strMin });
        }

        /// <summary>(ID) → ID,name,market type (A both, I domestic, O foreign).</summary>
        private Result QFMarketType(string[] p)
        {
            Customer c = Data.FindByID(P(p, 0));
            if (c == null) return Result.Error("001", "查無此客戶");
            return Result.Of(new[] { c.ID + "," + c.Name + "," + c.MarketType });
        }

        /// <summary>(ID, "", MD5 password, market, kind) → ID,name.</summary>
        private Result Login(string[] p)
        {
            Customer c = Data.FindByID(P(p, 0));
            if (c == null) return Result.Error("001", "查無此客戶");
            if (!c.CheckPassword(P(p, 2))) return Result.Error("003", "密碼錯誤");
            return Result.Of(new[] { c.ID + "," + c.Name });
        }

        /// <summary>("", branch, account, MD5 password, market, kind) → branch,ID,name,account.</summary>
        private Result Login2(string[] p)
        {
            Customer c = Data.FindByAccount(P(p, 1), P(p, 2));
            if (c == null) return Result.Error("001", "查無此帳號");
            if (!c.CheckPassword(P(p, 3))) return Result.Error("003", "密碼錯誤");
            return Result.Of(new[] { P(p, 1) + "," + c.ID + "," + c.Name + "," + P(p, 2) });
        }

        /// <summary>
        /// (market, ID, login mode) or ("FFS", ID, sub-account) → market,ID,order port,report port,
        /// branch,account,multi flag per account.
        /// </summary>
        private Result QAccountInfo(string[] p)
        {
            Customer c = Data.FindByID(P(p, 1));
            if (c == null) return Result.Error("001", "查無此客戶");
            string strMarket = P(p, 0) == "FFS" ? "FF" : P(p, 0);
            IEnumerable<Account> accounts = c.AccountsOf(strMarket);
            if (P(p, 0) == "FFS")
                accounts = accounts.Where(a => P(p, 2) == "" ? a.SubCseqs.Count > 0 : a.SubCseqs.Contains(P(p, 2)));
            if (!Data.OrderPorts.ContainsKey(strMarket)) return Result.Error("002", "無符合之資料");
            return Result.Of(accounts.Select(a => String.Join(",", strMarket, c.ID, Data.OrderPorts[strMarket], Data.ReportPorts[strMarket], a.Bhno, a.Cseq, a.Multi)));
        }

        /// <summary>(ID) → one market,flag row per market.</summary>
        private Result QSignEnhance(string[] p)
        {
            Customer c = Data.FindByID(P(p, 0));
            if (c == null) return Result.Error("001", "查無此客戶");
            return Result.Of(c.SignEnhance.Select(kv => kv.Key + "," + kv.Value));
        }

        #endregion

        /// <summary>(market, date yyyyMMdd) → date,time,title,text of that day's bulletins.</summary>
        private Result QBulletin(string[] p)
        {
            return Result.Of(Data.Bulletins.Where(b => b.Market == P(p, 0) && b.Date == P(p, 1)).Select(b => String.Join(",", b.Date, b.Time, b.Title, b.Text)));
        }
    }
}
