// Stand-in for the certificate component (a COM component these machines cannot have).
// Only the members ucClient calls. Certificates are the PKCS#12 files (*.p12, *.pfx, no password)
// of one folder: the environment setting MELRATIX_CERT_DIR, else ~/.melratix/certs.
// issue-cert.sh beside this file issues one for a test ID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MelratixCAPIATLLib
{
    public class MelratixCAPI
    {
        public const int ERR_CERT_NOT_FOUND = 5010;
        public const int ERR_CERT_EXPIRED = 5011;
        public const int ERR_CERT_NOT_YET_VALID = 5012;
        public const int ERR_PRIVATE_KEY_NOT_FOUND = 5204;
        public const int ERR_BAD_CERT_FORMAT = 5040;

        private int m_nErrorCode = 0;
        private string m_strRtnSignature = "";
        private string m_strRtnCert = "";

        public static string CertFolder
        {
            get
            {
                string strFolder = Environment.GetEnvironmentVariable("MELRATIX_CERT_DIR");
                if (String.IsNullOrEmpty(strFolder))
                    strFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melratix", "certs");
                return strFolder;
            }
        }

        /// <summary>
        /// Returns the Base64 DER of the certificate whose subject holds every line of strSubject,
        /// whatever its dates; "" and error 5010 when none does.
        /// </summary>
        public string CAPI_XGetUserCertificate(string strIssuer, string strSubject, int nFlags, int nKeyUsage)
        {
            X509Certificate2 cert = FindCertificate(strSubject);
            if (cert == null)
            {
                m_nErrorCode = ERR_CERT_NOT_FOUND;
                return "";
            }
            m_nErrorCode = 0;
            return Convert.ToBase64String(cert.RawData);
        }

        public int GetErrorCode()
        {
            return m_nErrorCode;
        }

        /// <summary>yyyyMMddHHmmss (UTC)</summary>
        public string CAPICertGetNotBefore(string strCert, int nFlags)
        {
            X509Certificate2 cert = ReadCertificate(strCert);
            return cert == null ? "" : cert.NotBefore.ToUniversalTime().ToString("yyyyMMddHHmmss");
        }

        /// <summary>yyyyMMddHHmmss (UTC)</summary>
        public string CAPICertGetNotAfter(string strCert, int nFlags)
        {
            X509Certificate2 cert = ReadCertificate(strCert);
            return cert == null ? "" : cert.NotAfter.ToUniversalTime().ToString("yyyyMMddHHmmss");
        }

        public string CAPICertGetSerialNumber(string strCert, int nFlags)
        {
            X509Certificate2 cert = ReadCertificate(strCert);
            return cert == null ? "" : cert.SerialNumber;
        }

        /// <summary>
        /// Signs the UTF-8 bytes of strData with the private key of the certificate that matches
        /// strSubject (RSA, SHA-256, PKCS#1 v1.5). Returns 0, or the error code.
        /// </summary>
        public int CAPIPureSign(string strData, string strSubject, int nFlags, int nHashFlags, int nKeyUsage)
        {
            m_strRtnSignature = "";
            m_strRtnCert = "";
            X509Certificate2 cert = FindCertificate(strSubject);
            if (cert == null) return m_nErrorCode = ERR_CERT_NOT_FOUND;
            DateTime dtNow = DateTime.Now;
            if (dtNow > cert.NotAfter) return m_nErrorCode = ERR_CERT_EXPIRED;
            if (dtNow < cert.NotBefore) return m_nErrorCode = ERR_CERT_NOT_YET_VALID;
            RSA key = cert.HasPrivateKey ? cert.GetRSAPrivateKey() : null;
            if (key == null) return m_nErrorCode = ERR_PRIVATE_KEY_NOT_FOUND;
            byte[] bySignature = key.SignData(Encoding.UTF8.GetBytes(strData), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            m_strRtnSignature = Convert.ToBase64String(bySignature);
            m_strRtnCert = Convert.ToBase64String(cert.RawData);
            return m_nErrorCode = 0;
        }

        public string CAPIGetRtnSignature()
        {
            return m_strRtnSignature;
        }

        public string CAPIGetRtnCert()
        {
            return m_strRtnCert;
        }

        /// <summary>
        /// Among the matching certificates, one valid now comes first, then the latest to expire.
        /// </summary>
        private X509Certificate2 FindCertificate(string strSubject)
        {
            string[] strParts = strSubject.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim().ToUpperInvariant()).ToArray();
            if (strParts.Length == 0 || !Directory.Exists(CertFolder)) return null;

            List<X509Certificate2> lstFound = new List<X509Certificate2>();
            foreach (string strFile in Directory.GetFiles(CertFolder))
            {
                string strExt = Path.GetExtension(strFile).ToLowerInvariant();
                if (strExt != ".p12" && strExt != ".pfx") continue;
                X509Certificate2 cert;
                try { cert = new X509Certificate2(strFile, "", X509KeyStorageFlags.Exportable); }
                catch (CryptographicException) { continue; }
                HashSet<string> rdns = new HashSet<string>(cert.Subject.Split(',').Select(r => r.Trim().ToUpperInvariant()));
                if (strParts.All(rdns.Contains)) lstFound.Add(cert);
            }
            DateTime dtNow = DateTime.Now;
            return lstFound.OrderByDescending(c => c.NotBefore <= dtNow && dtNow <= c.NotAfter)
                .ThenByDescending(c => c.NotAfter).FirstOrDefault();
        }

        private X509Certificate2 ReadCertificate(string strCert)
        {
            try
            {
                m_nErrorCode = 0;
                return new X509Certificate2(Convert.FromBase64String(strCert));
            }
            catch (Exception)
            {
                m_nErrorCode = ERR_BAD_CERT_FORMAT;
                return null;
            }
        }
    }
}
