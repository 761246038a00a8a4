/*
 * Exercises the query calls of one ucClient that logs in as A100000001 on both markets, shared by
 * all of the class's tests. Queries that should succeed go through Rows, which asserts code 000
 * and splits the message into newline-separated rows of comma-joined fields; the tests then check
 * row counts, exact rows or field counts. Queries that should be refused are called directly and
 * their codes checked. The order-related tests first place orders and wait through TestEnv.WaitFor
 * until the rows appear.
 */
using System;
using System.Linq;
using Dornerel.API.Future.Client;
using Xunit;

namespace Dornerel.Tests
{
    /// <summary>
    /// The query functions through ucClient against the broker stand-in's service center, after one
    /// login of A100000001 (domestic 9801/1000001, foreign 9801/2000001).
    /// </summary>
    [Collection("ucClient")]
    public class QueryTests
    {
        /// <summary>
        /// Lazy puts the login off until the first test touches Client and then gives every later
        /// test the same logged-in probe; because the field is static, it outlives each test
        /// instance xUnit creates.
        /// </summary>
        private static readonly Lazy<ClientProbe> s_Probe = new Lazy<ClientProbe>(() =>
        {
            ClientProbe probe = new ClientProbe();
            probe.LoginAndWait("A100000001", "pw1", "F", "FF");
            return probe;
        });

        private static ucClient Client { get { return s_Probe.Value.Client; } }

        /// <summary>
        /// The out parameter is why a delegate type is needed. Method groups with only an out
        /// string, such as FQueryCommo, fit it directly, and calls with more arguments fit through
        /// lambdas that state the out parameter's type.
        /// </summary>
        private delegate string Query(out string strMsg);

        /// <summary>Runs a query, expects 000, returns its rows.</summary>
        private static string[] Rows(Query query)
        {
            string strMsg;
            // A code other than 000 fails the test here, before the message is split.
            Assert.Equal("000", query(out strMsg));
            return strMsg.Split('\n');
        }

        [Fact]
        public void OrdersAndDeals_TodayAndHistory()
        {
            string strMsg, strToday = DateTime.Now.ToString("yyyyMMdd");
            // Orders need a certificate, and account info is queried on both markets before
            // ordering, as LoginA does in the order tests.
            TestEnv.IssueCert("A100000001", "20250101", "20991231");
            Client.FQueryAccountInfo(out strMsg);
            Client.FFQueryAccountInfo(out strMsg);
            // The two domestic orders differ in tag 40: the test expects the TXFB7 order (40=0)
            // among the deals, and the TXFC7 order (40=1) only among the orders.
            Client.FOrderNew("50=9801|1=1000001|55=TXFB7|54=B|38=1|44=20300|40=0", out strMsg);
            Client.FOrderNew("50=9801|1=1000001|55=TXFC7|54=B|38=1|44=20100|40=1", out strMsg);
            Client.FFOrderNew("50=9801|1=2000001|55=SIF7|54=S|38=1|44=30.5|40=1", out strMsg);
            // Replies arrive as control events, so the foreign today-order query is repeated until
            // the SIF7 row shows up or the 15000 ms default runs out.
            Assert.True(TestEnv.WaitFor(() => Rows((out string m) => Client.FFQueryTOrder("9801", "2000001", out m)).Any(r => r.Contains(",SIF7,"))));

            string[] strOrders = Rows((out string m) => Client.FQueryTOrder("9801", "1000001", out m));
            Assert.Contains(strOrders, r => r.Contains(",TXFB7,"));
            Assert.Contains(strOrders, r => r.Contains(",TXFC7,"));
            string[] strDeals = Rows((out string m) => Client.FQueryTDeal("9801", "1000001", out m));
            Assert.Contains(strDeals, r => r.Contains(",TXFB7,"));
            Assert.DoesNotContain(strDeals, r => r.Contains(",TXFC7,"));

            // For a range of days, the history query returns only rows whose first field is the
            // range's last day, and a query for today returns none of those rows.
            string[] strHistory = Rows((out string m) => Client.FQueryHOrder("9801", "1000001", "20261201", "20261208", out m));
            Assert.Equal(new[] { "20261208" }, strHistory.Select(r => r.Split(',')[0]).ToArray());
            Assert.DoesNotContain(Rows((out string m) => Client.FQueryHOrder("9801", "1000001", strToday, strToday, out m)), r => r.StartsWith("20261208"));

            string[] strFF = Rows((out string m) => Client.FFQueryTOrder("9801", "2000001", out m)).Where(r => r.Contains(",SIF7,")).ToArray();
            // A foreign order row has 51 fields, with field 17 reading 0; the sub-account deal row
            // in the next test has 53 fields and the 0 at field 19, two places further right.
            Assert.Equal(51, strFF[0].Split(',').Length);
            Assert.Equal("0", strFF[0].Split(',')[17]);
            Assert.Equal(51, Rows((out string m) => Client.FFQueryHOrder("9801", "2000001", "20261208", "20261208", out m))[0].Split(',').Length);
        }

