// Stand-in for the broker's order and report servers: ucClient's framing (an 18-byte
// "8=Melratix|9=NNNNN" head, then Base64 of the Rijndael-encrypted UTF-16 text), DefaultKey until
// login, then a fresh key per connection; login, heartbeat, subscription and logout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dornerel.API.Future.Client;

namespace BrokerServer
{
    public class ConnectionServer
    {
        private readonly Broker m_Broker;
        private readonly string m_strMarket;
        private readonly bool m_isReport;
        private readonly TcpListener m_Listener;

        public ConnectionServer(Broker broker, string strMarket, bool isReport, int nPort)
        {
            m_Broker = broker;
            m_strMarket = strMarket;
            m_isReport = isReport;
            m_Listener = new TcpListener(IPAddress.Loopback, nPort);
        }

        public void Start()
        {
            m_Listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    Session session = new Session(m_Broker, m_strMarket, m_isReport, m_Listener.AcceptTcpClient());
                    Thread worker = new Thread(session.Run);
                    worker.IsBackground = true;
                    worker.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }

    public partial class Session
    {
        private static readonly Encoding Big5 = Encoding.GetEncoding("Big5");
        private readonly Broker m_Broker;
        private readonly TcpClient m_Client;
        private readonly NetworkStream m_Stream;
        private readonly object m_lockSend = new object();
        private ICryptoTransform m_Encryptor = ucClient.CreateEncryptor(ucClient.DefaultKey);
        private ICryptoTransform m_Decryptor = ucClient.CreateDecryptor(ucClient.DefaultKey);
        private readonly HashSet<string> m_setKeys = new HashSet<string>();

        public string Market { get; private set; }
        public bool IsReport { get; private set; }
        public Customer Customer { get; private set; }
        public List<string> AccountRows { get; private set; }

        public Session(Broker broker, string strMarket, bool isReport, TcpClient client)
        {
            m_Broker = broker;
            Market = strMarket;
            IsReport = isReport;
            m_Client = client;
            m_Stream = client.GetStream();
        }

        public bool IsSubscribed(string strKey)
        {
            lock (m_setKeys) return m_setKeys.Contains(strKey);
        }

