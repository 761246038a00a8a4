// Stand-in for the broker's service center: the query functions. Each answers the records of the
// data file for that function, and the orders the order servers hold, filtered by the client's
// parameters in ucClient's order (an empty parameter, or a field a record does not have, matches).
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrokerServer
{
    public class Record
    {
        public string Function { get; set; }
        public string Bhno { get; set; }
        public string Cseq { get; set; }
        public string SubCseq { get; set; }
        public string Currency { get; set; }
        public string Group { get; set; }
        public string Trade { get; set; }
        public string Type { get; set; }
        public string Date { get; set; }
        public string Commo { get; set; }
        public string Row { get; set; }
    }

    public partial class BrokerData
    {
        public List<Record> Records { get; set; } = new List<Record>();
    }

    public partial class ServiceCenter
    {
        /// <summary>The role of each parameter, in the order ucClient sends them ("-": not used).</summary>
        private static readonly Dictionary<string, string[]> QueryParams = new Dictionary<string, string[]>
        {
            { "F_QQRYSFINA", new[] { "Bhno", "Cseq", "Currency", "Group", "Trade" } },
            { "FF_QRYFINAA", new[] { "Bhno", "Cseq" } },
            { "FF_QQRYSFNAA", new[] { "Bhno", "Cseq", "Group", "Trade" } },
            { "FC_QQRYMNYAL", new[] { "Bhno", "Cseq" } },
            { "FC_QCASHA", new[] { "Bhno", "Cseq", "SDate", "EDate" } },
            { "FF_QCASHA", new[] { "Bhno", "Cseq", "SDate", "EDate" } },
            { "F_QQRYSKEEP", new[] { "Bhno", "Cseq", "Group", "Trade", "Type" } },
            { "F_QQRYKEEPA", new[] { "Bhno", "Cseq", "Type" } },
            { "F_QQRYKEEPC", new[] { "Bhno", "Cseq" } },
            { "FF_QTRYKEEPA", new[] { "Bhno", "Cseq" } },
            { "FF_QTRYSKEEP", new[] { "Bhno", "Cseq", "Group", "Trade" } },
            { "FF_QARYSKEEP", new[] { "Bhno", "Cseq", "Group", "Trade" } },
            { "FF_QARYKEEPA", new[] { "Bhno", "Cseq" } },
            { "F_QQRYCOVER", new[] { "Bhno", "Cseq" } },
            { "FF_QQRYCOVEA", new[] { "Bhno", "Cseq" } },
            { "FF_QQRYSCOVE", new[] { "Bhno", "Cseq", "Group", "Trade" } },
            { "F_QHFTRH", new[] { "Bhno", "Cseq", "SDate", "EDate" } },
            { "FF_QHFFTRH", new[] { "Bhno", "Cseq", "SDate", "EDate" } },
            { "F_QCommo", new string[0] },
            { "F_QCommoYM", new string[0] },
            { "FF_QCommo", new string[0] },
            { "FF_QCommoYM", new string[0] },
            { "FF_QExchange", new string[0] },
            { "FF_QCURRATE", new string[0] },
            { "F_QQuoteInfo", new[] { "Commo" } },
            { "F_QTOrder", new[] { "Bhno", "Cseq", "-", "Type" } },
            { "FF_QTOrder", new[] { "Bhno", "Cseq", "-", "Type" } },
            { "FFS_QTOrder", new[] { "Bhno", "Cseq", "SubCseq", "-", "Type" } },
            { "F_QHOrder", new[] { "Bhno", "Cseq", "-", "SDate", "EDate", "Type" } },
            { "FF_QHOrder", new[] { "Bhno", "Cseq", "-", "SDate", "EDate", "Type" } },
            { "FFS_QHOrder", new[] { "Bhno", "Cseq", "SubCseq", "-", "SDate", "EDate", "Type" } },
        };

        private void AddQueries()
        {
            foreach (KeyValuePair<string, string[]> query in QueryParams)
            {
                string strFunction = query.Key;
                m_dicFunctions[strFunction] = p => Query(strFunction, p);
            }
        }

        private Result Query(string strFunction, string[] p)
        {
            Dictionary<string, string> dicParams = new Dictionary<string, string>();
            string[] strRoles = QueryParams[strFunction];
            for (int i = 0; i < strRoles.Length; i++) dicParams[strRoles[i]] = P(p, i);
            Func<string, string, bool> match = (strRole, strValue) =>
            {
                string strParam;
                return !dicParams.TryGetValue(strRole, out strParam) || strParam == "" || strValue == null || strParam == strValue;
            };
            Func<string, bool> unset = strRole => !dicParams.ContainsKey(strRole) || dicParams[strRole] == "";
            Func<string, bool> inRange = strDate => strDate == null
                || ((unset("SDate") || String.CompareOrdinal(strDate, dicParams["SDate"]) >= 0) && (unset("EDate") || String.CompareOrdinal(strDate, dicParams["EDate"]) <= 0));

            IEnumerable<string> rows = Data.Records.Where(r => r.Function == strFunction && match("Bhno", r.Bhno) && match("Cseq", r.Cseq)
                && match("SubCseq", r.SubCseq) && match("Currency", r.Currency) && match("Group", r.Group) && match("Trade", r.Trade)
                && match("Type", r.Type) && match("Commo", r.Commo) && inRange(r.Date)).Select(r => r.Row);

            if (strFunction.EndsWith("Order"))
            {
                string strMarket = strFunction.Split('_')[0] == "F" ? "F" : "FF";
                List<Order> lstOrders;
                lock (m_Broker.Orders) lstOrders = m_Broker.Orders.Where(o => o.Market == strMarket && match("Bhno", o.Bhno) && match("Cseq", o.Cseq)
                    && (!strFunction.StartsWith("FFS") || o.SubCseq == dicParams["SubCseq"]) && inRange(o.Date)
                    && (dicParams["Type"] != "2" || o.CumQty > 0)).ToList();
                int nFields = strFunction.StartsWith("FFS") ? 52 : strMarket == "FF" ? 50 : 15;
                rows = rows.Concat(lstOrders.Select(o => OrderRow(o, nFields)));
            }
            return Result.Of(rows);
        }

        /// <summary>An order row: its fields, then empty fields up to the row form of the market.</summary>
        private static string OrderRow(Order o, int nFields)
        {
            List<string> lstFields = new List<string> { o.Date, o.Seq, o.NetNo, o.Bhno, o.Cseq, o.Commo, o.Side, o.Qty.ToString(), o.Sign, o.Price,
                o.OrderType, o.Status, o.LeavesQty.ToString(), o.CumQty.ToString(), o.Time };
            if (o.Market == "FF") lstFields.Add(o.SubCseq);
            while (lstFields.Count < nFields) lstFields.Add("");
            return String.Join(",", lstFields);
        }
    }
}
