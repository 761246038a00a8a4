using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dornerel.API.Future.Client;
using Xunit;

namespace Dornerel.Tests
{
    /// <summary>
    /// A ucClient hosted as a program would: every event recorded as "SIDE CODE MSG", where SIDE
    /// is F/FF (general), FE/FFE (error), FO/FFO (order), FB/FFB (bulletin).
    /// </summary>
    public class ClientProbe
    {
        /// <summary>
        /// The client IP passed to Login. The relay test shows that the service center answers at
        /// this address on port 8080.
        /// </summary>
        public const string IP = "127.0.0.1";
        public readonly ucClient Client = new ucClient();
        /// <summary>
        /// Events are added from the client's threads, so every access takes a lock on this list.
        /// </summary>
        private readonly List<string> m_lstEvents = new List<string>();

        public ClientProbe()
        {
            // The handlers are attached in the constructor, before any Login, so the first "101"
            // of each side is recorded.
            Client.OnFGeneralReport += (c, m) => Add("F", c, m);
            Client.OnFErrorReport += (c, m) => Add("FE", c, m);
            Client.OnFOrderReport += (c, m) => Add("FO", c, m);
            Client.OnFBulletinReport += (c, m) => Add("FB", c, m);
            Client.OnFFGeneralReport += (c, m) => Add("FF", c, m);
            Client.OnFFErrorReport += (c, m) => Add("FFE", c, m);
            Client.OnFFOrderReport += (c, m) => Add("FFO", c, m);
            Client.OnFFBulletinReport += (c, m) => Add("FFB", c, m);
        }

        private void Add(string strSide, string strCode, string strMsg)
        {
            // Codes splits this format on spaces, and WaitMessage splits it into at most three
            // parts. Because the side and code come first, a message that contains spaces stays
            // whole in the third part.
            lock (m_lstEvents) m_lstEvents.Add(strSide + " " + strCode + " " + strMsg);
        }

        public List<string> Events
        {
            // Returns a copy, so callers can enumerate it while the client keeps adding events.
            get { lock (m_lstEvents) return m_lstEvents.ToList(); }
        }

        /// <summary>Codes of one side, in order.</summary>
        public List<string> Codes(string strSide)
        {
            // For "FE 998 wrong", the side is "FE" and the code is "998". The side is compared
            // exactly, so asking for "F" never picks up "FF" events.
            return Events.Select(e => e.Split(' ')).Where(e => e[0] == strSide).Select(e => e[1]).ToList();
        }

        public bool WaitEvent(string strSide, string strCode, int nMilliseconds = 20000)
        {
            // This is true once the code has appeared on that side at any point, not only as the
            // latest event. On timeout it returns false instead of asserting, so callers choose
            // the failure message.
            return TestEnv.WaitFor(() => Codes(strSide).Contains(strCode), nMilliseconds);
        }

        /// <summary>Waits for an event of the side whose message holds every part; returns that message.</summary>
        public string WaitMessage(string strSide, params string[] strParts)
        {
            string strFound = null;
            // The assignment inside the predicate keeps the first matching message, so it is still
            // available after WaitFor returns. The split limit of 3 leaves spaces in the message
            // intact, and WaitFor's default timeout applies.
            TestEnv.WaitFor(() => (strFound = Events.Select(e => e.Split(new[] { ' ' }, 3))
                .Where(e => e[0] == strSide && strParts.All(p => e[2].Contains(p))).Select(e => e[2]).FirstOrDefault()) != null);
            // The failure message lists every recorded event, to show what arrived instead.
            Assert.True(strFound != null, strSide + " " + string.Join(",", strParts) + " not seen in:\n" + string.Join("\n", Events));
            return strFound;
        }

        /// <summary>The value of a tag in a FIX-style message.</summary>
        public static string Tag(string strMessage, int nTag)
        {
            // The tag must follow a '|'. With "8=X|35=A|20101=0", tag 35 gives "A", tag 8 gives
            // null because it has no leading pipe, and tag 5 never matches inside "35".
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(strMessage, @"\|" + nTag + "=([^|]*)");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>Login by ID and wait until each market of the customer says 102.</summary>
        public void LoginAndWait(string strID, string strPwd, params string[] strSides)
        {
            string strMsg;
            // Login returns "101" as soon as it starts. Each side's "102" comes later as an event.
            Assert.Equal("101", Client.Login(strID, strPwd, IP, out strMsg));
            // Each listed side must reach "102" within the 20-second default, checked side by side
            // in the given order.
            foreach (string strSide in strSides) Assert.True(WaitEvent(strSide, "102"), string.Join("\n", Events));
        }

        public void Logout()
        {
            string strMsg;
            // The return code is ignored, because this is only used to end a session.
            Client.Logout(out strMsg);
        }
    }

