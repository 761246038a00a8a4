// Stand-in for the broker back end: what the order and report servers do once logged in. Orders
// are kept per account; each change is answered on the order connection and reported (35=8, or
// 35=9 for a refused change or delete) on the report connections subscribed for the account,
// numbered per account (34) so that a recovery (35=2) can resend a range.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BrokerServer
{
    public class Order
    {
        public string Market, Bhno, Cseq, SubCseq, Seq, NetNo, Date, Time, Commo, Side, Sign, Price, OrderType, Status;
        public int Qty, LeavesQty, CumQty;

        public string Key { get { return Bhno + Cseq + (Market == "FF" ? SubCseq : ""); } }
    }

    public partial class Broker
    {
        public readonly List<Order> Orders = new List<Order>();
        private readonly Dictionary<string, List<string>> m_dicReports = new Dictionary<string, List<string>>();
        private int m_nSeq = 0;

        public string NextSeq()
        {
            lock (Orders) return (++m_nSeq).ToString().PadLeft(6, '0');
        }

        /// <summary>Numbers the report per account (34), keeps it for recovery and sends it.</summary>
        public void Report(string strMarket, string strKey, string strBody)
        {
            List<string> lstReports;
            lock (m_dicReports)
            {
                if (!m_dicReports.TryGetValue(strMarket + strKey, out lstReports)) m_dicReports[strMarket + strKey] = lstReports = new List<string>();
                strBody = "|34=" + (lstReports.Count + 1) + strBody;
                lstReports.Add(strBody);
            }
            Publish(strMarket, strKey, strBody);
        }

        /// <summary>Reports nFirst..nLast of the account (nLast 0: to the last one).</summary>
        public List<string> StoredReports(string strMarket, string strKey, int nFirst, int nLast)
        {
            lock (m_dicReports)
            {
                List<string> lstReports;
                if (!m_dicReports.TryGetValue(strMarket + strKey, out lstReports)) return new List<string>();
                if (nLast <= 0 || nLast > lstReports.Count) nLast = lstReports.Count;
                return lstReports.Skip(Math.Max(nFirst, 1) - 1).Take(Math.Max(nLast - Math.Max(nFirst, 1) + 1, 0)).ToList();
            }
        }
    }

    public partial class Session
    {
        private void OnSubscribed()
        {
            foreach (Bulletin b in m_Broker.Data.Bulletins.Where(x => x.Market == Market))
                Send("|35=C|75=" + b.Date + "|60=" + b.Time + "|148=" + b.Title + "|58=" + b.Text);
        }

        private void HandleBusiness(string strType, Dictionary<uint, string> dic)
        {
            switch (strType)
            {
                case "01": NewOrder(dic); break;
                case "02":
                case "06":
                case "03": ChangeOrder(strType, dic); break;
                case "2": Recover(dic); break;
                default: Send("|35=9|58=不支援的電文: " + strType); break;
            }
        }

        private bool OwnsAccount(string strBhno, string strCseq, string strSubCseq)
        {
            return AccountRows.Select(r => r.Split(',')).Any(f => f[3] == strBhno && f[4] == strCseq && (Market == "F" || f[8] == strSubCseq));
        }

        private string SubOf(Dictionary<uint, string> dic)
        {
            if (Market != "FF") return "";
            string strSub = Get(dic, 20048);
            return strSub != "" ? strSub : AccountRows.Select(r => r.Split(',')).Where(f => f[3] == Get(dic, 50) && f[4] == Get(dic, 1)).Select(f => f[8]).FirstOrDefault() ?? "";
        }

        private void NewOrder(Dictionary<uint, string> dic)
        {
            Order order = new Order
            {
                Market = Market, Bhno = Get(dic, 50), Cseq = Get(dic, 1), SubCseq = SubOf(dic), Date = DateTime.Now.ToString("yyyyMMdd"),
                Time = DateTime.Now.ToString("HHmmss"), Commo = Get(dic, 55), Side = Get(dic, 54), Sign = Get(dic, 20004) == "-" ? "-" : "+",
                Price = Get(dic, 44), OrderType = Get(dic, 40), Status = "0"
            };
            int nQty;
            string strReason = null;
            if (!OwnsAccount(order.Bhno, order.Cseq, order.SubCseq)) strReason = "帳號未授權";
            else if (!Int32.TryParse(Get(dic, 38), out nQty) || nQty <= 0) strReason = "委託數量錯誤";
            else if (order.Commo == "") strReason = "商品代碼錯誤";
            else if (!SignatureOK(dic)) strReason = "簽章驗證失敗";
            else order.Qty = order.LeavesQty = nQty;

            order.Seq = m_Broker.NextSeq();
            string strNetNo = Get(dic, 41);
            order.NetNo = strNetNo.Trim('0') != "" ? strNetNo : order.Seq;
            if (strReason != null)
            {
                order.Status = "8";
                Answer(dic, ExecutionReport(order, "8", strReason));
                return;
            }
            lock (m_Broker.Orders) m_Broker.Orders.Add(order);
            Answer(dic, ExecutionReport(order, "0", "委託成功"));
            if (order.OrderType == "0")
            {
                // a market order fills at once at its price
                order.CumQty = order.Qty;
                order.LeavesQty = 0;
                order.Status = "2";
                m_Broker.Report(Market, order.Key, ExecutionReport(order, "F", "成交") + "|31=" + order.Price + "|32=" + order.Qty);
            }
        }

        /// <summary>02 reduces the quantity by 38, 06 sets the price to 44, 03 deletes.</summary>
        private void ChangeOrder(string strType, Dictionary<uint, string> dic)
        {
            string strSeq = Get(dic, 37), strNetNo = Get(dic, 41);
            Order order;
            lock (m_Broker.Orders)
                order = m_Broker.Orders.FirstOrDefault(o => o.Market == Market && o.Bhno == Get(dic, 50) && o.Cseq == Get(dic, 1)
                    && (strSeq != "" ? o.Seq == strSeq : o.NetNo == strNetNo));
            string strReason = null;
            int nQty = 0;
            if (order == null || !OwnsAccount(order.Bhno, order.Cseq, order.SubCseq)) strReason = "查無此委託";
            else if (order.LeavesQty == 0) strReason = "委託已無剩餘數量";
            else if (strType == "02" && (!Int32.TryParse(Get(dic, 38), out nQty) || nQty <= 0 || nQty > order.LeavesQty)) strReason = "減量超過剩餘數量";
            else if (!SignatureOK(dic)) strReason = "簽章驗證失敗";
            if (strReason != null)
            {
                string strReject = "|35=9|37=" + strSeq + "|41=" + strNetNo + "|50=" + Get(dic, 50) + "|1=" + Get(dic, 1) + "|434=" + strType + "|58=" + strReason;
                Answer(dic, strReject);
                return;
            }
            string strStatus = "5";
            if (strType == "02") order.LeavesQty -= nQty;
            if (strType == "06")
            {
                order.Price = Get(dic, 44);
                order.Sign = Get(dic, 20004) == "-" ? "-" : "+";
            }
            if (strType == "03") order.LeavesQty = 0;
            if (order.LeavesQty == 0)
            {
                strStatus = "4";
                order.Status = "4";
            }
            Answer(dic, ExecutionReport(order, strStatus, strType == "03" ? "刪單成功" : "改單成功"));
        }

        /// <summary>Resends the account's stored reports 7..16.</summary>
        private void Recover(Dictionary<uint, string> dic)
        {
            string strKey = Get(dic, 50) + Get(dic, 1) + (Market == "FF" ? SubOf(dic) : "");
            if (!IsSubscribed(strKey))
            {
                Send("|35=9|434=2|58=帳號未註冊");
                return;
            }
            int nFirst, nLast;
            Int32.TryParse(Get(dic, 7), out nFirst);
            Int32.TryParse(Get(dic, 16), out nLast);
            foreach (string strReport in m_Broker.StoredReports(Market, strKey, nFirst, nLast)) Send(strReport);
        }

        /// <summary>
        /// On the order connection with the client's 20103 and the signed text 21001, then numbered on
        /// the report connections of the account.
        /// </summary>
        private void Answer(Dictionary<uint, string> dic, string strBody)
        {
            Send(strBody + "|20103=" + Get(dic, 20103) + "|21001=" + Get(dic, 21001));
            if (OwnsAccount(Get(dic, 50), Get(dic, 1), SubOf(dic))) m_Broker.Report(Market, Get(dic, 50) + Get(dic, 1) + SubOf(dic), strBody);
        }

        private static string ExecutionReport(Order o, string strExecType, string strText)
        {
            return "|35=8|150=" + strExecType + "|39=" + o.Status + "|37=" + o.Seq + "|41=" + o.NetNo + "|75=" + o.Date + "|60=" + o.Time
                + "|50=" + o.Bhno + "|1=" + o.Cseq + "|20048=" + o.SubCseq + "|55=" + o.Commo + "|54=" + o.Side + "|38=" + o.Qty
                + "|20004=" + o.Sign + "|44=" + o.Price + "|40=" + o.OrderType + "|151=" + o.LeavesQty + "|14=" + o.CumQty + "|58=" + strText;
        }

        /// <summary>
        /// A signed order (21001 plain text, 21002 signature, 21003 certificate serial, 21004 ID)
        /// must verify with the ID's certificate in the certificate stand-in's folder; an order with
        /// no signature fields passes.
        /// </summary>
        private bool SignatureOK(Dictionary<uint, string> dic)
        {
            if (!dic.ContainsKey(21001) && !dic.ContainsKey(21002)) return true;
            try
            {
                string strFolder = MelratixCAPIATLLib.MelratixCAPI.CertFolder;
                foreach (string strFile in Directory.Exists(strFolder) ? Directory.GetFiles(strFolder, "*.p12") : new string[0])
                {
                    X509Certificate2 cert = new X509Certificate2(strFile, "");
                    if (cert.SerialNumber != Get(dic, 21003) || !cert.Subject.ToUpper().Contains("CN=" + Get(dic, 21004).ToUpper())) continue;
                    return cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(Get(dic, 21001)), Convert.FromBase64String(Get(dic, 21002)),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("signature: " + ex.Message);
            }
            return false;
        }
    }
}
