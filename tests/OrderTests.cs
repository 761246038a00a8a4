/*
 * Drives order entry through ClientProbe, whose Client the tests call and whose WaitMessage waits
 * for a message of a given kind, such as FO or FFO, that contains every given fragment. Typed
 * order objects and pipe-separated tag=value strings go through the same new, change-quantity,
 * change-price and delete calls for the domestic and foreign markets. Each step waits for its
 * reply before the next step uses the order number the reply carries. Recovery is checked by
 * counting how often an earlier report appears in Events. The class shares the ucClient collection
 * with QueryTests, so xUnit runs their tests one after another.
 */
using System.Linq;
using Dornerel.API.Future.Client.OrderFormat;
using Xunit;

namespace Dornerel.Tests
{
    /// <summary>
    /// Orders, reports, recovery and bulletins through ucClient against the broker stand-in.
    /// A100000001 has both markets, B100000002 signs with sign-enhance on, C100000003 has the
    /// sub-accounts, D100000004 has no certificate.
    /// </summary>
    [Collection("ucClient")]
    public class OrderTests
    {
        /// <summary>
        /// Issues a certificate for A100000001, logs in to both markets and queries account info on
        /// each, so the tests that start from here can place orders at once.
        /// </summary>
        private static ClientProbe LoginA()
        {
            TestEnv.IssueCert("A100000001", "20250101", "20991231");
            ClientProbe probe = new ClientProbe();
            probe.LoginAndWait("A100000001", "pw1", "F", "FF");
            string strMsg;
            probe.Client.FQueryAccountInfo(out strMsg);
            probe.Client.FFQueryAccountInfo(out strMsg);
            return probe;
        }

        private static FOrderNew NewOrder(string strBhno, string strCseq, int nQty, decimal dPrice)
        {
            // Only branch, account, quantity and price vary; commodity TXFA7, side B and the other
            // fields stay fixed, so the tag 21001 echo can be predicted from these four arguments.
            return new FOrderNew { bhno = strBhno, cseq = strCseq, mtype = "F", sflag = "0", commo = "TXFA7", fir = "0", rtype = "0", otype = "1", bs = "B", qty = nQty, price = dPrice };
        }

        [Fact]
        public void TypedDomesticOrders_SignedAndReported()
        {
            ClientProbe probe = LoginA();
            // strGuid is passed by ref to every order call, and the reply then carries the same
            // value in tag 20103; WaitMessage uses it to pick this call's reply out of the event
            // stream.
            string strMsg, strGuid = "";

            Assert.Equal("121", probe.Client.FOrderNew(NewOrder("9801", "1000001", 3, 20000m), out strMsg, ref strGuid));
            string strAnswer = probe.WaitMessage("FO", "|20103=" + strGuid);
            Assert.Equal("0", ClientProbe.Tag(strAnswer, 150));
            // Tag 21001 echoes the order as comma-joined fields, all taken from the NewOrder
            // arguments: branch 9801, account 1000001, TXFA7, side B, quantity 3, a plus sign and
            // price 20000.
            Assert.Equal("9801,1000001,TXFA7,B,3,+,20000", ClientProbe.Tag(strAnswer, 21001));
            // Tag 37 is the order's number; every later change and delete names the order by it,
            // as both netno and dseq.
            string strSeq = ClientProbe.Tag(strAnswer, 37);
            // Apart from the guid-matched reply, a separate message with tag 34, the same order
            // number and 150=0 must arrive before the order is changed.
            probe.WaitMessage("FO", "|34=", "|37=" + strSeq + "|", "|150=0|");

            FOrderChangeQty qty = new FOrderChangeQty { netno = strSeq, dseq = strSeq, bhno = "9801", cseq = "1000001", commo = "TXFA7", bs = "B", qty = 1, price = 20000m };
            Assert.Equal("122", probe.Client.FOrderChangeQty(qty, out strMsg, ref strGuid));
            // Taking 1 off an order of 3 leaves 2, and the reply reports that in tag 151.
            Assert.Equal("2", ClientProbe.Tag(probe.WaitMessage("FO", "|20103=" + strGuid), 151));

            FOrderChangePrice price = new FOrderChangePrice { netno = strSeq, dseq = strSeq, bhno = "9801", cseq = "1000001", commo = "TXFA7", bs = "B", qty = 2, price = 20010m };
            Assert.Equal("122", probe.Client.FOrderChangePrice(price, out strMsg, ref strGuid));
            Assert.Equal("20010", ClientProbe.Tag(probe.WaitMessage("FO", "|20103=" + strGuid), 44));

            FOrderDelete delete = new FOrderDelete { netno = strSeq, dseq = strSeq, bhno = "9801", cseq = "1000001", commo = "TXFA7", bs = "B", qty = 2, price = 20010m };
            Assert.Equal("123", probe.Client.FOrderDelete(delete, out strMsg, ref strGuid));
            strAnswer = probe.WaitMessage("FO", "|20103=" + strGuid);
            // After the delete, tag 150 is 4 and tag 151 drops to 0; the quantity and price sent
            // here match the order's state after the two changes.
            Assert.Equal("4", ClientProbe.Tag(strAnswer, 150));
            Assert.Equal("0", ClientProbe.Tag(strAnswer, 151));
            // No message in the whole session may carry 150=8, the status that the zero-quantity
            // order in the sign-enhance test draws.
            Assert.DoesNotContain(probe.Events, e => e.Contains("|150=8|"));
            probe.Logout();
        }

