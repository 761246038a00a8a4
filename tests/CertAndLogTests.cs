/*
 * Tests ucClient's certificate status and signing calls against certificates that
 * TestEnv.IssueCert creates for an ID with a start and an end date in yyyyMMdd form, and tests
 * that SetLogRootPath moves the log output. CertTests shares one static client across its facts,
 * and each fact issues its own ID so the facts don't depend on each other. Signatures are checked
 * by reloading the issued certificate file and verifying with its RSA public key. Both classes sit
 * in the "ucClient" xUnit collection, so they never run in parallel with other tests in that
 * collection.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dornerel.API.Future.Client;
using Dornerel.SDK.Logging;
using Xunit;

namespace Dornerel.Tests
{
    /// <summary>
    /// ucClient's certificate jobs against certificates issued by the stand-in's script.
    /// </summary>
    [Collection("ucClient")]
    public class CertTests
    {
        /// <summary>
        /// One instance serves every fact in this class. It is created once, when the class is
        /// first used.
        /// </summary>
        private static readonly ucClient m_Client = new ucClient();

        [Fact]
        public void GetCertStatus_ValidCertificate_GivesItsDates()
        {
            // The dates are given as yyyyMMdd and come back at midnight in "yyyy/MM/dd HH:mm:ss"
            // form, so 20991231 becomes "2099/12/31 00:00:00".
            TestEnv.IssueCert("T100000001", "20250101", "20991231");
            string strStart, strEnd, strMsg;
            // The certificate is issued for "T100000001" but looked up as "t100000001", so this
            // passes only if the lookup ignores case.
            string strCode = m_Client.GetCertStatus("t100000001", out strStart, out strEnd, out strMsg);

            Assert.Equal("000", strCode);
            Assert.Equal("成功", strMsg);
            Assert.Equal("2025/01/01 00:00:00", strStart);
            Assert.Equal("2099/12/31 00:00:00", strEnd);
        }

        [Fact]
        public void GetSignature_VerifiesWithTheCertificate()
        {
            // IssueCert returns the path of the certificate file, which is reloaded below with an
            // empty password.
            string strFile = TestEnv.IssueCert("T100000002", "20250101", "20991231");
            string strSignature, strCertNo, strMsg;
            string strCode = m_Client.GetSignature("T100000002", "9801,1234567,TXFA6,B,1,+,20000", out strSignature, out strCertNo, out strMsg);

            // Signing reports success as "120", while the status call reports it as "000".
            Assert.Equal("120", strCode);
            X509Certificate2 cert = new X509Certificate2(strFile, "");
            // The certificate number handed back is the SerialNumber string of the issuing
            // certificate.
            Assert.Equal(cert.SerialNumber, strCertNo);
            // The signature is base64 text over the UTF-8 bytes of the exact signed text, using
            // SHA-256 and PKCS#1 padding. Changing a single character of the text makes VerifyData
            // return false.
            Assert.True(cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes("9801,1234567,TXFA6,B,1,+,20000"),
                Convert.FromBase64String(strSignature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void NoCertificate_Gives999With5010AndSignatureFails()
        {
            ucClient client = m_Client;
            string strStart, strEnd, strMsg, strSignature, strCertNo;

            // With no certificate for the ID, the status call gives "999". Its message equals
            // GetCertErrorMsg(5010): the code in brackets followed by its text.
            Assert.Equal("999", client.GetCertStatus("T199999999", out strStart, out strEnd, out strMsg));
            Assert.Equal(client.GetCertErrorMsg(5010), strMsg);
            Assert.Equal("[5010] 找不到符合憑證", strMsg);
            // Signing without a certificate gives "220" and an empty signature rather than null.
            Assert.Equal("220", client.GetSignature("T199999999", "x", out strSignature, out strCertNo, out strMsg));
            Assert.Equal("", strSignature);
        }

        [Fact]
        public void ExpiredCertificate_StatusGivesPastDatesAndSigningFails()
        {
            TestEnv.IssueCert("T100000003", "20200101", "20210101");
            ucClient client = m_Client;
            string strStart, strEnd, strMsg, strSignature, strCertNo;

            // An expired certificate still gives "000" here: the status call reports its dates,
            // and it is the signing call that refuses it.
            Assert.Equal("000", client.GetCertStatus("T100000003", out strStart, out strEnd, out strMsg));
            Assert.Equal("2021/01/01 00:00:00", strEnd);
            Assert.Equal("220", client.GetSignature("T100000003", "x", out strSignature, out strCertNo, out strMsg));
        }
    }

    [Collection("ucClient")]
    public class LogRootTests
    {
        [Fact]
        public void SetLogRootPath_LogLineLandsUnderTheFolder()
        {
            string strRoot = TestEnv.NewTempDir();
            string strCwd = Directory.GetCurrentDirectory();
            // File.Copy throws if Clog4net.config is missing from the test's base directory, or if
            // it already exists in the new root.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Clog4net.config"), Path.Combine(strRoot, "Clog4net.config"));
            try
            {
                new ucClient().SetLogRootPath(strRoot);
                // The GUID makes the line unique, so a match can only come from this run.
                string strLine = "log line " + Guid.NewGuid();
                DornerelLogger.Logger.Info(strLine);
                // Waits up to 1000 ms for buffered appenders to write before the files are read.
                log4net.LogManager.Flush(1000);

                // Directory.GetFiles throws if no "Log" folder was created under the root, which
                // fails the test.
                string[] strFiles = Directory.GetFiles(Path.Combine(strRoot, "Log"));
                Assert.Contains(strFiles, f => File.ReadAllText(f).Contains(strLine));
            }
            finally
            {
                // SetLogRootPath can change the working directory, so it is put back even when an
                // assertion fails.
                Directory.SetCurrentDirectory(strCwd);
            }
        }
    }
}
