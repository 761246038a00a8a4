// Stand-in for the broker back end, which these machines lack: the service center over HTTP
// (http://127.0.0.1:8080/QueryService.aspx) and, per market (F domestic, FF foreign), an order
// server and a report server over TCP on the ports of its data file. It answers from that data
// file and from what the client sends.
//   mono BrokerServer.exe [broker-data.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace BrokerServer
{
    public partial class Broker
    {
        public const int ServiceCenterPort = 8080;   // fixed by ucClient's service URL

        public BrokerData Data { get; private set; }
        private readonly List<Session> m_lstReportSessions = new List<Session>();

        public Broker(BrokerData data)
        {
            Data = data;
        }

        public void AddReportSession(Session session)
        {
            lock (m_lstReportSessions) m_lstReportSessions.Add(session);
        }

        public void RemoveReportSession(Session session)
        {
            lock (m_lstReportSessions) m_lstReportSessions.Remove(session);
        }

        /// <summary>Sends a message to every report connection of the market subscribed for the key.</summary>
        public void Publish(string strMarket, string strKey, string strBody)
        {
            List<Session> lstTargets;
            lock (m_lstReportSessions) lstTargets = m_lstReportSessions.Where(s => s.Market == strMarket && s.IsSubscribed(strKey)).ToList();
            foreach (Session session in lstTargets) session.Send(strBody);
        }

        public static void Main(string[] args)
        {
            string strDataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "broker-data.json");
            Broker broker = new Broker(JsonConvert.DeserializeObject<BrokerData>(File.ReadAllText(strDataFile)));

            new ServiceCenter(broker, ServiceCenterPort).Start();
            foreach (string strMarket in new[] { "F", "FF" })
            {
                new ConnectionServer(broker, strMarket, false, broker.Data.OrderPorts[strMarket]).Start();
                new ConnectionServer(broker, strMarket, true, broker.Data.ReportPorts[strMarket]).Start();
            }
            Console.WriteLine("BrokerServer ready: service center {0}, order ports {1}, report ports {2}", ServiceCenterPort,
                String.Join("/", broker.Data.OrderPorts.Values), String.Join("/", broker.Data.ReportPorts.Values));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