        [Fact]
        public void SignEnhance_ReusesSignatureUntilRejectClearsIt()
        {
            TestEnv.IssueCert("B100000002", "20250101", "20991231");
            ClientProbe probe = new ClientProbe();
            probe.LoginAndWait("B100000002", "pw2", "F");
            string strMsg, strGuid = "";

            // With sign-enhance on, the first order's own fields are what tag 21001 reports.
            probe.Client.FOrderNew(NewOrder("9802", "1000002", 1, 100m), out strMsg, ref strGuid);
            Assert.Equal("9802,1000002,TXFA7,B,1,+,100", ClientProbe.Tag(probe.WaitMessage("FO", "|20103=" + strGuid), 21001));
            probe.Client.FOrderNew(NewOrder("9802", "1000002", 2, 101m), out strMsg, ref strGuid);
            // The second order has quantity 2 and price 101, yet its reply still echoes quantity 1
            // and price 100 from the first order: the earlier signature is reused while the order
            // itself is accepted with 150=0.
            string strAnswer = probe.WaitMessage("FO", "|20103=" + strGuid);
            Assert.Equal("0", ClientProbe.Tag(strAnswer, 150));
            Assert.Equal("9802,1000002,TXFA7,B,1,+,100", ClientProbe.Tag(strAnswer, 21001));

            // A quantity of 0 draws a 150=8 message; after that, the order with quantity 4 and
            // price 102 is echoed with its own fields, so the reused signature has been cleared.
            probe.Client.FOrderNew(NewOrder("9802", "1000002", 0, 101m), out strMsg, ref strGuid);
            probe.WaitMessage("FO", "|34=", "|150=8|");
            probe.Client.FOrderNew(NewOrder("9802", "1000002", 4, 102m), out strMsg, ref strGuid);
            Assert.Equal("9802,1000002,TXFA7,B,4,+,102", ClientProbe.Tag(probe.WaitMessage("FO", "|20103=" + strGuid), 21001));
            probe.Logout();
        }