        [Fact]
        public void SubAccountOrders_InsertedColumn()
        {
            TestEnv.IssueCert("C100000003", "20250101", "20991231");
            ClientProbe child = new ClientProbe();
            string strMsg;
            child.Client.LoginSubAccount("C100000003", "S02", "pw3", ClientProbe.IP, out strMsg);
            Assert.True(child.WaitEvent("FF", "102"));
            child.Client.FFQueryAccountInfo(out strMsg);
            child.Client.FFOrderNew("50=9803|1=2000003|55=HGF7|54=B|38=1|44=4.5|40=0", out strMsg);
            // Waiting for the HGF7 report with 150=F ensures the deal exists before the deal query
            // runs.
            child.WaitMessage("FFO", "|34=", "|55=HGF7|", "|150=F|");

            string[] strRows = Rows((out string m) => child.Client.FFSQueryTDeal("9803", "2000003", "S02", out m));
            Assert.Equal(53, strRows[0].Split(',').Length);
            Assert.Equal("0", strRows[0].Split(',')[19]);
            // Logged in as S02, a query for S01's orders returns 999.
            Assert.Equal("999", child.Client.FFSQueryTOrder("9803", "2000003", "S01", out strMsg));
            child.Logout();
        }

        [Fact]
        public void MoneyQueries_TheAccountsRows()
        {
            // Each money query must return exactly the single row shown, with no other rows.
            Assert.Equal(new[] { "9801,1000001,NTD,1500000,1200000,300000,0" }, Rows((out string m) => Client.FQueryMargin("9801", "1000001", "NTD", "", "", out m)));
            Assert.Equal(new[] { "9801,2000001,USD,80000,60000,20000" }, Rows((out string m) => Client.FFQueryMargin("9801", "2000001", out m)));
            Assert.Equal(new[] { "9801,2000001,G1,T1,USD,30000,25000" }, Rows((out string m) => Client.FFSQueryMargin("9801", "2000001", "G1", "T1", out m)));
            Assert.Equal(new[] { "9801,1000001,NTD,2000000" }, Rows((out string m) => Client.FQueryDeposit("9801", "1000001", out m)));
            Assert.Equal(new[] { "9801,2000001,USD,90000" }, Rows((out string m) => Client.FFQueryDeposit("9801", "2000001", out m)));
            Assert.Equal(new[] { "9801,1000001,20261210,出金,100000" }, Rows((out string m) => Client.FQueryHisDeposit("9801", "1000001", "20261205", "20261231", out m)));
            Assert.Equal(new[] { "9801,2000001,20261205,入金,30000" }, Rows((out string m) => Client.FFQueryHisDeposit("9801", "2000001", "20261201", "20261231", out m)));
        }

        [Fact]
        public void PositionAndOffsetQueries_NarrowedByParameters()
        {
            // Each position and offset query must return one row; the sub-account forms answer for
            // G1 with T1, but not for G2 with T1.
            Assert.Single(Rows((out string m) => Client.FQueryPosition("9801", "1000001", "", "", "0", out m)));
            Assert.Single(Rows((out string m) => Client.FQueryPositionSummary("9801", "1000001", "0", out m)));
            Assert.Single(Rows((out string m) => Client.FQueryPositionIndex("9801", "1000001", out m)));
            Assert.Single(Rows((out string m) => Client.FFQueryPosition("9801", "2000001", out m)));
            Assert.Single(Rows((out string m) => Client.FFSQueryPosition("9801", "2000001", "G1", "T1", out m)));
            Assert.Single(Rows((out string m) => Client.FFSQueryPositionSummary("9801", "2000001", "G1", "T1", out m)));
            Assert.Single(Rows((out string m) => Client.FFQueryPositionIndex("9801", "2000001", out m)));
            Assert.Single(Rows((out string m) => Client.FQueryOffset("9801", "1000001", out m)));
            Assert.Single(Rows((out string m) => Client.FFQueryOffset("9801", "2000001", out m)));
            Assert.Single(Rows((out string m) => Client.FFSQueryOffset("9801", "2000001", "G1", "T1", out m)));
            string strMsg;
            Assert.NotEqual("000", Client.FFSQueryOffset("9801", "2000001", "G2", "T1", out strMsg));

            Assert.Equal(new[] { "9801,1000001,20261209,MXFA7,1,-300" }, Rows((out string m) => Client.FQueryHisOffset("9801", "1000001", "20261205", "20261231", out m)));
            Assert.Equal(new[] { "9801,2000001,20261203,CLF7,1,400" }, Rows((out string m) => Client.FFQueryHisOffset("9801", "2000001", "20261201", "20261205", out m)));
        }

        [Fact]
        public void ReferenceData_AndQuote()
        {
            // Method groups pass straight to Rows through the Query delegate; the expected counts
            // are the number of rows the server holds for each list.
            Assert.Equal(2, Rows(Client.FQueryCommo).Length);
            Assert.Equal(2, Rows(Client.FQueryCommoYM).Length);
            Assert.Equal(2, Rows(Client.FFQueryCommo).Length);
            Assert.Single(Rows(Client.FFQueryCommoYM));
            Assert.Single(Rows(Client.FFQueryExchange));
            Assert.Contains("USD,NTD,31.5", Rows(Client.FFQueryCurrencyRate));
            // A known commodity gives one quote row of five fields, while an unknown one returns a
            // code other than 000.
            Assert.Equal(new[] { "MXFA7,20100,20150,20050,20125" }, Rows((out string m) => Client.FQueryQuote("MXFA7", out m)));
            string strMsg;
            Assert.NotEqual("000", Client.FQueryQuote("ZZZ", out strMsg));
        }

        [Fact]
        public void QueryOfAnotherAccount_Refused()
        {
            string strMsg;
            // Another account under the same branch returns 999 with a fixed message, and the
            // right account under another branch also returns 999.
            Assert.Equal("999", Client.FQueryMargin("9801", "1000009", "NTD", "", "", out strMsg));
            Assert.Equal("該查詢帳號未授權", strMsg);
            Assert.Equal("999", Client.FFQueryPosition("9802", "2000001", out strMsg));
        }
    }
}