    [Collection("ucClient")]
    public class LoginTests
    {
        [Fact]
        public void Login_BothMarketsConnect()
        {
            // The appender is added in code and the repository is marked as configured, so the
            // events logged during login can be read back afterwards.
            log4net.Appender.MemoryAppender log = new log4net.Appender.MemoryAppender();
            ((log4net.Repository.Hierarchy.Logger)Dornerel.SDK.Logging.DornerelLogger.Logger.Logger).AddAppender(log);
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            ClientProbe probe = new ClientProbe();
            // This customer has both an F and an FF connection.
            probe.LoginAndWait("A100000001", "pw1", "F", "FF");
            string strMsg;

            // the session key of the four login answers stays out of the log
            ((log4net.Repository.Hierarchy.Logger)Dornerel.SDK.Logging.DornerelLogger.Logger.Logger).RemoveAppender(log);
            // The appender is removed before reading, so nothing logged later is mixed in. The
            // text filter picks the four login answers, and each must end with the masked tag
            // 20103.
            string[] strAnswers = log.GetEvents().Select(e => e.RenderedMessage).Where(m => m.Contains("|35=A|20101=0|")).ToArray();
            Assert.Equal(4, strAnswers.Length);
            Assert.All(strAnswers, m => Assert.EndsWith("|20103=****", m));

            // The whole sequence must match exactly: "101" first, "102" last, and 110, 111, 114,
            // 115 and 116 in that order between them. An extra or reordered event fails the test.
            Assert.Equal(new[] { "101", "110", "111", "114", "115", "116", "102" }, probe.Codes("F"));
            Assert.Equal(new[] { "101", "110", "111", "114", "115", "116", "102" }, probe.Codes("FF"));
            Assert.Equal("102", probe.Client.FCheckConnect(out strMsg));
            Assert.Equal("102", probe.Client.FFCheckConnect(out strMsg));
            // Calling Login again on a client that is already connected gives "203" instead of
            // "101".
            Assert.Equal("203", probe.Client.Login("A100000001", "pw1", ClientProbe.IP, out strMsg));
            Assert.True(probe.Client.FQueryMultiFlag());
            Assert.False(probe.Client.FFQueryMultiFlag());

            Assert.Equal("000", probe.Client.FQueryAccountInfo(out strMsg));
            // The FF string ends with a trailing comma, that is, an empty last field. The
            // sub-account test shows "S01" in that field for a child login.
            Assert.Equal("F,A100000001,王大明,9801,1000001,Y,NTD,Y", strMsg);
            Assert.Equal("000", probe.Client.FFQueryAccountInfo(out strMsg));
            Assert.Equal("FF,A100000001,王大明,9801,2000001,N,USD,Y,", strMsg);

            // Logout returns "103" at once. The F side then reports 118 and 113, the FF side
            // reports 118, and afterwards FCheckConnect gives "210".
            Assert.Equal("103", probe.Client.Logout(out strMsg));
            Assert.True(probe.WaitEvent("F", "118") && probe.WaitEvent("F", "113") && probe.WaitEvent("FF", "118"));
            Assert.Equal("210", probe.Client.FCheckConnect(out strMsg));
        }

        [Fact]
        public void Login_DomesticOnlyCustomer_NoForeignConnection()
        {
            ClientProbe probe = new ClientProbe();
            probe.LoginAndWait("B100000002", "pw2", "F");
            string strMsg;

            Assert.Equal("102", probe.Client.FCheckConnect(out strMsg));
            Assert.NotEqual("102", probe.Client.FFCheckConnect(out strMsg));
            // The FF side gets only the "101" that Login reports to both sides. No connection
            // events follow for a customer without FF.
            Assert.Equal(new[] { "101" }, probe.Codes("FF"));
            probe.Logout();
        }

        [Fact]
        public void OrderServerClosesAfterAHeader_ConnectionDownAndRetried()
        {
            // On 127.0.0.2: the service center passes requests to the stand-in's and names as the
            // F order port a server that answers the login with a header alone and closes.
            HttpListener center = new HttpListener();
            center.Prefixes.Add("http://127.0.0.2:8080/");
            center.Start();
            // Port 17201 replaces 17101 in the relayed answer, so the F order connection lands
            // here.
            TcpListener cut = new TcpListener(IPAddress.Parse("127.0.0.2"), 17201);
            cut.Start();
            Task.Run(() =>
            {
                // Stop in the finally block ends this loop: the pending GetContext throws and the
                // task ends.
                while (center.IsListening)
                {
                    HttpListenerContext ctx = center.GetContext();
                    byte[] byBody = new byte[ctx.Request.ContentLength64];
                    ctx.Request.InputStream.Read(byBody, 0, byBody.Length);
                    string strAnswer = Encoding.UTF8.GetString(new WebClient().UploadData("http://127.0.0.1:8080" + ctx.Request.RawUrl, byBody));
                    // Only a port standing between commas is rewritten, so ",17101," becomes
                    // ",17201," and other fields stay as they are.
                    byte[] byAnswer = Encoding.UTF8.GetBytes(strAnswer.Replace(",17101,", ",17201,"));
                    ctx.Response.OutputStream.Write(byAnswer, 0, byAnswer.Length);
                    ctx.Response.Close();
                }
            });
            Task.Run(() =>
            {
                // Accepts only one connection. It reads the login request with a single Read,
                // writes the 18 ASCII bytes of the header string, and closes the connection on
                // dispose.
                using (TcpClient tcp = cut.AcceptTcpClient())
                {
                    tcp.GetStream().Read(new byte[8192], 0, 8192);
                    tcp.GetStream().Write(Encoding.ASCII.GetBytes("8=Melratix|9=00100"), 0, 18);
                }
            });
            ClientProbe probe = new ClientProbe();
            string strMsg;
            try
            {
                Assert.Equal("101", probe.Client.Login("B100000002", "pw2", "127.0.0.2", out strMsg));
                // The dropped order connection must show up as error code 210 on the F error side.
                Assert.True(probe.WaitEvent("FE", "210"), string.Join("\n", probe.Events));
                // The retry shows up as a second "110" on the F side, and the count must reach
                // exactly two.
                Assert.True(TestEnv.WaitFor(() => probe.Codes("F").Count(c => c == "110") == 2), string.Join("\n", probe.Events));
            }
            finally
            {
                // Runs even when an assertion fails, so both listeners stop and their ports are
                // free for other tests.
                probe.Logout();
                center.Stop();
                cut.Stop();
            }
        }