        [Fact]
        public void WithoutCertificate_OrdersRefused()
        {
            // No certificate is issued for D100000004, so both the typed and the string order
            // forms return 221, while account info still returns 000.
            ClientProbe probe = new ClientProbe();
            probe.LoginAndWait("D100000004", "pw4", "F");
            string strMsg, strGuid = "";

            Assert.Equal("221", probe.Client.FOrderNew(NewOrder("9804", "1000004", 1, 100m), out strMsg, ref strGuid));
            Assert.Equal("000", probe.Client.FQueryAccountInfo(out strMsg));
            Assert.Equal("221", probe.Client.FOrderNew("50=9804|1=1000004|55=TXFA7|54=B|38=1|44=100|40=1", out strMsg));
            probe.Logout();
        }

        [Fact]
        public void DomesticFixStringOrders_AndRecovery()
        {
            ClientProbe probe = LoginA();
            string strMsg;

            // Comparing the two forms, 50 carries the branch and 1 the account (bhno and cseq in
            // the typed form), 55 the commodity, 54 the side, 38 the quantity and 44 the price.
            Assert.Equal("121", probe.Client.FOrderNew("50=9801|1=1000001|55=MXFA7|54=S|38=4|44=21000|20004=+|40=1", out strMsg));
            string strSeq = ClientProbe.Tag(probe.WaitMessage("FO", "|34=", "|55=MXFA7|", "|150=0|"), 37);
            // Taking 1 off an order of 4 leaves 3 in tag 151.
            Assert.Equal("122", probe.Client.FOrderChangeQty("50=9801|1=1000001|37=" + strSeq + "|38=1", out strMsg));
            probe.WaitMessage("FO", "|34=", "|37=" + strSeq + "|", "|151=3|");
            Assert.Equal("122", probe.Client.FOrderChangePrice("50=9801|1=1000001|37=" + strSeq + "|44=21005|20004=+", out strMsg));
            probe.WaitMessage("FO", "|34=", "|37=" + strSeq + "|", "|44=21005|");
            Assert.Equal("123", probe.Client.FOrderDelete("50=9801|1=1000001|37=" + strSeq, out strMsg));
            string strDeleted = probe.WaitMessage("FO", "|34=", "|37=" + strSeq + "|", "|150=4|");

            // Naming branch 9999, which this login does not hold, makes the call itself return 222
            // instead of 122.
            Assert.Equal("222", probe.Client.FOrderChangeQty("50=9999|1=1000001|37=" + strSeq + "|38=1", out strMsg));
            // An unknown order number is still accepted with 123; the refusal comes later as a
            // 35=9 message for that number, and the test checks its tag 58 text.
            Assert.Equal("123", probe.Client.FOrderDelete("50=9801|1=1000001|37=999999", out strMsg));
            Assert.Equal("查無此委託", ClientProbe.Tag(probe.WaitMessage("FO", "|34=", "|35=9|", "|37=999999|"), 58));

            // The deleted order's report is counted first; recovering from its tag 34 value must
            // replay it exactly once, so the count rises by one.
            int nBefore = probe.Events.Count(e => e.Contains(strDeleted));
            Assert.Equal("124", probe.Client.FOrderRecover("9801", "1000001", ClientProbe.Tag(strDeleted, 34), "0", out strMsg));
            Assert.True(TestEnv.WaitFor(() => probe.Events.Count(e => e.Contains(strDeleted)) == nBefore + 1));
            // Recovery for an account this login does not hold returns 224 from the call.
            Assert.Equal("224", probe.Client.FOrderRecover("9801", "7777777", "1", "0", out strMsg));
            probe.Logout();
        }