        public void Run()
        {
            try
            {
                byte[] byHead = new byte[18];
                while (ReadExact(byHead))
                {
                    string strHead = Big5.GetString(byHead);
                    if (!strHead.StartsWith("8=Melratix|9=")) break;
                    byte[] byBody = new byte[Int32.Parse(strHead.Substring(13, 5))];
                    if (!ReadExact(byBody)) break;
                    string strText = ucClient.Decrypt(Big5.GetString(byBody), m_Decryptor);
                    if (!Handle(strText, ParseFIX(strText))) break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("{0} {1}: {2}", Market, IsReport ? "report" : "order", ex.Message);
            }
            finally
            {
                m_Broker.RemoveReportSession(this);
                m_Client.Close();
            }
        }

        /// <summary>Returns false when the connection is to close.</summary>
        private bool Handle(string strText, Dictionary<uint, string> dic)
        {
            string strType = Get(dic, 35);
            if (strType == "A") return Login(dic);
            if (strType == "5") return false;
            if (Customer == null)
            {
                Send("|35=9|58=尚未登入");
                return true;
            }
            switch (strType)
            {
                case "0":
                    Send("|35=0");
                    break;
                case "r":
                    Subscribe(Get(dic, 20100));
                    break;
                default:
                    HandleBusiness(strType, dic);
                    break;
            }
            return true;
        }

        /// <summary>
        /// 553/554 (ID and MD5 password), or 556=Y with 557/558 (branch and account); 20104 M or S
        /// with 20048 for the parent and sub-account logins of the foreign market.
        /// </summary>
        private bool Login(Dictionary<uint, string> dic)
        {
            BrokerData data = m_Broker.Data;
            Customer c = Get(dic, 556) == "Y"
                ? data.FindByAccount(Get(dic, 557), Get(dic, 558))
                : data.FindByID(Get(dic, 553));
            string strReason = null;
            List<string> lstRows = null;
            if (c == null) strReason = "查無此客戶";
            else if (!c.CheckPassword(Get(dic, 554))) strReason = "密碼錯誤";
            else
            {
                lstRows = AccountRowsOf(c, Get(dic, 20104), Get(dic, 20048));
                if (lstRows.Count == 0) strReason = Get(dic, 20104) == "" ? "無此市場帳號" : "子帳號不存在";
            }
            if (strReason != null)
            {
                Send("|35=A|20101=1|20102=" + strReason);
                return false;
            }

            string strKey = Guid.NewGuid().ToString().ToUpper();
            Send("|35=A|20101=0|20102=" + String.Join("\n", lstRows) + "|20103=" + strKey);
            lock (m_lockSend)
            {
                m_Encryptor = ucClient.CreateEncryptor(strKey);
                m_Decryptor = ucClient.CreateDecryptor(strKey);
            }
            Customer = c;
            AccountRows = lstRows;
            if (IsReport) m_Broker.AddReportSession(this);
            return true;
        }

        /// <summary>
        /// F rows: F,ID,name,branch,account,multi,currency,status. FF rows add the sub-account [8]:
        /// "" for a plain or parent login, the sub-account for a sub login.
        /// </summary>
        private List<string> AccountRowsOf(Customer c, string strSubMode, string strSubCseq)
        {
            IEnumerable<Account> accounts = c.AccountsOf(Market);
            if (Market == "F")
                return accounts.Select(a => String.Join(",", "F", c.ID, c.Name, a.Bhno, a.Cseq, a.Multi, "NTD", "Y")).ToList();
            if (strSubMode == "M") accounts = accounts.Where(a => a.SubCseqs.Count > 0);
            if (strSubMode == "S") accounts = accounts.Where(a => a.SubCseqs.Contains(strSubCseq));
            string strSub = strSubMode == "S" ? strSubCseq : "";
            return accounts.Select(a => String.Join(",", "FF", c.ID, c.Name, a.Bhno, a.Cseq, a.Multi, "USD", "Y", strSub)).ToList();
        }

        /// <summary>Registers the keys it names that belong to the login's accounts.</summary>
        private void Subscribe(string strKeys)
        {
            HashSet<string> setOwn = new HashSet<string>(AccountRows.Select(r => r.Split(',')).Select(f => f[3] + f[4] + (Market == "FF" ? f[8] : "")));
            List<string> lstKeys = strKeys.Split(',').Where(setOwn.Contains).ToList();
            lock (m_setKeys) m_setKeys.UnionWith(lstKeys);
            Send("|35=r|20100=" + String.Join(",", lstKeys));
            OnSubscribed();
        }

        public void Send(string strBody)
        {
            string strText = "8=Melratix|9=" + Big5.GetByteCount(strBody).ToString().PadLeft(5, '0') + strBody;
            lock (m_lockSend)
            {
                byte[] byWrite = Big5.GetBytes(ucClient.ComposeEncryptMessage(strText, m_Encryptor));
                m_Stream.Write(byWrite, 0, byWrite.Length);
            }
        }

        private bool ReadExact(byte[] byBuffer)
        {
            int nRead = 0;
            while (nRead < byBuffer.Length)
            {
                int n = m_Stream.Read(byBuffer, nRead, byBuffer.Length - nRead);
                if (n <= 0) return false;
                nRead += n;
            }
            return true;
        }

        public static Dictionary<uint, string> ParseFIX(string strText)
        {
            Dictionary<uint, string> dic = new Dictionary<uint, string>();
            foreach (string strPair in strText.Split('|'))
            {
                string[] kv = strPair.Split(new[] { '=' }, 2);
                uint nTag;
                if (kv.Length == 2 && uint.TryParse(kv[0], out nTag) && !dic.ContainsKey(nTag)) dic.Add(nTag, kv[1]);
            }
            return dic;
        }

        public static string Get(Dictionary<uint, string> dic, uint nTag)
        {
            string strValue;
            return dic.TryGetValue(nTag, out strValue) ? strValue : "";
        }
    }
}
