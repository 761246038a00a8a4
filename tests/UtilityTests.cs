/*
 * Unit tests for the SDK's utility helpers. They cover tick-size price stepping, MD5 and Base64
 * encoding, age-based log cleanup across several folders, network-number allocation from an XML
 * checkpoint, and synchronous XML posting to a local HTTP listener. The helpers report failures
 * through a ref error string, and the tests check that it stays empty on success. On bad input the
 * helpers return an empty result and fill the error string.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Dornerel.SDK.Utility;
using Xunit;

namespace Dornerel.Tests
{
    public class TickHelperTests
    {
        [Fact]
        public void GetSymbolPrice_CrossesBandEdge()
        {
            // Each band has its own step size, and a stepped price that reaches the edge continues
            // with the new band's tick: 9.98 → 9.99 → 10.00 → 10.05 after three increases.
            Assert.Equal(10.05m, TickHelper.GetSymbolPrice("1", 9.98m, TickHelper.Side.Increase, 3));
            // Going down from 10.00 uses the lower band's 0.01 tick at every step: 10.00 → 9.99 →
            // 9.98 → 9.97.
            Assert.Equal(9.97m, TickHelper.GetSymbolPrice("1", 10.00m, TickHelper.Side.Decrease, 3));
        }

        [Fact]
        public void GetSymbolTick_EdgeDirectionsAndUnknownType()
        {
            // At an exact band edge, direction decides the tick: rising from 10 uses the upper
            // band's 0.05, and falling uses the lower band's 0.01.
            Assert.Equal(0.05m, TickHelper.GetSymbolTick("1", 10m, TickHelper.Side.Increase));
            Assert.Equal(0.01m, TickHelper.GetSymbolTick("1", 10m, TickHelper.Side.Decrease));
            // Type "5" has different bands, so at 150 it moves up by 1 but down by 0.05.
            Assert.Equal(1m, TickHelper.GetSymbolTick("5", 150m, TickHelper.Side.Increase));
            Assert.Equal(0.05m, TickHelper.GetSymbolTick("5", 150m, TickHelper.Side.Decrease));
            // An unrecognised type yields a zero tick, so stepping leaves the price unchanged, as
            // the next assertion shows.
            Assert.Equal(0m, TickHelper.GetSymbolTick("9", 10m, TickHelper.Side.Increase));
            Assert.Equal(10m, TickHelper.GetSymbolPrice("9", 10m, TickHelper.Side.Increase, 5));
        }
    }

    public class EncodeHelperTests
    {
        [Fact]
        public void Md5AndBase64RoundTrip()
        {
            string strErr = "";
            // The expected value is the standard lowercase hex MD5 digest of "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", EncodeHelper.getMD5EncodeString("abc", ref strErr));
            // Non-ASCII text must survive the round trip, so the helpers must use one text
            // encoding in both directions.
            string strEncoded = EncodeHelper.getBase64EncodeString("國內期貨下單", ref strErr);
            Assert.Equal("國內期貨下單", EncodeHelper.getBase64DecodeString(strEncoded, ref strErr));
            Assert.Equal("", strErr);
        }

        [Fact]
        public void BadBase64_GivesEmptyAndMessage()
        {
            string strErr = "";
            // Malformed input does not throw; it returns an empty string and sets the error
            // message.
            Assert.Equal("", EncodeHelper.getBase64DecodeString("不是Base64!", ref strErr));
            Assert.NotEqual("", strErr);
        }
    }

    public class FileIOHelperTests
    {
        private static string MakeFile(string strDir, string strName, int nDaysOld)
        {
            string strPath = Path.Combine(strDir, strName);
            File.WriteAllText(strPath, "x");
            // The write time is backdated so the file falls on a chosen side of the age threshold.
            File.SetLastWriteTime(strPath, DateTime.Now.AddDays(-nDaysOld));
            return strPath;
        }

        [Fact]
        public void DeleteLogFiles_TwoFoldersOldGoneRecentKept()
        {
            string strA = TestEnv.NewTempDir(), strB = TestEnv.NewTempDir();
            string strOldA = MakeFile(strA, "a.log", 10), strNewA = MakeFile(strA, "b.log", 1);
            string strOldB = MakeFile(strB, "c.txt", 10);

            // Folders are joined with ';', and the second argument is the age limit in days: files
            // 10 days old are deleted and the 1-day-old one is kept.
            FileIOHelper.DeleteLogFiles(strA + ";" + strB, 7);

            Assert.False(File.Exists(strOldA));
            Assert.True(File.Exists(strNewA));
            Assert.False(File.Exists(strOldB));
        }

        [Fact]
        public void DeleteLogFiles_ExtensionFilter()
        {
            string strA = TestEnv.NewTempDir(), strB = TestEnv.NewTempDir();
            string strOldLog = MakeFile(strA, "a.log", 10), strOldTxt = MakeFile(strA, "a.txt", 10);
            string strNewLog = MakeFile(strB, "b.log", 1), strOldLogB = MakeFile(strB, "c.log", 10);

            // The third argument limits deletion to that extension, so the old a.txt survives
            // while old .log files in both folders go.
            FileIOHelper.DeleteLogFiles(strA + ";" + strB, 7, "log");

            Assert.False(File.Exists(strOldLog));
            Assert.True(File.Exists(strOldTxt));
            Assert.True(File.Exists(strNewLog));
            Assert.False(File.Exists(strOldLogB));
        }
    }

    public class NetNoHelperTests
    {
        [Fact]
        public void GetNetNo_FollowsCheckpointAndWritesNext()
        {
            // The test reads and changes the NetNo.xml beside the test binaries, so its
            // expectations depend on whatever that file holds when the test starts.
            string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetNo.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(strPath);
            int nSaved = int.Parse(doc.SelectSingleNode("/NetNoConfig/NetNo").InnerText);
            int nInterval = int.Parse(doc.SelectSingleNode("/NetNoConfig/IntevalNetNo").InnerText);

            int nFirst = NetNoHelper.GetNetNo();
            int nSecond = NetNoHelper.GetNetNo();

            // With a saved 100 and an interval of 50, the first number is 151 and the next is 152.
            Assert.Equal(Math.Max(nSaved, 1) + nInterval + 1, nFirst);
            Assert.Equal(nFirst + 1, nSecond);
            doc.Load(strPath);
            // The saved checkpoint is the next multiple of the interval: (151-1)/50*50+50 = 200.
            Assert.Equal((nFirst - 1) / nInterval * nInterval + nInterval, int.Parse(doc.SelectSingleNode("/NetNoConfig/NetNo").InnerText));
        }
    }

    public class AjaxQueryHelperTests
    {
        [Fact]
        public void GetXMLSyncResponse_PostsHeadersAndXml()
        {
            int nPort = FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
            listener.Start();
            string strSeenHeader = null, strSeenBody = null;
            // The listener serves exactly one request, captures the header and body, and replies
            // with fixed XML.
            Task server = Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                strSeenHeader = ctx.Request.Headers["X-Svc"];
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) strSeenBody = sr.ReadToEnd();
                byte[] byAnswer = Encoding.UTF8.GetBytes("<r><respcode>000</respcode></r>");
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(byAnswer, 0, byAnswer.Length);
                ctx.Response.Close();
            });

            string strErr = "";
            string strResult = new AjaxQueryHelper().getXMLSyncResponse("http://127.0.0.1:" + nPort + "/q",
                new[] { "X-Svc|API", "Content-Type|text/xml" }, "<q>查詢</q>", ref strErr);
            // Waiting for the server task ensures the captured header and body are set before they
            // are checked.
            Assert.True(server.Wait(5000));
            listener.Stop();

            Assert.Equal("", strErr);
            Assert.Equal("<r><respcode>000</respcode></r>", strResult);
            Assert.Equal("API", strSeenHeader);
            Assert.Equal("<q>查詢</q>", strSeenBody);
        }

        [Fact]
        public void GetXMLSyncResponse_HeaderWithoutBar_GivesEmptyAndMessage()
        {
            string strErr = "";
            Assert.Equal("", new AjaxQueryHelper().getXMLSyncResponse("http://127.0.0.1:1/q", new[] { "NoBar" }, "<q/>", ref strErr));
            Assert.NotEqual("", strErr);
        }

        public static int FreePort()
        {
            // Binding to port 0 makes the OS pick a free port, and stopping releases it for the
            // HttpListener.
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return nPort;
        }
    }
}