        [Fact]
        public void ForeignFixStringOrders_AndRecovery()
        {
            ClientProbe probe = LoginA();
            string strMsg;

            Assert.Equal("121", probe.Client.FFOrderNew("50=9801|1=2000001|55=CLF7|54=B|38=2|44=70.5|40=1", out strMsg));
            string strNew = probe.WaitMessage("FFO", "|34=", "|55=CLF7|", "|150=0|");
            string strSeq = ClientProbe.Tag(strNew, 37);
            Assert.Equal("122", probe.Client.FFOrderChangeQty("50=9801|1=2000001|37=" + strSeq + "|38=1", out strMsg));
            // 2 ordered, 1 taken off, so tag 151 shows 1 left.
            probe.WaitMessage("FFO", "|34=", "|37=" + strSeq + "|", "|151=1|");
            Assert.Equal("122", probe.Client.FFOrderChangePrice("50=9801|1=2000001|37=" + strSeq + "|44=70.25", out strMsg));
            probe.WaitMessage("FFO", "|34=", "|37=" + strSeq + "|", "|44=70.25|");
            Assert.Equal("123", probe.Client.FFOrderDelete("50=9801|1=2000001|37=" + strSeq, out strMsg));
            probe.WaitMessage("FFO", "|34=", "|37=" + strSeq + "|", "|150=4|");

            // Both recovery bounds are the new-order report's tag 34 value, so only that report is
            // replayed, and together with the original it appears twice in the events.
            Assert.Equal("124", probe.Client.FFOrderRecover("9801", "2000001", ClientProbe.Tag(strNew, 34), ClientProbe.Tag(strNew, 34), out strMsg));
            Assert.True(TestEnv.WaitFor(() => probe.Events.Count(e => e.Contains(strNew)) == 2));
            probe.Logout();
        }

        [Fact]
        public void SubAccounts_ParentCannotOrderChildRecovers()
        {
            TestEnv.IssueCert("C100000003", "20250101", "20991231");
            // Two clients log in with the same ID, the parent with an empty sub-account and the
            // child as S01; each must see FF event 102 before the test goes on.
            ClientProbe parent = new ClientProbe(), child = new ClientProbe();
            string strMsg;
            parent.Client.LoginSubAccount("C100000003", "", "pw3", ClientProbe.IP, out strMsg);
            child.Client.LoginSubAccount("C100000003", "S01", "pw3", ClientProbe.IP, out strMsg);
            Assert.True(parent.WaitEvent("FF", "102") && child.WaitEvent("FF", "102"));

            // The parent login's foreign order returns 250, while the child's order returns 121
            // and its report carries S01 in tag 20048.
            Assert.Equal("250", parent.Client.FFOrderNew("50=9803|1=2000003|55=CLF7|54=B|38=1|44=70|40=1", out strMsg));
            child.Client.FFQueryAccountInfo(out strMsg);
            Assert.Equal("121", child.Client.FFOrderNew("50=9803|1=2000003|55=GCG7|54=S|38=1|44=2000|40=1", out strMsg));
            string strNew = child.WaitMessage("FFO", "|34=", "|55=GCG7|", "|20048=S01|");
            // The sub-account recovery replays the child's report, which leaves two copies in the
            // child's events.
            Assert.Equal("124", child.Client.FFSOrderRecover("9803", "2000003", "S01", "1", "0", out strMsg));
            Assert.True(TestEnv.WaitFor(() => child.Events.Count(e => e.Contains(strNew)) == 2));
            parent.Logout();
            child.Logout();
        }

        [Fact]
        public void Bulletins_PushedAndQueriedByDate()
        {
            ClientProbe probe = new ClientProbe();
            probe.LoginAndWait("A100000001", "pw1", "F", "FF");
            string strMsg;

            // Both bulletins are pushed after login, before any query asks for them; the query by
            // date then returns one comma-joined row of date, time, title and text for each
            // market.
            probe.WaitMessage("FB", "|148=國內期開盤公告|");
            probe.WaitMessage("FFB", "|148=國外期公告|");
            Assert.Equal("000", probe.Client.FQueryBulletin("20261214", out strMsg));
            Assert.Equal("20261214,083000,國內期開盤公告,今日正常開盤", strMsg);
            Assert.Equal("000", probe.Client.FFQueryBulletin("20261214", out strMsg));
            Assert.Equal("20261214,090000,國外期公告,CME 假日休市", strMsg);
            probe.Logout();
        }
    }
}
