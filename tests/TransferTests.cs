/*
 * Tests the file transfer and HTTP helpers against local servers. FTP and SFTP tests write text or
 * seeded random bytes into a new temporary folder, upload them, download them into another new
 * folder and compare the bytes; missing files must give false. The service-center tests send
 * requests built by BillCenterHelper and JSONServiceCenterHelper and check the response codes and
 * rows in the XML or typed answers. The WebQueryHelper tests serve one request from an
 * HttpListener on a free port to check the charset used for reading and for sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Dornerel.SDK.Utility;
using Xunit;

namespace Dornerel.Tests
{
    /// <summary>
    /// FTP against pyftpdlib and SFTP against sshd, both started by tests/run.sh on 127.0.0.1
    /// (ports and folders in FTP_PORT, SFTP_PORT, SFTP_ROOT).
    /// </summary>
    public class FtpTests
    {
        /// <summary>
        /// FTP_PORT comes from the environment that starts the servers; the trailing slash lets
        /// file names be appended directly.
        /// </summary>
        private static readonly string m_strUrl = "ftp://127.0.0.1:" + Environment.GetEnvironmentVariable("FTP_PORT") + "/";

        private static void RoundTrip(string strName, byte[] byData, string strType)
        {
            // strBack ends with a slash because the download helper receives a folder, and the
            // test appends the file name to read the result back.
            string strLocal = Path.Combine(TestEnv.NewTempDir(), strName), strBack = TestEnv.NewTempDir() + "/";
            File.WriteAllBytes(strLocal, byData);

            // Text goes up and down with type A and binary with type B; in both cases the
            // downloaded bytes must equal the original, CRLF endings included.
            Assert.True(FTPHelper.UploadFileToServer(m_strUrl, strLocal, "dornerel", "Ftp-Pass1", 1024, strType));
            Assert.True(FTPHelper.DownLoadFileFromServer(m_strUrl + strName, strBack, "dornerel", "Ftp-Pass1", 1024, strType));
            Assert.Equal(byData, File.ReadAllBytes(strBack + strName));
        }

        [Fact]
        public void TextAndBinary_RoundTrip()
        {
            RoundTrip("text-" + Guid.NewGuid() + ".txt", Encoding.ASCII.GetBytes("line 1\r\nline 2\r\n"), "A");
            byte[] byBinary = new byte[5000];
            // Seed 7 fixes the 5000 bytes, so every run sends the same content.
            new Random(7).NextBytes(byBinary);
            RoundTrip("bin-" + Guid.NewGuid() + ".dat", byBinary, "B");

            // a file another program holds open for writing uploads; once it is gone, the remote copy stays
            string strName = "held-" + Guid.NewGuid() + ".txt", strLocal = Path.Combine(TestEnv.NewTempDir(), strName), strBack = TestEnv.NewTempDir() + "/";
            File.WriteAllText(strLocal, "held");
            // FileShare.Read lets the helper open the file for reading while this handle keeps
            // write access.
            using (File.Open(strLocal, FileMode.Open, FileAccess.Write, FileShare.Read))
                Assert.True(FTPHelper.UploadFileToServer(m_strUrl, strLocal, "dornerel", "Ftp-Pass1", 1024, "B"));
            File.Delete(strLocal);
            // With the local file deleted, the upload returns false, yet the copy uploaded earlier
            // can still be downloaded.
            Assert.False(FTPHelper.UploadFileToServer(m_strUrl, strLocal, "dornerel", "Ftp-Pass1", 1024, "B"));
            Assert.True(FTPHelper.DownLoadFileFromServer(m_strUrl + strName, strBack, "dornerel", "Ftp-Pass1", 1024, "B"));
            Assert.Equal("held", File.ReadAllText(strBack + strName));
        }

        [Fact]
        public void MissingRemoteFileOrFolderPath_GivesFalse()
        {
            string strLocal = TestEnv.NewTempDir() + "/";
            Assert.False(FTPHelper.DownLoadFileFromServer(m_strUrl + "no-such-file.txt", strLocal, "dornerel", "Ftp-Pass1", 1024, "B"));
            // A URL ending in a slash names a folder rather than a file, and it also gives false.
            Assert.False(FTPHelper.DownLoadFileFromServer(m_strUrl + "folder/", strLocal, "dornerel", "Ftp-Pass1", 1024, "B"));
        }
    }

    public class SftpTests
    {
        /// <summary>
        /// If SFTP_PORT is unset, the port is 0; if SFTP_ROOT is unset, concatenating null leaves
        /// the root as just a slash.
        /// </summary>
        private static readonly int m_nPort = int.Parse(Environment.GetEnvironmentVariable("SFTP_PORT") ?? "0");
        private static readonly string m_strRoot = Environment.GetEnvironmentVariable("SFTP_ROOT") + "/";

        [Fact]
        public void UploadThenDownload_SameBytes()
        {
            string strName = "sftp-" + Guid.NewGuid() + ".dat";
            string strLocal = Path.Combine(TestEnv.NewTempDir(), strName), strBack = TestEnv.NewTempDir() + "/";
            byte[] byData = new byte[3000];
            new Random(3).NextBytes(byData);
            File.WriteAllBytes(strLocal, byData);

            Assert.True(FTPHelper.UploadFileToSFTP("127.0.0.1", m_nPort, "dornerel", "Sftp-Pass1", strLocal, m_strRoot));
            Assert.True(FTPHelper.DownLoadFileFromSFTP("127.0.0.1", m_nPort, "dornerel", "Sftp-Pass1", m_strRoot + strName, strBack));
            Assert.Equal(byData, File.ReadAllBytes(strBack + strName));
        }

        [Fact]
        public void MissingLocalOrRemoteFile_GivesFalse()
        {
            // Port 1 with a local path that does not exist, and a remote name that does not exist,
            // must both give false.
            Assert.False(FTPHelper.UploadFileToSFTP("127.0.0.1", 1, "dornerel", "Sftp-Pass1", "/no/such/file", m_strRoot));
            Assert.False(FTPHelper.DownLoadFileFromSFTP("127.0.0.1", m_nPort, "dornerel", "Sftp-Pass1", m_strRoot + "no-such-file", TestEnv.NewTempDir() + "/"));
        }
    }

    /// <summary>The service-center helpers against the broker stand-in's service center.</summary>
    public class ServiceCenterHelperTests
    {
        private const string Url = "http://127.0.0.1:8080/QueryService.aspx";

        [Fact]
        public void GetBillDataAndGetData_AnsweredWithTheRows()
        {
            // The function name and its parameters are passed as strings; the answer is XML with a
            // respcode element and each row in an l element.
            string strXml = BillCenterHelper.GetBillData(Url, "API", "SYS_QFMarketType", new[] { "A100000001" });
            Assert.Contains("<respcode>000</respcode>", strXml);
            Assert.Contains("<l>A100000001,王大明,A</l>", strXml);

            strXml = BillCenterHelper.GetData(Url, "API", "F_QQRYSFINA", new[] { "9801", "1000001", "USD", "", "" });
            Assert.Contains("<respcode>000</respcode>", strXml);
            Assert.Contains("<l>9801,1000001,USD,50000,40000,10000,0</l>", strXml);

            // reqtime is on the 24-hour clock
            Assert.Contains("<reqtime>" + DateTime.Now.ToString("HH"), BillCenterHelper.GenReqStr("API", "SYS_QFMarketType", new string[0]));
            Assert.Contains("<reqtime>" + DateTime.Now.ToString("HH"), BillCenterHelper.GenStr("API", "SYS_QFMarketType", new string[0]));
        }

        [Fact]
        public void WrongTcode_Refused()
        {
            string strRequest = BillCenterHelper.GenStr("API", "SYS_QFMarketType", new[] { "A100000001" });
            // 7 is the length of <tcode>, so nStart points at the first character of the code.
            int nStart = strRequest.IndexOf("<tcode>") + 7;
            // That character is flipped between 0 and 1 (a leading 0 becomes 1), so the code no
            // longer matches the rest of the request; the server answers 901 and sends no rows.
            strRequest = strRequest.Substring(0, nStart) + (strRequest[nStart] == '0' ? "1" : "0") + strRequest.Substring(nStart + 1);
            string strErr = "";
            string strAnswer = new WebQueryHelper().PostData(Url, strRequest, "UTF-8", ref strErr);
            Assert.Contains("<respcode>901</respcode>", strAnswer);
            Assert.DoesNotContain("<l>", strAnswer);
        }

        /// <summary>
        /// Parameters for the JSON request, passed to GetData in a list.
        /// </summary>
        public class AccountParam
        {
            public string Bhno { get; set; }
            public string Cseq { get; set; }
        }

        [Fact]
        public void JsonGetData_TypedRowsAndUnknownFunction()
        {
            Response<string[]> answer = JSONServiceCenterHelper.GetData<AccountParam, string[]>(Url, "API", "FC_QQRYMNYAL",
                new List<AccountParam> { new AccountParam { Bhno = "9801", Cseq = "2000001" } });
            Assert.Equal("000", answer.r.respcode);
            // Each row in datalist.l arrives typed as a string[] of fields, the type given as
            // GetData's second type argument.
            Assert.Equal(new[] { "9801", "2000001", "USD", "90000" }, answer.r.datalist.l[0]);

            answer = JSONServiceCenterHelper.GetData<string, string[]>(Url, "API", "NO_SUCH", new List<string> { "x" });
            // An unknown function name gives 904 in the same response shape.
            Assert.Equal("904", answer.r.respcode);
        }
    }

    public class WebQueryHelperTests
    {
        /// <summary>
        /// Serves exactly one request. answer fills the response, call runs against the listener's
        /// URL, and the server task must finish within 5000 ms before the listener stops and call's
        /// result is returned.
        /// </summary>
        private static string Serve(Func<HttpListenerContext, byte[]> answer, Func<string, string> call)
        {
            int nPort = AjaxQueryHelperTests.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
            listener.Start();
            Task server = Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                byte[] byAnswer = answer(ctx);
                ctx.Response.OutputStream.Write(byAnswer, 0, byAnswer.Length);
                ctx.Response.Close();
            });
            string strResult = call("http://127.0.0.1:" + nPort + "/q");
            Assert.True(server.Wait(5000));
            listener.Stop();
            return strResult;
        }

        [Fact]
        public void Get_HonoursTheAnswersCharset()
        {
            string strErr = "";
            string strResult = Serve(ctx =>
            {
                // The body is Big5 and the header names that charset; GetData must decode with it
                // and leave strErr empty.
                ctx.Response.ContentType = "text/plain; charset=big5";
                return Encoding.GetEncoding("big5").GetBytes("期貨行情");
            }, url => new WebQueryHelper().GetData(url, ref strErr));
            Assert.Equal("期貨行情", strResult);
            Assert.Equal("", strErr);

            // no charset named: UTF-8
            strResult = Serve(ctx =>
            {
                ctx.Response.ContentType = "text/plain";
                return Encoding.UTF8.GetBytes("期貨行情");
            }, url => new WebQueryHelper().GetData(url, ref strErr));
            Assert.Equal("期貨行情", strResult);
        }

        [Fact]
        public void Post_SendsTheBodyInTheGivenEncoding()
        {
            string strErr = "", strSeen = null, strType = null;
            Serve(ctx =>
            {
                strType = ctx.Request.ContentType;
                using (MemoryStream ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    strSeen = Encoding.GetEncoding("big5").GetString(ms.ToArray());
                }
                return Encoding.UTF8.GetBytes("ok");
            }, url => new WebQueryHelper().PostData(url, "委託查詢", "big5", ref strErr));
            Assert.Equal("委託查詢", strSeen);
            // The helper sends its content type as text/plain;charset= followed by the encoding
            // name, with no space.
            Assert.Equal("text/plain;charset=big5", strType);
        }

        [Fact]
        public void NothingListening_GivesEmptyAndMessage()
        {
            string strErr = "";
            // Nothing listens on a port that FreePort has just returned, so the call gives an
            // empty string and puts an error message in strErr.
            Assert.Equal("", new WebQueryHelper().GetData("http://127.0.0.1:" + AjaxQueryHelperTests.FreePort() + "/", ref strErr));
            Assert.NotEqual("", strErr);
        }
    }
}