        [Fact]
        public void Login_WrongPassword_Gives998()
        {
            ClientProbe probe = new ClientProbe();
            string strMsg;
            // A wrong password is refused synchronously with "998", and no event wait is needed.
            Assert.Equal("998", probe.Client.Login("A100000001", "wrong", ClientProbe.IP, out strMsg));
            Assert.Equal("密碼錯誤", strMsg);
        }

        [Fact]
        public void LoginAccount_ResolvesTheID()
        {
            ClientProbe probe = new ClientProbe();
            string strMsg;
            // The branch "9802" and account "1000002" stand in for the ID. The account info check
            // below shows they resolved to B100000002.
            Assert.Equal("101", probe.Client.LoginAccount("9802", "1000002", "pw2", ClientProbe.IP, out strMsg));
            Assert.True(probe.WaitEvent("F", "102"), string.Join("\n", probe.Events));

            Assert.Equal(new[] { "101", "110", "111", "114", "115", "116", "102" }, probe.Codes("F"));
            Assert.Equal("000", probe.Client.FQueryAccountInfo(out strMsg));
            Assert.Equal("B100000002", strMsg.Split(',')[1]);
            Assert.False(probe.Client.FQueryMultiFlag());
            probe.Logout();
        }

        [Fact]
        public void LoginSubAccount_ParentAndChild()
        {
            // LoginSubAccount needs a certificate for the ID. Below, an expired one gives "106"
            // and a missing one gives "999".
            TestEnv.IssueCert("C100000003", "20250101", "20991231");
            string strMsg;
            ClientProbe parent = new ClientProbe(), child = new ClientProbe();

            // An empty sub-account logs in as the parent, and "S01" logs in as a child. Both
            // connect only on the FF side, and unlike Login, the parent gets no F events at all.
            Assert.Equal("101", parent.Client.LoginSubAccount("C100000003", "", "pw3", ClientProbe.IP, out strMsg));
            Assert.Equal("101", child.Client.LoginSubAccount("C100000003", "S01", "pw3", ClientProbe.IP, out strMsg));
            Assert.True(parent.WaitEvent("FF", "102") && child.WaitEvent("FF", "102"), string.Join("\n", parent.Events.Concat(child.Events)));

            Assert.Empty(parent.Codes("F"));
            Assert.Equal("102", child.Client.FFCheckConnect(out strMsg));
            Assert.True(child.Client.FFQueryMultiFlag());
            Assert.Equal("000", parent.Client.FFQueryAccountInfo(out strMsg));
            Assert.Equal("FF,C100000003,陳美玲,9803,2000003,Y,USD,Y,", strMsg);
            Assert.Equal("000", child.Client.FFQueryAccountInfo(out strMsg));
            // Same fields as the parent, with the child's sub-account filling the last field.
            Assert.Equal("FF,C100000003,陳美玲,9803,2000003,Y,USD,Y,S01", strMsg);
            parent.Logout();
            child.Logout();

            // an expired certificate, or none: refused
            TestEnv.IssueCert("C100000009", "20200101", "20210101");
            ucClient refused = new ucClient();
            Assert.Equal("106", refused.LoginSubAccount("C100000009", "", "pw3", ClientProbe.IP, out strMsg));
            Assert.Equal("999", refused.LoginSubAccount("C199999999", "S01", "pw3", ClientProbe.IP, out strMsg));
        }

        [Fact]
        public void LoginSubAccount_WrongPassword_ServerRefuses()
        {
            ClientProbe probe = new ClientProbe();
            string strMsg;
            // A wrong password still gets "101" locally. The server's refusal arrives later as FF
            // error events 211 and 998.
            Assert.Equal("101", probe.Client.LoginSubAccount("C100000003", "S02", "wrong", ClientProbe.IP, out strMsg));

            Assert.True(probe.WaitEvent("FFE", "211"), string.Join("\n", probe.Events));
            Assert.Contains("FFE 998 密碼錯誤", probe.Events);
        }
    }
}
