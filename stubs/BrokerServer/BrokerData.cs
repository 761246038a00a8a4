// Stand-in for the broker back end: the data file it answers from (customers, accounts, ports,
// versions, sign-enhance flags, bulletins).
using System;
using System.Collections.Generic;
using System.Linq;
using Dornerel.SDK.Utility;

namespace BrokerServer
{
    public partial class BrokerData
    {
        public Dictionary<string, int> OrderPorts { get; set; }
        public Dictionary<string, int> ReportPorts { get; set; }
        public Dictionary<string, string> MinVersions { get; set; }
        public List<Customer> Customers { get; set; }
        public List<Bulletin> Bulletins { get; set; }

        public Customer FindByID(string strID)
        {
            return Customers.FirstOrDefault(c => String.Equals(c.ID, (strID ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The customer holding the account (branch and account), in either market.</summary>
        public Customer FindByAccount(string strBhno, string strCseq)
        {
            return Customers.FirstOrDefault(c => c.Accounts.Any(a => a.Bhno == strBhno && a.Cseq == strCseq));
        }
    }

    public class Customer
    {
        public string ID { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string MarketType { get; set; }
        public Dictionary<string, string> SignEnhance { get; set; }
        public List<Account> Accounts { get; set; }

        /// <summary>The password as the client sends it: upper-case hex MD5.</summary>
        public bool CheckPassword(string strHash)
        {
            string strErr = "";
            return String.Equals(EncodeHelper.getMD5EncodeString(Password, ref strErr), strHash, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<Account> AccountsOf(string strMarket)
        {
            return Accounts.Where(a => a.Market == strMarket);
        }
    }

    public class Account
    {
        public string Market { get; set; }
        public string Bhno { get; set; }
        public string Cseq { get; set; }
        public string Multi { get; set; }
        public List<string> SubCseqs { get; set; } = new List<string>();
    }

    public class Bulletin
    {
        public string Market { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
